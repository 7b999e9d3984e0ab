/*
 * Empty view model for the login page; adds nothing to BaseViewModel.
 */
using CyveRel.ViewModels;

namespace CymeZo.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
    }
}
