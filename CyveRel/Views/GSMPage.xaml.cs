/*
 * Backs a GSM terminal screen that sends modem commands through AppShell.dataManager and shows the
 * modem's state and log. The button handlers only validate input, disable buttons and raise
 * request flags. A half-second timer tick later consumes one flag per tick and makes the matching
 * call, or asks for the GSM log when no flag is set. ShowGSMStatus and ShowTerminalLog are public,
 * post their work to the main thread, and update the checkboxes, labels, buttons and terminal text
 * from AppShell.GSMStatus or the given text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveRel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GSMPage : ContentPage
    {
        //Флаги, чтобы запускать функции таймера
        private bool ISTerminal_MakeConnectionToServer = false;
        /// <summary>
        /// These flags are set by the click handlers and cleared by TimerReadLogTick just before it
        /// makes the matching call, so each click yields at most one call.
        /// </summary>
        private bool ISTerminal_MakeStopConnectionToServer = false;
        private bool ISTerminal_SendSMS = false;

        /// <summary>
        /// Mode codes compared with GSM_NowMode[0] in ShowGSMStatus; a value outside 0 to 4 matches
        /// no case and leaves the label, switch and buttons as they were.
        /// </summary>
        private const byte GSM_mode_OFF = 0;
        private const byte GSM_mode_ON = 1;
        private const byte GSM_mode_CONNECTION = 2;
        private const byte GSM_mode_TCPIP = 3;
        private const byte GSM_mode_WAIT = 4;

        //---------------------------------------------------------------------
        public GSMPage()
        {
            InitializeComponent();

            Title = "GSM терминал";

            // TimerReadLogTick compares the current Shell page with this reference, so only the
            // page stored here is polled.
            AppShell.gsmPage = this;

            // Each time the page appears, one more tick is scheduled.
            this.Appearing += GSMPage_Appearing;
        }
        //---------------------------------------------------------

        private void GSMPage_Appearing(object sender, EventArgs e)
        {
            StartTimer();
        }

        //---------------------------------------------------------

        public void StartTimer()
        {
            //начинаем отсчёт основного таймера
            Device.BeginInvokeOnMainThread(() =>
            {
                // The tick returns false, so each StartTimer call yields a single tick 0.5 s later
                // rather than a repeating timer.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), TimerReadLogTick);
            });
        }

        //---------------------------------------------------------

        bool TimerReadLogTick()
        {
            // The body is posted to the main thread, so the false returned below applies at once,
            // whatever the body then does.
            Device.BeginInvokeOnMainThread(() =>
            {
                //если главное окно активно, тогда данные берем
                // After a disconnect the main page is no Shell, and nothing is polled.
                if ((Shell.Current?.CurrentPage == AppShell.gsmPage) == true)
                {
                    // Only one action runs per tick, in priority order: connect, then stop, then
                    // SMS. The return skips ReadLogGSM for that tick.
                    if (ISTerminal_MakeConnectionToServer == true)
                    {
                        ISTerminal_MakeConnectionToServer = false;
                        AppShell.dataManager.GSMStartConnectToServer();
                        return;
                    }

                    if (ISTerminal_MakeStopConnectionToServer == true)
                    {
                        ISTerminal_MakeStopConnectionToServer = false;
                        AppShell.dataManager.GSMStopConnectToServer();
                        return;
                    }


                    //результатом SendSMS является лог, чтобы сработал последующий ReadLog
                    if (ISTerminal_SendSMS == true)
                    {
                        ISTerminal_SendSMS = false;
                        // The ten validated digits get the country prefix, so "1234567890" is sent
                        // as "+71234567890".
                        AppShell.dataManager.SendSMS("+7" + SendSMStextBox.Text);
                        return;
                    }

                    AppShell.dataManager.ReadLogGSM();
                }
            });

            return false;
        }

        //--------------------------------------------------------------

        public unsafe void ShowGSMStatus()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // GSM_NowMode[0] drives the mode label, the on/off switch and which buttons are
                // enabled.
                Structures.GSMStatus status = AppShell.GSMStatus;


                //состояние процесса запуска GSM модема
                switch (status.GSM_NowMode[0])
                {
                    case GSM_mode_OFF:
                        {
                            GSM_Mode_label.Text = "Режим работы: отключен";
                            GSM_state_switch.IsChecked = false;
                        }
                        break;

                    case GSM_mode_ON:
                        {
                            GSM_Mode_label.Text = "Режим работы: включение модема";
                            GSM_state_switch.IsChecked = true;
                        }
                        break;

                    case GSM_mode_CONNECTION:
                        {
                            GSM_Mode_label.Text = "Режим работы: соединение с сервером";
                            GSM_state_switch.IsChecked = true;
                        }
                        break;

                    case GSM_mode_TCPIP:
                        {
                            GSM_Mode_label.Text = "Режим работы: передача по TCP/IP";
                            GSM_state_switch.IsChecked = true;
                        }
                        break;

                    case GSM_mode_WAIT:
                        {
                            GSM_Mode_label.Text = "Режим работы: ожидание";
                            GSM_state_switch.IsChecked = true;
                        }
                        break;
                }

                // While a connect or stop request is still pending, the buttons keep the state the
                // click handler gave them. In mode ON all three are disabled regardless.
                switch (status.GSM_NowMode[0])
                {
                    case GSM_mode_OFF:
                    case GSM_mode_WAIT:
                        {
                            if ((ISTerminal_MakeConnectionToServer == false) && (ISTerminal_MakeStopConnectionToServer == false))
                            {
                                MakeConnectionToServerButton.IsEnabled = true;
                                MakeStopConnectionToServerButton.IsEnabled = false;
                                SendSMSbutton.IsEnabled = true;
                            }
                        }
                        break;

                    case GSM_mode_ON:
                        {
                            SendSMSbutton.IsEnabled = false;
                            MakeConnectionToServerButton.IsEnabled = false;
                            MakeStopConnectionToServerButton.IsEnabled = false;
                        }
                        break;

                    case GSM_mode_CONNECTION:
                    case GSM_mode_TCPIP:
                        {
                            if ((ISTerminal_MakeConnectionToServer == false) && (ISTerminal_MakeStopConnectionToServer == false))
                            {
                                MakeConnectionToServerButton.IsEnabled = false;
                                MakeStopConnectionToServerButton.IsEnabled = true;
                                SendSMSbutton.IsEnabled = false;
                            }
                        }
                        break;
                }


                //проверки состояний в чекбоксах
                if (status.GSM_ATOK[0] == 1) GSM_state_at_ok.IsChecked = true;
                else GSM_state_at_ok.IsChecked = false;

                // Each flag byte must equal exactly 1 to tick its checkbox; any other value clears
                // it.
                if (status.AT_CSMINS[0] == 1) GSM_state_simcard.IsChecked = true;
                else GSM_state_simcard.IsChecked = false;

                if (status.AT_CREG[0] == 1) GSM_state_CREG.IsChecked = true;
                else GSM_state_CREG.IsChecked = false;

                if (status.IsConnectedToServer[0] == 1) GSM_state_Server_connect.IsChecked = true;
                else GSM_state_Server_connect.IsChecked = false;

                // Zero is shown as "not determined"; other values are shown as is, so an AT_CSQ[0]
                // of 57 reads "Уровень сигнала: 57 %".
                if (status.AT_CBC[0] == 0) GSM_cbc_lab.Text = "Напряжение GSM модема: не определено";
                else GSM_cbc_lab.Text = "Напряжение GSM модема: " + status.AT_CBC[0] + " %";

                if (status.AT_CSQ[0] == 0) GSM_csq_lab.Text = "Уровень сигнала: не определен";
                else GSM_csq_lab.Text = "Уровень сигнала: " + status.AT_CSQ[0] + " %";

                if (status.AT_BALANCE[0] == 0) GSM_balance_lab.Text = "Баланс: не определен";
                else GSM_balance_lab.Text = "Баланс: " + Math.Round((double)(status.AT_BALANCE[0]), 2).ToString() + " руб";
            });
        }


        //--------------------------------------------------

        public void ShowTerminalLog(string LogText)
        {
            // The lambda is async, so callers return immediately and scrolling finishes later on
            // the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Terminal_text.Text += LogText;

                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the view scrolls to a Y offset equal to the label's height, which
                    // brings the bottom of the text into view.
                    await Terminal_scrollView.ScrollToAsync(0, (double)Terminal_text.Height, true);
                }
                else
                {
                    // Elsewhere it waits 10 ms, then scrolls to the end of the label element.
                    await Task.Delay(10);
                    await Terminal_scrollView.ScrollToAsync(Terminal_text, ScrollToPosition.End, true);
                }
            });
        }

        //-----------------------------------------------------------

        private void SendSMSbutton_Clicked(object sender, EventArgs e)
        {
            // A number must be exactly ten characters before its digits are checked. The alert is
            // not awaited, and the handler returns straight away.
            if (SendSMStextBox.Text.Count() != 10)
            {
                AppShell.userDialogs.AlertAsync("Номер телефона должен состоять из 10 цифр", null, null, null);
                return;
            }

            bool digits = SendSMStextBox.Text.All(char.IsDigit);

            if (digits == false)
            {
                AppShell.userDialogs.AlertAsync("Номер телефона должен состоять из цифр!", null, null, null);
                return;
            }

            SendSMSbutton.IsEnabled = false;
            // Queuing an SMS also cancels any pending stop request and disables the stop button,
            // so the next tick sends the SMS.
            ISTerminal_SendSMS = true;

            MakeStopConnectionToServerButton.IsEnabled = false;
            ISTerminal_MakeStopConnectionToServer = false;
        }


        private void MakeConnectionToServerButton_Clicked(object sender, EventArgs e)
        {
            SendSMSbutton.IsEnabled = false;
            MakeConnectionToServerButton.IsEnabled = false;
            // The actual connect happens on the next tick that finds this page current.
            ISTerminal_MakeConnectionToServer = true;
        }

        private void MakeStopConnectionToServerButton_Clicked(object sender, EventArgs e)
        {
            SendSMSbutton.IsEnabled = false;
            MakeStopConnectionToServerButton.IsEnabled = false;
            // The stop request waits for the next tick in the same way. Until then ShowGSMStatus
            // leaves these buttons unchanged.
            ISTerminal_MakeStopConnectionToServer = true;
        }

        private void ClearLog_Clicked(object sender, EventArgs e)
        {
            // Only the displayed text is cleared; the tick reads the GSM log again through
            // ReadLogGSM.
            Terminal_text.Text = "";
        }
    }
}
