/*
 * Shows and edits two settings tables held as static state on AppShell: LoadTable and
 * NotSecurityOptionsTable. The constructor stores the page in AppShell.optionsPage and fills the
 * controls through ShowOptions and ShowNotSecurityOptions, which queue their work on the main
 * thread. Each save handler reads the current table into a local, overwrites fields from the
 * controls, assigns the local back to AppShell and then calls the matching dataManager save
 * method. Stored byte values map directly to picker indices, except time_integrirov, which goes
 * through a fixed value table. Text fields move through CONVERTS to and from fixed-length byte
 * fields.
 */
using System;

using Xamarin.Forms;
using CymeZo;

namespace CyveRel.Views
{
    public partial class OptionsPage : ContentPage
    {
        /// <summary>
        /// One converter instance serves every conversion between entry text and the tables' fixed
        /// byte fields, in both the show and save paths.
        /// </summary>
        Converts CONVERTS = new Converts();

        /// <summary>
        /// Registers this page in AppShell.optionsPage before filling the controls, so code holding
        /// that reference can call the public Show methods again later to refresh the page.
        /// </summary>
        public OptionsPage()
        {
            InitializeComponent();

            Title = "Настройки вычислителя";

            AppShell.optionsPage = this;

            ShowOptions();

            ShowNotSecurityOptions();

        }

        /// <summary>
        /// Fills the controls from AppShell.LoadTable. The body runs later on the main thread, so
        /// the table is read when the queued action runs, not when this method is called.
        /// </summary>
        public void ShowOptions()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Structures.LoadTable loadTable = AppShell.LoadTable;

                // A stored value becomes a picker index only when it is below the item count. An
                // out-of-range value leaves the previous selection in place. The same guard
                // repeats for every index-backed picker in both Show methods.
                if (loadTable.work_function < work_function_Picker.Items.Count) { work_function_Picker.SelectedIndex = loadTable.work_function; }
                
                // Maps stored values to picker positions: 5, 10, 30, 60, 120, 300 and 600 are
                // indices 0 to 6, so a stored 30 selects index 2. Any other value leaves the
                // picker as it was. The switch in SaveSecurityOptions_Clicked is the exact
                // inverse, so both must change together.
                switch (loadTable.time_integrirov)
                {
                    case 5:
                        {
                            time_integrirov_Picker.SelectedIndex = 0;
                        }
                        break;
                    case 10:
                        {
                            time_integrirov_Picker.SelectedIndex = 1;
                        }
                        break;
                    case 30:
                        {
                            time_integrirov_Picker.SelectedIndex = 2;
                        }
                        break;
                    case 60:
                        {
                            time_integrirov_Picker.SelectedIndex = 3;
                        }
                        break;
                    case 120:
                        {
                            time_integrirov_Picker.SelectedIndex = 4;
                        }
                        break;
                    case 300:
                        {
                            time_integrirov_Picker.SelectedIndex = 5;
                        }
                        break;
                    case 600:
                        {
                            time_integrirov_Picker.SelectedIndex = 6;
                        }
                        break;
                }

                if (loadTable.ActionsOnSwitchOffPitanie < ActionsOnSwitchOffPitanie_Picker.Items.Count) { ActionsOnSwitchOffPitanie_Picker.SelectedIndex = loadTable.ActionsOnSwitchOffPitanie; }

                try
                {
                    // Only month and day are kept. 2016 is a fixed leap year, so a stored 29
                    // February shows; an invalid day or month throws here and the empty catch
                    // leaves both pickers unchanged.
                    StartHeatdate_Picker.Date = new DateTime(2016, loadTable.StartHeatdate.Month, loadTable.StartHeatdate.Day);
                    EndHeatdate_Picker.Date = new DateTime(2016, loadTable.EndHeatdate.Month, loadTable.EndHeatdate.Day);
                }
                catch { }

            });
        }

        /// <summary>
        /// Fills the connection controls from AppShell.NotSecurityOptionsTable on the main thread.
        /// Text entries are decoded from fixed-length byte fields whose addresses are taken from
        /// the local copy of the table, which needs the unsafe block.
        /// </summary>
        public void ShowNotSecurityOptions()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Structures.NotSecurityOptionsTable NotSecurityTable = AppShell.NotSecurityOptionsTable;

                unsafe
                {
                    // The byte counts here (28 for INF_IP, 6 for the port, 12 for the login) are
                    // the same ones the save handler uses to encode each field.
                    INF_IP_Entry.Text = CONVERTS.GetStringFromFixedBytes(&NotSecurityTable.INF_IP.FixedElementField, sizeof(byte) * 28);
                    INF_port_Entry.Text = CONVERTS.GetStringFromFixedBytes(&NotSecurityTable.INF_port.FixedElementField, sizeof(byte) * 6);
                    INF_Login_Entry.Text = CONVERTS.GetStringFromFixedBytes(&NotSecurityTable.INF_Login.FixedElementField, sizeof(byte) * 12);
                    // The stored password is never decoded for display. The entry gets a fixed
                    // ten-asterisk placeholder, which the save handler treats as meaning the
                    // password is unchanged.
                    INF_Password_Entry.Text = "**********";


                    if (NotSecurityTable.switch_GSM_modul < switch_GSM_modul_Picker.Items.Count) { switch_GSM_modul_Picker.SelectedIndex = NotSecurityTable.switch_GSM_modul; }
                    if (NotSecurityTable.GSM_wait < GSM_wait_Picker.Items.Count) { GSM_wait_Picker.SelectedIndex = NotSecurityTable.GSM_wait; }
                    if (NotSecurityTable.GSM_timeconnect < GSM_timeconnect_Picker.Items.Count) { GSM_timeconnect_Picker.SelectedIndex = NotSecurityTable.GSM_timeconnect; }

                    if (NotSecurityTable.switch_WiFi_modul < switch_WiFi_modul_Picker.Items.Count) { switch_WiFi_modul_Picker.SelectedIndex = NotSecurityTable.switch_WiFi_modul; }
                    if (NotSecurityTable.WiFi_powermode < WiFi_powermode_Picker.Items.Count) { WiFi_powermode_Picker.SelectedIndex = NotSecurityTable.WiFi_powermode; }
                    if (NotSecurityTable.WiFi_timeconnect < WiFi_timeconnect_Picker.Items.Count) { WiFi_timeconnect_Picker.SelectedIndex = NotSecurityTable.WiFi_timeconnect; }
                    // The SSID uses the same 28-byte length as INF_IP, matching its encode call in
                    // SaveNOTSecurityOptions_Clicked.
                    WiFi_ssid_Entry.Text = CONVERTS.GetStringFromFixedBytes(&NotSecurityTable.WiFi_ssid.FixedElementField, sizeof(byte) * 28);
                    WiFi_Password_Entry.Text = "**********";


                    if (NotSecurityTable.switch_Bluetooth_modul < switch_Bluetooth_modul_Picker.Items.Count) { switch_Bluetooth_modul_Picker.SelectedIndex = NotSecurityTable.switch_Bluetooth_modul; }

                    if (NotSecurityTable.switch_LoRa_modul < switch_LoRa_modul_Picker.Items.Count) { switch_LoRa_modul_Picker.SelectedIndex = NotSecurityTable.switch_LoRa_modul; }
                }

            });
        }


        /// <summary>
        /// Writes the controls back into AppShell.LoadTable and persists it. A picker with no
        /// selection has index -1 and keeps the stored value.
        /// </summary>
        void SaveSecurityOptions_Clicked(object sender, EventArgs e)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;

            if (work_function_Picker.SelectedIndex != -1) { loadTable.work_function = (byte)work_function_Picker.SelectedIndex; }

            // Inverse of the switch in ShowOptions: index 4 saves 120. Index -1 matches no case,
            // so time_integrirov keeps its previous value.
            switch (time_integrirov_Picker.SelectedIndex)
            {
                case 0:
                    {
                        loadTable.time_integrirov = 5;
                    }
                    break;
                case 1:
                    {
                        loadTable.time_integrirov = 10;
                    }
                    break;
                case 2:
                    {
                        loadTable.time_integrirov = 30;
                    }
                    break;
                case 3:
                    {
                        loadTable.time_integrirov = 60;
                    }
                    break;
                case 4:
                    {
                        loadTable.time_integrirov = 120;
                    }
                    break;
                case 5:
                    {
                        loadTable.time_integrirov = 300;
                    }
                    break;
                case 6:
                    {
                        loadTable.time_integrirov = 600;
                    }
                    break;
            }

            if (ActionsOnSwitchOffPitanie_Picker.SelectedIndex != -1) { loadTable.ActionsOnSwitchOffPitanie = (byte)ActionsOnSwitchOffPitanie_Picker.SelectedIndex; }

            loadTable.StartHeatdate.Second = 0;
            loadTable.StartHeatdate.Minute = 0;
            loadTable.StartHeatdate.Hour = 0;
            // The year is pinned to 14 whatever year the pickers use; the time fields are zeroed
            // so only day and month carry meaning.
            loadTable.StartHeatdate.Day = (byte)StartHeatdate_Picker.Date.Day;
            loadTable.StartHeatdate.Month = (byte)StartHeatdate_Picker.Date.Month;
            loadTable.StartHeatdate.Year = 14;

            loadTable.EndHeatdate.Second = 0;
            loadTable.EndHeatdate.Minute = 0;
            loadTable.EndHeatdate.Hour = 0;
            // EndHeatdate is rebuilt the same way as StartHeatdate, with its time fields zeroed
            // and year pinned.
            loadTable.EndHeatdate.Day = (byte)EndHeatdate_Picker.Date.Day;
            loadTable.EndHeatdate.Month = (byte)EndHeatdate_Picker.Date.Month;
            loadTable.EndHeatdate.Year = 14;

            // SaveLoadTable takes no argument, so the edits reach it only through
            // AppShell.LoadTable. The write-back therefore has to come before the save call.
            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTable();

        }

        /// <summary>
        /// Writes the connection controls into AppShell.NotSecurityOptionsTable and persists it.
        /// The IP, port, login and SSID entries are encoded into their byte fields on every save.
        /// Pickers without a selection keep the stored value.
        /// </summary>
        unsafe void SaveNOTSecurityOptions_Clicked(object sender, EventArgs e)
        {
            Structures.NotSecurityOptionsTable NotSecurityTable = AppShell.NotSecurityOptionsTable;

            unsafe
            {
                CONVERTS.GetFixedBytesFromAnsiString(INF_IP_Entry.Text, &NotSecurityTable.INF_IP.FixedElementField, sizeof(byte) * 28);
                CONVERTS.GetFixedBytesFromAnsiString(INF_port_Entry.Text, &NotSecurityTable.INF_port.FixedElementField, sizeof(byte) * 6);
                CONVERTS.GetFixedBytesFromAnsiString(INF_Login_Entry.Text, &NotSecurityTable.INF_Login.FixedElementField, sizeof(byte) * 12);
                // The password is rewritten only when the entry no longer holds the ten-asterisk
                // placeholder set by ShowNotSecurityOptions, so saving without touching it keeps
                // the stored bytes. Text exactly equal to the placeholder is also treated as
                // unchanged.
                if (INF_Password_Entry.Text != "**********") { CONVERTS.GetFixedBytesFromAnsiString(INF_Password_Entry.Text, &NotSecurityTable.INF_Password.FixedElementField, sizeof(byte) * 12); }


                if (switch_GSM_modul_Picker.SelectedIndex != -1) { NotSecurityTable.switch_GSM_modul = (byte)switch_GSM_modul_Picker.SelectedIndex; }
                if (GSM_wait_Picker.SelectedIndex != -1) { NotSecurityTable.GSM_wait = (byte)GSM_wait_Picker.SelectedIndex; }
                if (GSM_timeconnect_Picker.SelectedIndex != -1) { NotSecurityTable.GSM_timeconnect = (byte)GSM_timeconnect_Picker.SelectedIndex; }

                if (switch_WiFi_modul_Picker.SelectedIndex != -1) { NotSecurityTable.switch_WiFi_modul = (byte)switch_WiFi_modul_Picker.SelectedIndex; }
                if (WiFi_powermode_Picker.SelectedIndex != -1) { NotSecurityTable.WiFi_powermode = (byte)WiFi_powermode_Picker.SelectedIndex; }
                if (WiFi_timeconnect_Picker.SelectedIndex != -1) { NotSecurityTable.WiFi_timeconnect = (byte)WiFi_timeconnect_Picker.SelectedIndex; }
                CONVERTS.GetFixedBytesFromAnsiString(WiFi_ssid_Entry.Text, &NotSecurityTable.WiFi_ssid.FixedElementField, sizeof(byte) * 28);
                // The WiFi password follows the same placeholder rule as the INF password and is
                // also encoded into 12 bytes.
                if (WiFi_Password_Entry.Text != "**********") { CONVERTS.GetFixedBytesFromAnsiString(WiFi_Password_Entry.Text, &NotSecurityTable.WiFi_Password.FixedElementField, sizeof(byte) * 12); }


                if (switch_Bluetooth_modul_Picker.SelectedIndex != -1) { NotSecurityTable.switch_Bluetooth_modul = (byte)switch_Bluetooth_modul_Picker.SelectedIndex; }

                if (switch_LoRa_modul_Picker.SelectedIndex != -1) { NotSecurityTable.switch_LoRa_modul = (byte)switch_LoRa_modul_Picker.SelectedIndex; }
            }


            // Same order as in SaveSecurityOptions_Clicked: the table is stored back before
            // SaveNotSecurityOptionsTable, which takes no argument, is called.
            AppShell.NotSecurityOptionsTable = NotSecurityTable;
            AppShell.dataManager.SaveNotSecurityOptionsTable();
        }
    }
}
