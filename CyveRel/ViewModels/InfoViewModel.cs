/*
 * A view model that adds no members to BaseViewModel.
 */
namespace CyveRel.ViewModels
{
    public class InfoViewModel : BaseViewModel
    {
    }
}
