namespace CyveRel.ViewModels
{
    /// <summary>
    /// One row of a readings list: an information row with its unit.
    /// </summary>
    public class PokazaniyaListViewModel : InfoListItemViewModel
    {
        public string ValueED { get; set; }
    }
}
