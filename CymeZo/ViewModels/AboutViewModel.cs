using System.Windows.Input;
using CyveRel.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CymeZo.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        /// <summary>
        /// Opens the tapped link (mail or web address) with the phone's handler for it.
        /// </summary>
        public ICommand ClickCommand { get; } = new Command<string>(async url => await Launcher.OpenAsync(url));
    }
}
