/*
 * Shows and edits two settings tables held on AppShell: LoadTable (work function, time_integrirov,
 * the power-off action and the heating-season dates) and NotSecurityOptionsTable (INF address,
 * port, login and password, plus GSM, WiFi, Bluetooth and LoRa settings). The constructor
 * registers the page with AppShell and fills the controls. The two Show methods copy table values
 * into pickers and entries on the UI thread. The two Save handlers do the reverse: they read the
 * controls into a local copy of the table, assign it back to AppShell, then call the matching
 * dataManager save method. Most pickers store their selected index directly; time_integrirov goes
 * through a fixed list of values.
 */
using System;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace BelmeZa.Views
{
    public partial class OptionsPage : ContentPage
    {
        /// <summary>
        /// Shared helper that converts between strings and the tables' fixed-length byte fields, in
        /// both the show and save methods.
        /// </summary>
        Converts CONVERTS = new Converts();

        public OptionsPage()
        {
            InitializeComponent();
            this.Title = "Настройки вычислителя";
            // Publishing the page before filling it lets other code reach it through
            // AppShell.optionsPage and call the Show methods again to refresh the controls.
            AppShell.optionsPage = this;
            ShowOptions();
            ShowNotSecurityOptions();
        }

        /// <summary>
        /// Copies LoadTable into the controls. It can be called from any thread, because the work
        /// is queued to the UI thread.
        /// </summary>
        public void ShowOptions()
        {
            // The table is read when the queued action runs, not when ShowOptions is called, so it
            // shows whatever AppShell holds at that moment.
            Device.BeginInvokeOnMainThread(() =>
            {
                var loadTable = AppShell.LoadTable;

                // A stored value at or past the end of the picker's items is ignored, and the
                // picker keeps its current selection instead of throwing.
                if (loadTable.work_function < work_function_Picker.Items.Count)
                {
                    work_function_Picker.SelectedIndex = loadTable.work_function;
                }


                
                // Maps the stored value to its picker position: 5→0, 10→1, 30→2, 60→3, 120→4,
                // 300→5, 600→6. Any other value leaves the picker unchanged.
                // SaveSecurityOptions_Clicked uses the reverse of this table, so the two lists
                // must stay in step.
                switch (loadTable.time_integrirov)
                {
                    case 5:
                        time_integrirov_Picker.SelectedIndex = 0; break;

                    case 10:
                        time_integrirov_Picker.SelectedIndex = 1; break;

                    case 30:
                        time_integrirov_Picker.SelectedIndex = 2; break;

                    case 60:
                        time_integrirov_Picker.SelectedIndex = 3; break;

                    case 120:
                        time_integrirov_Picker.SelectedIndex = 4; break;

                    case 300:
                        time_integrirov_Picker.SelectedIndex = 5; break;

                    case 600:
                        time_integrirov_Picker.SelectedIndex = 6; break;

                    default: break;
                }


                if (loadTable.ActionsOnSwitchOffPitanie < ActionsOnSwitchOffPitanie_Picker.Items.Count)
                {
                    ActionsOnSwitchOffPitanie_Picker.SelectedIndex = loadTable.ActionsOnSwitchOffPitanie;
                }

                try
                {
                    // Only month and day are kept, so a fixed leap year is used for display and a
                    // stored 29 February shows. A stored month or day that DateTime rejects throws
                    // here. Both pickers then keep their previous dates.
                    StartHeatdate_Picker.Date = new DateTime(2016, loadTable.StartHeatdate.Month, loadTable.StartHeatdate.Day);
                    EndHeatdate_Picker.Date = new DateTime(2016, loadTable.EndHeatdate.Month, loadTable.EndHeatdate.Day);
                }
                catch (Exception) { }

            });
        }
        
        /// <summary>
        /// Copies NotSecurityOptionsTable into the controls on the UI thread. Text fields are
        /// decoded from their fixed byte fields, with the same lengths the save handler uses.
        /// </summary>
        public unsafe void ShowNotSecurityOptions()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var NotSecurityOptionsTable = AppShell.NotSecurityOptionsTable;

                INF_IP_Entry.Text = CONVERTS.GetStringFromFixedBytes(NotSecurityOptionsTable.INF_IP, 28);
                INF_port_Entry.Text = CONVERTS.GetStringFromFixedBytes(NotSecurityOptionsTable.INF_port, 6);
                INF_Login_Entry.Text = CONVERTS.GetStringFromFixedBytes(NotSecurityOptionsTable.INF_Login, 12);
                // The stored password is never decoded. A fixed placeholder is shown, and the save
                // handler treats that exact text as "unchanged".
                INF_Password_Entry.Text = "**********";

                // Each picker below follows the same rule: a stored index inside the item range
                // selects that item, and anything else leaves the picker as it was.
                if (NotSecurityOptionsTable.switch_GSM_modul < switch_GSM_modul_Picker.Items.Count)
                {
                    switch_GSM_modul_Picker.SelectedIndex = NotSecurityOptionsTable.switch_GSM_modul;
                }
                if (NotSecurityOptionsTable.GSM_wait < GSM_wait_Picker.Items.Count)
                {
                    GSM_wait_Picker.SelectedIndex = NotSecurityOptionsTable.GSM_wait;
                }
                if (NotSecurityOptionsTable.GSM_timeconnect < GSM_timeconnect_Picker.Items.Count)
                {
                    GSM_timeconnect_Picker.SelectedIndex = NotSecurityOptionsTable.GSM_timeconnect;
                }

                if (NotSecurityOptionsTable.switch_WiFi_modul < switch_WiFi_modul_Picker.Items.Count)
                {
                    switch_WiFi_modul_Picker.SelectedIndex = NotSecurityOptionsTable.switch_WiFi_modul;
                }
                if (NotSecurityOptionsTable.WiFi_powermode < WiFi_powermode_Picker.Items.Count)
                {
                    WiFi_powermode_Picker.SelectedIndex = NotSecurityOptionsTable.WiFi_powermode;
                }
                if (NotSecurityOptionsTable.WiFi_timeconnect < WiFi_timeconnect_Picker.Items.Count)
                {
                    WiFi_timeconnect_Picker.SelectedIndex = NotSecurityOptionsTable.WiFi_timeconnect;
                }
                // The SSID uses a 28-byte field, the same length as INF_IP, and
                // WiFi_Password_Entry gets the same placeholder as the INF password.
                WiFi_ssid_Entry.Text = CONVERTS.GetStringFromFixedBytes(NotSecurityOptionsTable.WiFi_ssid, 28);
                WiFi_Password_Entry.Text = "**********";

                if (NotSecurityOptionsTable.switch_Bluetooth_modul < switch_Bluetooth_modul_Picker.Items.Count)
                {
                    switch_Bluetooth_modul_Picker.SelectedIndex = NotSecurityOptionsTable.switch_Bluetooth_modul;
                }
                if (NotSecurityOptionsTable.switch_LoRa_modul < switch_LoRa_modul_Picker.Items.Count)
                {
                    switch_LoRa_modul_Picker.SelectedIndex = NotSecurityOptionsTable.switch_LoRa_modul;
                }

            });
        }


        /// <summary>
        /// Saves the LoadTable settings from the pickers and then persists them through
        /// dataManager.
        /// </summary>
        private void SaveSecurityOptions_Clicked(object sender, EventArgs e)
        {            
            var LoadTable = AppShell.LoadTable;

            // SelectedIndex is -1 when nothing is selected. In that case the stored value is kept
            // rather than overwritten.
            if (work_function_Picker.SelectedIndex != -1)
            {
                LoadTable.work_function = (byte)work_function_Picker.SelectedIndex;
            }

            // Reverse of the mapping in ShowOptions. For example, index 5 stores 300. With no
            // selection, the previous value stays.
            switch (time_integrirov_Picker.SelectedIndex)
            {
                case 0:
                    LoadTable.time_integrirov = 5; break;

                case 1:
                    LoadTable.time_integrirov = 10; break;

                case 2:
                    LoadTable.time_integrirov = 30; break;

                case 3:
                    LoadTable.time_integrirov = 60; break;

                case 4:
                    LoadTable.time_integrirov = 120; break;

                case 5:
                    LoadTable.time_integrirov = 300; break;

                case 6:
                    LoadTable.time_integrirov = 600; break;

                default: break;
            }

            if (ActionsOnSwitchOffPitanie_Picker.SelectedIndex != -1)
            {
                LoadTable.ActionsOnSwitchOffPitanie = (byte)ActionsOnSwitchOffPitanie_Picker.SelectedIndex;
            }

            // The time is zeroed and the year pinned to 14, whatever year the pickers use. Only
            // month and day come from the picker.
            LoadTable.StartHeatdate.Second = 0;
            LoadTable.StartHeatdate.Minute = 0;
            LoadTable.StartHeatdate.Hour = 0;
            // The casts to byte are lossless, since DateTime days are 1–31 and months are 1–12.
            LoadTable.StartHeatdate.Day = (byte)StartHeatdate_Picker.Date.Day;
            LoadTable.StartHeatdate.Month = (byte)StartHeatdate_Picker.Date.Month;
            LoadTable.StartHeatdate.Year = 14;

            LoadTable.EndHeatdate.Second = 0;
            LoadTable.EndHeatdate.Minute = 0;
            LoadTable.EndHeatdate.Hour = 0;
            LoadTable.EndHeatdate.Day = (byte)EndHeatdate_Picker.Date.Day;
            LoadTable.EndHeatdate.Month = (byte)EndHeatdate_Picker.Date.Month;
            LoadTable.EndHeatdate.Year = 14;

            // The edits are made on a local variable, so they reach AppShell only through this
            // assignment. It has to come before the save call.
            AppShell.LoadTable = LoadTable;

            // Persisting happens only after the table is written back to AppShell.
            AppShell.dataManager.SaveLoadTable();
        }
        
        /// <summary>
        /// Saves the connection and module settings. It mirrors ShowNotSecurityOptions and uses the
        /// same fixed field lengths.
        /// </summary>
        private unsafe void SaveNOTSecurityOptions_Clicked(object sender, EventArgs e)
        {
            var NotSecurityOptionsTable = AppShell.NotSecurityOptionsTable;
                        
            // Field lengths must match those used when displaying: 28 for the IP, 6 for the port,
            // 12 for the login.
            CONVERTS.GetFixedBytesFromAnsiString(INF_IP_Entry.Text, NotSecurityOptionsTable.INF_IP, 28);
            CONVERTS.GetFixedBytesFromAnsiString(INF_port_Entry.Text, NotSecurityOptionsTable.INF_port, 6);
            CONVERTS.GetFixedBytesFromAnsiString(INF_Login_Entry.Text, NotSecurityOptionsTable.INF_Login, 12);
            // If the entry still holds the placeholder, the stored INF password is left untouched.
            // Only new text overwrites the 12-byte field.
            if(INF_Password_Entry.Text != "**********")
                CONVERTS.GetFixedBytesFromAnsiString(INF_Password_Entry.Text, NotSecurityOptionsTable.INF_Password, 12);
            
            // As in the LoadTable save, a picker with no selection (-1) leaves its stored byte
            // unchanged.
            if (switch_GSM_modul_Picker.SelectedIndex != -1)
            {
                NotSecurityOptionsTable.switch_GSM_modul = (byte)switch_GSM_modul_Picker.SelectedIndex;
            }
            if (GSM_wait_Picker.SelectedIndex != -1)
            {
                NotSecurityOptionsTable.GSM_wait = (byte)GSM_wait_Picker.SelectedIndex;
            }
            if (GSM_timeconnect_Picker.SelectedIndex != -1)
            {
                NotSecurityOptionsTable.GSM_timeconnect = (byte)GSM_timeconnect_Picker.SelectedIndex;
            }
            if (switch_WiFi_modul_Picker.SelectedIndex != -1)
            {
                NotSecurityOptionsTable.switch_WiFi_modul = (byte)switch_WiFi_modul_Picker.SelectedIndex;
            }
            if (WiFi_powermode_Picker.SelectedIndex != -1)
            {
                NotSecurityOptionsTable.WiFi_powermode = (byte)WiFi_powermode_Picker.SelectedIndex;
            }
            if (WiFi_timeconnect_Picker.SelectedIndex != -1)
            {
                NotSecurityOptionsTable.WiFi_timeconnect = (byte)WiFi_timeconnect_Picker.SelectedIndex;
            }

            CONVERTS.GetFixedBytesFromAnsiString(WiFi_ssid_Entry.Text, NotSecurityOptionsTable.WiFi_ssid, 28);
            // The same placeholder rule as the INF password applies: the 12-byte WiFi password
            // field is rewritten only when the text differs from the placeholder.
            if(WiFi_Password_Entry.Text != "**********")
                CONVERTS.GetFixedBytesFromAnsiString(WiFi_Password_Entry.Text, NotSecurityOptionsTable.WiFi_Password, 12);

            if (switch_Bluetooth_modul_Picker.SelectedIndex != -1)
            {
                NotSecurityOptionsTable.switch_Bluetooth_modul = (byte)switch_Bluetooth_modul_Picker.SelectedIndex;
            }
            if (switch_LoRa_modul_Picker.SelectedIndex != -1)
            {
                NotSecurityOptionsTable.switch_LoRa_modul = (byte)switch_LoRa_modul_Picker.SelectedIndex;
            }

            // This write-back has to come before SaveNotSecurityOptionsTable, or the saved table
            // would lack these edits.
            AppShell.NotSecurityOptionsTable = NotSecurityOptionsTable;
            AppShell.dataManager.SaveNotSecurityOptionsTable();
            
        }
    }
}
