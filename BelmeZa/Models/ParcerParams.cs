/*
 * Parses a text block from the device into shared state and builds an outgoing settings string.
 * ParceParamsString trims and splits the block into lines and either handles an alert line or
 * stores the lines in DataStorage.Instance.bluetoothString. ParseStringDevice then fills
 * bluetoothStringDataDevice with key_value pairs, and AfterParseBleParams reads keys ZM1, LMP and
 * TS from it to update StateOutput and call AppShell.authPage. All state lives in the
 * DataStorage.Instance singleton, so these three steps must run in that order for each block.
 * ConvertDataBasToBasbluetoothOption goes the other way, formatting stored service settings with
 * NumberTo9Znakov and Change_Ip_Sprint5.
 */
using System;
using System.Collections.Generic;
using Plugin.BLE;

namespace BelmeZa.Models
{
    class ParcerParams
    {

        /// <summary>
        /// Any exception in the steps below is swallowed by the empty catch, so a malformed block
        /// can leave DataStorage partly updated.
        /// </summary>
        public void ParceParamsString(string text)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                int dlina = text.Length;

                // Only the last 650 characters are kept: a 700-character input loses its first 50,
                // and the next step drops the final character, leaving 649.
                if (dlina >= 650)
                {
                    text = text.Remove(0, (dlina - 650));
                    dlina = 650;
                }

                // Drops the last character; a one-character input becomes empty here.
                text = text.Substring(0, dlina-1);

                int index_start = text.IndexOf('@');
                if (index_start != -1)
                {
                    // Everything up to and including the first '@' is discarded; with no '@' the
                    // text is kept whole.
                    text = text.Remove(0, index_start + 1);
                }

                int index = text.IndexOf('\t');
                if (index != -1)
                {
                    // Only the first tab is removed; any later tabs stay in the lines.
                    text = text.Remove(index, 1);
                }

                string[] stroki = text.Split('\n');

                //получаем Debug
                if (stroki.Length >= 1)
                {
                    string str_debug = stroki[0];
                    int dlina_debug = str_debug.Length;
                    if (dlina_debug > 2)
                    {
                        DataStorage.Instance.Debag_bluetooth = str_debug;
                    }

                    // A first line holding both alert markers ends processing here:
                    // bluetoothBufer, bluetoothString and the parsed keys keep their previous
                    // values.
                    if (str_debug.Contains("Log_Log_alertP") && str_debug.Contains("Log_Log_alertI"))
                    {

                        DataStorage.Instance.IsVisiblePage = false;

                        // IsBleAlertiShow makes the alert open only once; repeated alert blocks
                        // just hide the page again until PokazPage clears the flag.
                        if (!DataStorage.Instance.IsBleAlertiShow)
                        {
                            DataStorage.Instance.IsBleAlertiShow = true;
                            AppShell.authPage.BleAlerti();
                            DataStorage.Instance.alertBleData.Set_PAlert(Convert.ToInt32(DataStorage.Instance.Params.P_BleValue));
                            DataStorage.Instance.alertBleData.Set_IAlert(Convert.ToInt32(DataStorage.Instance.Params.I_BleValue));
                        }

                        return;
                    }

                }

                // The raw text and its lines are stored before parsing because ParseStringDevice
                // reads bluetoothString. The key dictionary is cleared so that keys missing from
                // this block read as "" in Get_RezBleData.
                DataStorage.Instance.bluetoothBufer = text;
                DataStorage.Instance.bluetoothString.Clear();
                DataStorage.Instance.bluetoothString = new List<string>(stroki);
                DataStorage.Instance.bluetoothStringDataDevice.Clear();

                ParseStringDevice();

                AfterParseBleParams();

            }
            catch { return; }
        }

        /// <summary>
        /// Reverses the alert state: clears IsBleAlertiShow so a later alert line can open the
        /// alert again, makes the page visible, and starts ConnectedDelay with 900, whose IsActive
        /// feeds the power state in AfterParseBleParams.
        /// </summary>
        public void PokazPage()
        {
            DataStorage.Instance.Debag_bluetooth = "show_page";
            DataStorage.Instance.IsBleAlertiShow = false;
            DataStorage.Instance.IsVisiblePage = true;
            DataStorage.Instance.ConnectedDelay.StartDelayTimer(900);

            DataStorage.Instance.SaveStringsBleToFile();
           
        }

        public void ParseStringDevice()
        {

            if (DataStorage.Instance.bluetoothString.Count == 0)
            {
                return;
            }                

            foreach (string s in DataStorage.Instance.bluetoothString)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    continue;
                }

                // Only lines with exactly one underscore become entries: "ZM1_0" gives key ZM1 and
                // value 0, while "A_B_C" is skipped. A repeated key keeps its last value.
                string[] words = s.Split('_');

                if (words.Length == 2)
                {
                    Set_RezBleData(words[0], words[1]);
                } 
            }
        }

        /// <summary>
        /// Adds or overwrites, so a duplicate key never throws.
        /// </summary>
        public void Set_RezBleData(string key, string value)
        {
            if (DataStorage.Instance.bluetoothStringDataDevice.ContainsKey(key))
            {
                DataStorage.Instance.bluetoothStringDataDevice[key] = value;
            }
            else
            {
                DataStorage.Instance.bluetoothStringDataDevice.Add(key, value);
            }
        }

        /// <summary>
        /// A missing key yields an empty string; without ZM1, for example, IsZumerVnutr ends up
        /// true.
        /// </summary>
        public string Get_RezBleData(string key)
        {
            if (DataStorage.Instance.bluetoothStringDataDevice.ContainsKey(key))
            {
                return DataStorage.Instance.bluetoothStringDataDevice[key];
            }
            else
                return "";

        }

        public void AfterParseBleParams()
        {
            string zumer_vnutr = Get_RezBleData("ZM1");
            string stateLamp = Get_RezBleData("LMP");
            string tactBits = Get_RezBleData("TS");

            // Any value other than "0", including a missing key, sets IsZumerVnutr to true.
            if (zumer_vnutr == "0")
                DataStorage.Instance.IsZumerVnutr = false;
            else
                DataStorage.Instance.IsZumerVnutr = true;


            bool tactEnable = GetTactEnable(tactBits);
            bool stateLampBool = (stateLamp == "1");

            // Power comes from ConnectedDelay.IsActive, not from the block; bluePower mirrors
            // BLE.IsConnected.
            bool statePowerBool = DataStorage.Instance.ConnectedDelay.IsActive;

            DataStorage.Instance.StateOutput.bluePower = DataStorage.Instance.BLE.IsConnected;
            // The change is taken before the new state is stored.
            bool powerChanged = (statePowerBool != DataStorage.Instance.StateOutput.power);
            DataStorage.Instance.StateOutput.power = statePowerBool;

            // On a power change, or once counter_check_bluePow exceeds 5, the power state is
            // pushed to the page again and the counter restarts. The tact and indicator checks
            // are skipped for that pass.
            if ( powerChanged || (DataStorage.Instance.StateOutput.counter_check_bluePow > 5) )
            {
                DataStorage.Instance.StateOutput.counter_check_bluePow = 0;
                AppShell.authPage.ChangeStateBluePow(!statePowerBool);                
                return;
            }

            // After a reset to 0, six calls without a power change pass through and raise the
            // counter to 6, so the seventh call resends ChangeStateBluePow even if nothing
            // changed.
            DataStorage.Instance.StateOutput.counter_check_bluePow++;



            // Tact is pushed to the page only when it changes, and the new value is stored
            // afterwards.
            if (DataStorage.Instance.StateOutput.tact != tactEnable)
            {
                AppShell.authPage.ChangeStateTact(tactEnable);
                DataStorage.Instance.StateOutput.tact = tactEnable;
            }


            // Uses the same resend scheme as power, but with counter_check_indiacator, which only
            // advances on calls that got past the power check. A resend here also skips
            // RefreshMainUi.
            if ( (DataStorage.Instance.StateOutput.indicator != stateLampBool) || (DataStorage.Instance.StateOutput.counter_check_indiacator > 5) )
            {
                DataStorage.Instance.StateOutput.counter_check_indiacator = 0;
                AppShell.authPage.ChangeStateIndicator(!stateLampBool);
                return;
            }

            DataStorage.Instance.StateOutput.counter_check_indiacator++;            

            // Reached only when neither the power branch nor the indicator branch returned.
            AppShell.RefreshMainUi();

        }

        /// <summary>
        /// Reads the sixth character (index 5): "111110" gives true, "111111" gives false, and
        /// anything shorter than six characters gives false.
        /// </summary>
        public bool GetTactEnable(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;

            if (text.Length < 6)
                return false;
            

            if (text[5] == '0')
                return true;
            else
                return false;

        }

        /// <summary>
        /// Inserts '.' after the second and fifth characters and stops after the ninth, so
        /// "123456789xyz" gives "12.345.6789". Shorter input gets ".000" appended: "1234" gives
        /// "12.34.000" and "" gives ".000".
        /// </summary>
        public string NumberTo9Znakov(string text)
        {
            string text_rez = "";

            int pos = 0;

            foreach (char c in text)
            {
                text_rez += c;
                pos++;

                if (pos == 2)
                {
                    text_rez += ".";
                }

                else if (pos == 5)
                {
                    text_rez += ".";
                }
                
                else if (pos == (8+1) )

                {
                    return text_rez;
                }
            
            }
            text_rez += ".000";

            return text_rez;
        }

        public string Change_Ip_Sprint5(string text)
        {
            string text_rez = "";

            int pos = 0;

            foreach (char c in text)
            {
                pos++;

                if (pos == 4)
                {
                    text_rez += c;

                    if (c == '.')
                    {
                        pos = 0;
                    }
                }
                else
                {
                    text_rez += '0';
                }
            }

            return text_rez;
        }

        /// <summary>
        /// Fields are concatenated behind fixed tags in a set order. The server addresses skip
        /// Change_Ip_Sprint5, and SSID and password are appended as stored. A null address field
        /// makes the foreach in NumberTo9Znakov throw, and nothing here catches it.
        /// </summary>
        public string ConvertDataBasToBasbluetoothOption()
        {
            DataStorage.Instance.Debag_bluetooth = "conv_base_bletooth_option";

            string text = "";

            text += "_ip_";
            text += NumberTo9Znakov(Change_Ip_Sprint5(DataStorage.Instance.Service.FutureFactoryIP));

            text += "_ss_";
            text += NumberTo9Znakov(Change_Ip_Sprint5(DataStorage.Instance.Service.SubNet));

            text += "_gt_";
            text += NumberTo9Znakov(Change_Ip_Sprint5(DataStorage.Instance.Service.Gateway));

            text += "_ip_1_s";
            text += NumberTo9Znakov(DataStorage.Instance.Service.FutureServer1IP);

            text += "_ip_2_s";
            text += NumberTo9Znakov(DataStorage.Instance.Service.FutureServer2IP);

            text += "_ssid_";
            text += DataStorage.Instance.Service.FutureSSID;

            text += "_pass_";
            text += DataStorage.Instance.Service.FuturePassword;


            return text;
        }
              
    }
}
