/*
 * Holds the bindable state for one row of a device list: the IDevice it represents, display
 * strings for Name and Rssi, an image, and a command with a flag for its button. Each setter
 * raises PropertyChanged only on a real change, except device, which is a plain auto-property that
 * raises no event.
 */
using Plugin.BLE.Abstractions.Contracts;
using System.Windows.Input;

namespace CyveRel.ViewModels
{
    public class BluetoothDeviceListItemViewModel : BaseViewModel
    {
        public IDevice device { set; get; }

        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private string rssi;
        public string Rssi
        {
            get { return rssi; }
            set { SetProperty(ref rssi, value); }
        }

        private string image;
        public string Image
        {
            get { return image; }
            set { SetProperty(ref image, value); }
        }

        ICommand buttonCommand;
        public ICommand ButtonCommand
        {
            get { return buttonCommand; }
            set { SetProperty(ref buttonCommand, value); }
        }

        private bool isEnableButton;
        public bool IsEnableButton
        {
            get { return isEnableButton; }
            set { SetProperty(ref isEnableButton, value); }
        }
    }
}
