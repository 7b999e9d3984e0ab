/*
 * Shows a Wi-Fi module's state and a terminal log, and queues requests to start or stop a server
 * connection. A button click only disables that button and sets a flag. Each time the page
 * appears, a half-second timer fires once on the main thread and passes the pending start, the
 * pending stop or a log read to AppShell.dataManager. ShowWIFIStatus and ShowTerminalLog post
 * their work to the main thread, so they can be called from any thread. The two flags are the
 * state shared by clicks, ticks and status updates.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CymeZo;
using Xamarin.Forms.Xaml;

namespace CyveRel.Views
{
    public partial class WIFIPage : ContentPage
    {
        /// <summary>
        /// These are pending requests, set by the buttons and cleared by the timer tick. While
        /// either one is true, ShowWIFIStatus does not change either button's IsEnabled.
        /// </summary>
        bool ISTerminal_MakeConnectionToServer = false;
        bool ISTerminal_MakeStopConnectionToServer = false;
        
        /// <summary>
        /// These are the values SwitchModule[0] is compared with. Any other value leaves the switch
        /// and both buttons unchanged.
        /// </summary>
        const byte WIFI_switch_OFF = 0x00;
        const byte WIFI_switch_ON = 0x01;

        public WIFIPage()
        {
            InitializeComponent();

            Title = "Wi-Fi терминал";
            // Stores this instance in the shared AppShell field that the tick compares with the
            // current Shell page.
            AppShell.wifiPage = this;

            Appearing += WIFIPage_Appearing;
        }
        
        private void WIFIPage_Appearing(object sender, EventArgs e)
        {
            // Each time the page appears, one more tick is scheduled, so a pending request or a
            // log read runs about half a second after the page is shown.
            StartTimer();
        }

        public void StartTimer()
        {
            Device.BeginInvokeOnMainThread(()=>{
                Device.StartTimer(TimeSpan.FromSeconds(0.5), TimerReadLogTick);
            });
        }
        
        private bool TimerReadLogTick()
        {
            Device.BeginInvokeOnMainThread(()=>{
            
                // Work runs only while this page is the visible Shell page. A tick that fires
                // after navigating away, or after a disconnect, does nothing, and the pending
                // start or stop flag stays set.
                if(Shell.Current?.CurrentPage == AppShell.wifiPage)
                {
                    // Only one action runs per tick, and start is checked before stop. If both
                    // flags are set, start runs now and stop runs on a later tick. The log is read
                    // only when nothing is pending.
                    if(ISTerminal_MakeConnectionToServer == true)
                    {
                        // The flag is cleared before the call, so the request is sent once even if
                        // the call throws.
                        ISTerminal_MakeConnectionToServer = false;
                        AppShell.dataManager.WIFIStartConnectToServer();
                    }
                    else if(ISTerminal_MakeStopConnectionToServer == true)
                    {
                        ISTerminal_MakeStopConnectionToServer = false;
                        AppShell.dataManager.WIFIStopConnectToServer();
                    }
                    else
                    {
                        AppShell.dataManager.ReadLogWIFI();
                    }
                }
            });
            
            // Returning false stops the timer after this one tick, so every further tick needs
            // another StartTimer call.
            return false;
        }

        Converts CONVERTS = new Converts();
        
        public unsafe void ShowWIFIStatus()
        {
            Device.BeginInvokeOnMainThread(()=>
            {
                Structures.WIFIStatus WIFIStatus = AppShell.WIFIStatus;
                
                if(WIFIStatus.SwitchModule[0] == WIFI_switch_OFF)
                {
                    WIFI_state_switch.IsChecked = false;

                    // A button disabled by a click stays disabled until the tick clears its flag
                    // and a later status update sets it again.
                    if(ISTerminal_MakeConnectionToServer == false && ISTerminal_MakeStopConnectionToServer == false)
                    {
                        MakeConnectionToServerButton.IsEnabled = true;
                        MakeStopConnectionToServerButton.IsEnabled = false;
                    }
                }
                else if(WIFIStatus.SwitchModule[0] == WIFI_switch_ON)
                {
                    WIFI_state_switch.IsChecked = true;

                    // The same rule for a pending request holds with the module on.
                    if(ISTerminal_MakeConnectionToServer == false && ISTerminal_MakeStopConnectionToServer == false)
                    {
                        MakeConnectionToServerButton.IsEnabled = false;
                        MakeStopConnectionToServerButton.IsEnabled = true;
                    }
                }
                
                if(WIFIStatus.IsConnectedToSSID[0] == 1)
                {
                    WIFI_state_connect_to_SSID.IsChecked = true;
                }
                else
                {
                    WIFI_state_connect_to_SSID.IsChecked = false;
                }
                
                if(WIFIStatus.IsConnectedToServer[0] == 1)
                {
                    WIFI_state_connect_to_server.IsChecked = true;
                }
                else
                {
                    WIFI_state_connect_to_server.IsChecked = false;
                }

                // An RSSI of zero is shown as unknown. Any other value is shown as is, followed by
                // dB.
                if(WIFIStatus.RSSI == 0)
                {
                    WIFI_RSSI_label.Text = "Уровень сигнала: не определен";
                }
                else
                {
                    WIFI_RSSI_label.Text = "Уровень сигнала: " + WIFIStatus.RSSI.ToString() + " dB";
                }
       
                // A zero first byte means there is no address. Otherwise the 16-byte IP buffer is
                // converted to text.
                if(WIFIStatus.IP[0] == 0x00)
                {
                    WIFI_IP_label.Text = "IP адрес: не определен";
                }
                else
                {
                    WIFI_IP_label.Text = "IP адрес: " + CONVERTS.GetStringFromFixedBytes(WIFIStatus.IP, 16);
                }

                // Codes 0x01 and 0x06, and any code not listed, keep the previous status text. The
                // other codes share four messages between them.
                switch(WIFIStatus.Status[0])
                {
                    case 0x00:
                    {
                        WIFI_Status_label.Text = "Статус: включение Wi-Fi...";
                        break;
                    }
                    case 0x01:
                    case 0x06:
                    {
                        break;
                    }
                    case 0x02:
                    {
                        WIFI_Status_label.Text = "Статус: подключение к Wi-Fi сети...";
                        break;
                    }
                    case 0x03:
                    case 0x05:
                    case 0x08:
                    {
                        WIFI_Status_label.Text = "Статус: отключен";
                        break;
                    }
                    case 0x04:
                    case 0x07:
                    {
                        WIFI_Status_label.Text = "Статус: соединен с WiFi-сетью";
                        break;
                    }
                }
            });
        }
        
        public void ShowTerminalLog(string LogText)
        {
            Device.BeginInvokeOnMainThread(async ()=>
            {
                // Text is only ever appended here, so the log grows until ClearLog_Clicked empties
                // it.
                Terminal_text.Text += LogText;
                
                // On Android the view scrolls to a y offset equal to the label's height. Other
                // platforms wait 10 ms and then scroll the label's end into view. Both scrolls are
                // animated.
                if(Device.RuntimePlatform == "Android")
                {
                    await Terminal_scrollView.ScrollToAsync(0, Terminal_text.Height, true);
                }
                else
                {
                	await Task.Delay(10);
                    await Terminal_scrollView.ScrollToAsync(Terminal_text, ScrollToPosition.End, true);
                }
            });
        }

        private void MakeConnectionToServerButton_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled while its request is pending, because ShowWIFIStatus
            // leaves the buttons alone until the tick clears the flag.
            MakeConnectionToServerButton.IsEnabled = false;

            ISTerminal_MakeConnectionToServer = true;
        }

        private void MakeStopConnectionToServerButton_Clicked(object sender, EventArgs e)
        {
            MakeStopConnectionToServerButton.IsEnabled = false;

            ISTerminal_MakeStopConnectionToServer = true;
        }
        
        private void ClearLog_Clicked(object sender, EventArgs e)
        {
            Terminal_text.Text = "";
        }
    }
}
