/*
 * Runs a Bluetooth LE device picker. The constructor starts a scan through the shared
 * App.BLEClass, and each discovery event adds or updates a row in BluetoothDevices on the main
 * thread. A row's command connects to its device. Starting a scan first stops the previous one and
 * clears the list, and connecting also stops scanning first. A successful connection raises the
 * MTU and sends an initial frame, while a failure shows the error and scans again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using CymeZo.ViewModels;
using CyveRel.ViewModels;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace CymeZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Rows are matched by device name in the discovery handler, so two devices sharing a name
        /// appear as a single row.
        /// </summary>
        public ObservableCollection<BluetoothDeviceListItemViewModel> BluetoothDevices { get; set; }

        public LoginPage()
        {
            InitializeComponent();
            Routing.RegisterRoute(nameof(LoginPage), typeof(LoginPage));
            this.BindingContext = new LoginViewModel();
            Title = "Подключение к вычислителю Аксиома-03";
            ConfigVersionLabel.Text = "Аксиома-03: Конфигуратор v" + VersionTracking.CurrentVersion;

            ListView1.BindingContext = new BluetoothDeviceListItemViewModel();
            BluetoothDevices = new ObservableCollection<BluetoothDeviceListItemViewModel>();
            StartScanDevice();
        }

        /// <summary>
        /// Because this is async void, callers don't wait for it; the button stays disabled with
        /// the searching label until StartScan's task completes.
        /// </summary>
        public async void StartScanDevice()
        {
            await App.BLEClass.StopScan();

            BluetoothDevices.Clear();
            FindDeviceButton.Text = "Идет поиск...";
            FindDeviceButton.IsEnabled = false;
            await App.BLEClass.StartScan(Buetooth_DeviceDiscovered);
            FindDeviceButton.Text = "Поиск устройств";
            FindDeviceButton.IsEnabled = true;
        }

        private void Buetooth_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // Collection and ListView changes are made inside this main-thread callback rather
            // than directly on the event's thread.
            Device.BeginInvokeOnMainThread(() =>
            {

                var existingDevice = BluetoothDevices.FirstOrDefault(d => d.Name == e.Device.Name);
                if (existingDevice != null)
                {
                    // Only the RSSI text is refreshed here; the stored device object stays the one
                    // from the first sighting of that name.
                    existingDevice.Rssi = "Rssi: " + e.Device.Rssi.ToString() + " dB";
                }
                else
                {
                    bool IsEnableButton = false;
                    // Devices with a null or empty name are never listed.
                    if (e.Device.Name != null && e.Device.Name != "")
                    {
                        // Only devices whose name contains "Tordanex" get an enabled Connect
                        // button; others are listed but cannot be selected.
                        IsEnableButton = e.Device.Name.Contains("Tordanex");
                        BluetoothDevices.Add(new BluetoothDeviceListItemViewModel
                        {
                            device = e.Device,
                            Name = e.Device.Name,
                            Rssi = "Rssi: " + e.Device.Rssi.ToString() + " dB",
                            Image = "bluetooth2.png",
                            IsEnableButton = IsEnableButton,
                            ButtonCommand= new Command(Connectbutton_Clicked)
                      });
                    }
                }

                // This is reassigned on every event, updates included, but always with the same
                // collection instance.
                ListView1.ItemsSource = BluetoothDevices;
            });
         }

        private void Connectbutton_Clicked(object sender)
        {
            // The command parameter is cast to IDevice; a null parameter does nothing.
            if (sender != null)
            {             
                var device = sender as IDevice;
                ConnectToDevice(device);
            }
        }

        private async void ConnectToDevice(IDevice device)
        {
            await App.BLEClass.StopScan();

            // Pressing the alert's button cancels this token, which is handed to the connect call
            // so the attempt can be abandoned.
            CancellationTokenSource cts = new CancellationTokenSource();

            AlertConfig ac = new AlertConfig
            {
                OnAction = () => cts.Cancel(),
                Message = "Идет подключение...",
                Title = device.Name,
                OkText = "Отменить"
            };
            string result;
            // Disposing the alert closes it once the connect call returns, whether it succeeded,
            // failed or was cancelled.
            using (App.userDialogs.Alert(ac))
            {
                result = await App.BLEClass.ConnectToDevice(device, App.userDialogs, cts.Token);
            }
             
            // An empty result string means success; any other value is shown to the user as the
            // error text.
            if (result == "")
            {
                // An MTU of 255 is requested before the first SendData call on the new connection.
                await device.RequestMtuAsync(255);
                await App.BLEClass.SendData(null, 1, 0, 0, 0 ,0);
            }
            else
            {
                await DisplayAlert("Ошибка подключения", result, "Ок");
                // Scanning restarts after a failed connection so the list can be filled again.
                StartScanDevice();
            }
        }

        private void ListView1_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        private void FindDeviceButton_Clicked(object sender, EventArgs e)
        {
            StartScanDevice();
        }

        private async void AboutProgram_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AboutPage());
        }
    }
}
