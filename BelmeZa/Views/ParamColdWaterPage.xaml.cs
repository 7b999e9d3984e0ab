/*
 * Shows and edits the cold-water settings held in AppShell.LoadTable for three groups:
 * Temperatura, Davlenie and Rasxod. ShowColdWaterOptions builds each group's list of variable
 * labels from AppShell.PodSystemaYchetaTY and sets each mode picker from the stored switch code.
 * Each mode picker's PropertyChanged handler then fills that group's variable picker and entries
 * to match the chosen mode. Each Save handler reads its group's controls, writes a switch code
 * into LoadTable with a channel index or manual values, and saves the table. The codes are 1 for a
 * variable, 2 for manual entry, and, for Rasxod only, 0 for unused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace BelmeZa.Views
{
    public partial class ParamColdWaterPage : ContentPage
    {
        /// <summary>
        /// Labels offered in variant "Исп. переменная" for the Temperatura group. They are rebuilt
        /// on every ShowColdWaterOptions call, and the handler copies them into the variable
        /// picker.
        /// </summary>
        List<string> TemperatureListOfPeremens = new List<string>();
        List<string> DavlenieListOfPeremens = new List<string>();
        /// <summary>
        /// Holds exactly one item after ShowColdWaterOptions runs: either the next free "= V"
        /// channel or the placeholder "---".
        /// </summary>
        List<string> RasxodListOfPeremens = new List<string>();
        Converts CONVERTS = new Converts();

        public ParamColdWaterPage()
        {
            InitializeComponent();

            Title = "Параметры холодной воды/подпитки";

            // Makes this instance reachable through AppShell.paramColdWaterPage before filling the
            // controls. The fill is queued to the main thread, so it runs after the constructor
            // has returned.
            AppShell.paramColdWaterPage = this;

            ShowColdWaterOptions();
        }

        public void ShowColdWaterOptions()
        {
            // The whole refresh is queued on the UI thread, so every picker change below happens
            // there whichever thread calls this method.
            Device.BeginInvokeOnMainThread(() =>
            {
                Structures.LoadTable loadTable = AppShell.LoadTable;

                // Clearing first keeps repeated calls from duplicating labels. Only subsystems
                // with exactly one channel contribute a label, numbered by their first used
                // channel plus one: FirstUsedNumberChenal 2 gives "= t3".
                TemperatureListOfPeremens.Clear();
                for (int i = 0; i < loadTable.CountPodSystemsYchetaTY; i++)
                {
                    Structures.PodSystemaYchetaTY PodSystemaYchetaTY = AppShell.PodSystemaYchetaTY[i];
                    if (PodSystemaYchetaTY.CountChenals.FixedElementField == 1)
                    {
                        TemperatureListOfPeremens.Add("= t" + (PodSystemaYchetaTY.FirstUsedNumberChenal.FixedElementField + 1).ToString());
                    }
                }

                // Stored code 1 selects the variable mode and 2 selects manual entry. Any other
                // value shows the group as unused and locks the picker. With code 2 and no
                // candidate labels, manual is the only item and is locked, so the variable mode
                // cannot be picked with an empty list.
                switch (loadTable.switch_TemperaturaColdWater)
                {
                    // Code 1 offers the variable mode even when the label list is empty. The
                    // variable picker then has no items, and saving stops with the "choose a
                    // variable" alert.
                    case 1:
                        switch_TemperaturaColdWater_Picker.ItemsSource = new List<string>() { "Исп. переменная", "Задан вручную" };
                        switch_TemperaturaColdWater_Picker.SelectedIndex = 0;
                        switch_TemperaturaColdWater_Picker.IsEnabled = true;
                        break;

                    case 2:
                        if (TemperatureListOfPeremens.Count == 0)
                        {
                            switch_TemperaturaColdWater_Picker.ItemsSource = new List<string>() { "Задан вручную" };
                            switch_TemperaturaColdWater_Picker.SelectedIndex = 0;
                            switch_TemperaturaColdWater_Picker.IsEnabled = false;
                        }
                        else
                        {
                            switch_TemperaturaColdWater_Picker.ItemsSource = new List<string>() { "Исп. переменная", "Задан вручную" };
                            switch_TemperaturaColdWater_Picker.SelectedIndex = 1;
                            switch_TemperaturaColdWater_Picker.IsEnabled = true;
                        }
                        break;

                    default:
                        switch_TemperaturaColdWater_Picker.ItemsSource = new List<string>() { "Не используется" };
                        switch_TemperaturaColdWater_Picker.SelectedIndex = 0;
                        switch_TemperaturaColdWater_Picker.IsEnabled = false;
                        break;
                }

                // Uses the same subsystem filter and numbering as the Temperatura list, only with
                // the "= P" prefix, so both groups offer the same channel numbers.
                DavlenieListOfPeremens.Clear();
                for (int i = 0; i < loadTable.CountPodSystemsYchetaTY; i++)
                {
                    Structures.PodSystemaYchetaTY PodSystemaYchetaTY = AppShell.PodSystemaYchetaTY[i];
                    if (PodSystemaYchetaTY.CountChenals.FixedElementField == 1)
                    {
                        DavlenieListOfPeremens.Add("= P" + (PodSystemaYchetaTY.FirstUsedNumberChenal.FixedElementField + 1).ToString());
                    }
                }

                // Mirrors the Temperatura switch above, using the Davlenie code and labels.
                switch (loadTable.switch_DavlenieColdWater)
                {
                    case 1:
                        switch_DavlenieColdWater_Picker.ItemsSource = new List<string>() { "Исп. переменная", "Задан вручную" };
                        switch_DavlenieColdWater_Picker.SelectedIndex = 0;
                        switch_DavlenieColdWater_Picker.IsEnabled = true;
                        break;

                    case 2:
                        if (DavlenieListOfPeremens.Count == 0)
                        {
                            switch_DavlenieColdWater_Picker.ItemsSource = new List<string>() { "Задан вручную" };
                            switch_DavlenieColdWater_Picker.SelectedIndex = 0;
                            switch_DavlenieColdWater_Picker.IsEnabled = false;
                        }
                        else
                        {
                            switch_DavlenieColdWater_Picker.ItemsSource = new List<string>() { "Исп. переменная", "Задан вручную" };
                            switch_DavlenieColdWater_Picker.SelectedIndex = 1;
                            switch_DavlenieColdWater_Picker.IsEnabled = true;
                        }
                        break;

                    default:
                        switch_DavlenieColdWater_Picker.ItemsSource = new List<string>() { "Не используется" };
                        switch_DavlenieColdWater_Picker.SelectedIndex = 0;
                        switch_DavlenieColdWater_Picker.IsEnabled = false;
                        break;

                }

                RasxodListOfPeremens.Clear();
                // Rasxod offers a single variable: the channel after the last used one.
                // CountUsedNumberChenal 3 gives "= V4". At 8 or more the sum passes 8, so only the
                // unused mode remains and the list holds "---".
                if (loadTable.CountUsedNumberChenal + 1 <= 8)
                {
                    switch_RasxodColdWater_Picker.ItemsSource = new List<string>() { "Не используется", "Исп. переменная" };
                    RasxodListOfPeremens.Add("= V" + (loadTable.CountUsedNumberChenal + 1).ToString());
                }
                else
                {
                    switch_RasxodColdWater_Picker.ItemsSource = new List<string>() { "Не используется" };
                    RasxodListOfPeremens.Add("---");
                }

                // The mode is selected by item text after the label list is filled, because the
                // Rasxod handler copies that list when the variable mode becomes selected. Any
                // code other than 1 shows the unused mode.
                if (loadTable.switch_RasxodColdWater == 1)
                {
                    switch_RasxodColdWater_Picker.SelectedItem = "Исп. переменная";
                }
                else
                {
                    switch_RasxodColdWater_Picker.SelectedItem = "Не используется";
                }
            });
        }

        /// <summary>
        /// This handler rebuilds the dependent controls when the picker gets a new list or a new
        /// selection. An item it does not recognise, including null, leaves the controls unchanged.
        /// </summary>
        private void switch_TemperaturaColdWater_Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new list or a new choice rebuilds the controls below; focus and layout
            // changes keep what the user has entered.
            if (e.PropertyName != Picker.ItemsSourceProperty.PropertyName && e.PropertyName != Picker.SelectedItemProperty.PropertyName) return;
            Structures.LoadTable loadTable = AppShell.LoadTable;
            switch (switch_TemperaturaColdWater_Picker.SelectedItem as string)
            {
                case "Не используется":
                    Peremen_TemperaturaColdWater_Picker.ItemsSource = new List<string>() { "---" };
                    Peremen_TemperaturaColdWater_Picker.SelectedIndex = 0;
                    Peremen_TemperaturaColdWater_Picker.IsEnabled = false;
                    tx_summer_Entry.Text = "---";
                    tx_summer_Entry.IsEnabled = false;
                    tx_winter_Entry.Text = "---";
                    tx_winter_Entry.IsEnabled = false;
                    break;

                case "Исп. переменная":
                    // A fresh copy is assigned so that a later Clear on the field cannot change
                    // the items this picker shows.
                    Peremen_TemperaturaColdWater_Picker.ItemsSource = new List<string>(TemperatureListOfPeremens);
                    // Adding one turns the stored zero-based channel back into a label:
                    // NumChenal_TemperaturaColdWater 2 selects "= t3". If that label is not in the
                    // list, the picker keeps no selection (SelectedIndex −1), and saving asks for
                    // a variable.
                    Peremen_TemperaturaColdWater_Picker.SelectedItem = "= t" + (loadTable.NumChenal_TemperaturaColdWater + 1).ToString();
                    Peremen_TemperaturaColdWater_Picker.IsEnabled = true;
                    tx_summer_Entry.Text = "---";
                    tx_summer_Entry.IsEnabled = false;
                    tx_winter_Entry.Text = "---";
                    tx_winter_Entry.IsEnabled = false;
                    break;

                // Manual mode shows the stored summer and winter values for editing. The other
                // modes put "---" in disabled entries, which the save handler never parses because
                // it checks the mode first.
                case "Задан вручную":
                    Peremen_TemperaturaColdWater_Picker.ItemsSource = new List<string>() { "---" };
                    Peremen_TemperaturaColdWater_Picker.SelectedIndex = 0;
                    Peremen_TemperaturaColdWater_Picker.IsEnabled = false;
                    tx_summer_Entry.Text = loadTable.tx_summer.ToString() ?? "";
                    tx_summer_Entry.IsEnabled = true;
                    tx_winter_Entry.Text = loadTable.tx_winter.ToString() ?? "";
                    tx_winter_Entry.IsEnabled = true;
                    break;

                default:
                    break;

            }
        }

        /// <summary>
        /// Follows the same flow as the Temperatura handler, but for the Davlenie mode picker, the
        /// "= P" labels and the Px entries.
        /// </summary>
        private void switch_DavlenieColdWater_Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != Picker.ItemsSourceProperty.PropertyName && e.PropertyName != Picker.SelectedItemProperty.PropertyName) return;
            Structures.LoadTable loadTable = AppShell.LoadTable;
            switch (switch_DavlenieColdWater_Picker.SelectedItem as string)
            {
                case "Не используется":
                    Peremen_DavlenieColdWater_Picker.ItemsSource = new List<string>() { "---" };
                    Peremen_DavlenieColdWater_Picker.SelectedIndex = 0;
                    Peremen_DavlenieColdWater_Picker.IsEnabled = false;
                    Px_summer_Entry.Text = "---";
                    Px_summer_Entry.IsEnabled = false;
                    Px_winter_Entry.Text = "---";
                    Px_winter_Entry.IsEnabled = false;
                    break;

                case "Исп. переменная":
                    Peremen_DavlenieColdWater_Picker.ItemsSource = new List<string>(DavlenieListOfPeremens);
                    // Example: NumChenal_DavlenieColdWater 0 selects "= P1", which exists only if
                    // some one-channel subsystem starts at channel 0.
                    Peremen_DavlenieColdWater_Picker.SelectedItem = "= P" + (loadTable.NumChenal_DavlenieColdWater + 1).ToString();
                    Peremen_DavlenieColdWater_Picker.IsEnabled = true;
                    Px_summer_Entry.Text = "---";
                    Px_summer_Entry.IsEnabled = false;
                    Px_winter_Entry.Text = "---";
                    Px_winter_Entry.IsEnabled = false;
                    break;

                case "Задан вручную":
                    Peremen_DavlenieColdWater_Picker.ItemsSource = new List<string>() { "---" };
                    Peremen_DavlenieColdWater_Picker.SelectedIndex = 0;
                    Peremen_DavlenieColdWater_Picker.IsEnabled = false;
                    Px_summer_Entry.Text = loadTable.Px_summer.ToString() ?? "";
                    Px_summer_Entry.IsEnabled = true;
                    Px_winter_Entry.Text = loadTable.Px_winter.ToString() ?? "";
                    Px_winter_Entry.IsEnabled = true;
                    break;

                default:
                    break;

            }
        }

        /// <summary>
        /// Rasxod has no manual mode, so only the unused and variable modes change the variable
        /// picker, and no entries are involved.
        /// </summary>
        private void switch_RasxodColdWater_Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != Picker.ItemsSourceProperty.PropertyName && e.PropertyName != Picker.SelectedItemProperty.PropertyName) return;
            Structures.LoadTable loadTable = AppShell.LoadTable;
            switch (switch_RasxodColdWater_Picker.SelectedItem as string)
            {
                case "Не используется":
                    Peremen_RasxodColdWater_Picker.ItemsSource = new List<string>() { "---" };
                    Peremen_RasxodColdWater_Picker.SelectedIndex = 0;
                    Peremen_RasxodColdWater_Picker.IsEnabled = false;
                    break;

                case "Исп. переменная":
                    Peremen_RasxodColdWater_Picker.ItemsSource = new List<string>(RasxodListOfPeremens);
                    // The stored index plus one has to match the single "= V" item.
                    // NumChenal_RasxodColdWater 3 matches "= V4" only when CountUsedNumberChenal
                    // is also 3; otherwise no item is selected.
                    Peremen_RasxodColdWater_Picker.SelectedItem = "= V" + (loadTable.NumChenal_RasxodColdWater + 1).ToString();
                    Peremen_RasxodColdWater_Picker.IsEnabled = true;
                    break;

                default:
                    break;

            }
        }

        /// <summary>
        /// Writes the Rasxod mode into LoadTable: 0 for unused, or 1 with a channel index. With no
        /// mode selected, no field changes, but the table is still written back and saved.
        /// </summary>
        private void SaveRasxodColdOptions_Clicked(object sender, EventArgs e)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;

            string itemString;
            switch (switch_RasxodColdWater_Picker.SelectedItem as string)
            {
                case "Не используется":
                    loadTable.switch_RasxodColdWater = 0;
                    break;

                case "Исп. переменная":
                    itemString = (string)Peremen_RasxodColdWater_Picker.SelectedItem;
                    // The index is checked before parsing because itemString is null when nothing
                    // is selected, and Substring would then throw.
                    if (Peremen_RasxodColdWater_Picker.SelectedIndex == -1)
                    {
                        AppShell.userDialogs.Alert("Выберите переменную", "", "Ок");
                        return;
                    }
                    // Only the last character is parsed, so a label must end in a single digit: "=
                    // V4" gives 4 − 1 = 3. The ≤ 8 check in ShowColdWaterOptions keeps Rasxod
                    // labels to one digit.
                    loadTable.NumChenal_RasxodColdWater = (byte)(Convert.ToInt32(itemString.Substring(itemString.Length - 1, 1)) - 1);
                    loadTable.switch_RasxodColdWater = 1;
                    break;

                default:
                    break;
            }

            // The edited table is assigned back to AppShell.LoadTable before
            // SaveLoadTableWithConfigString is called, so that call works on the new values.
            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }

        /// <summary>
        /// Writes the Davlenie mode: 2 with both manual values, or 1 with a channel index. "Не
        /// используется" or no selection changes no field but still reaches the save below.
        /// </summary>
        private void SaveDavlenieColdOptions_Clicked(object sender, EventArgs e)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;

            double Px_summer_try;
            double Px_winter_try;
            string itemString;
            switch (switch_DavlenieColdWater_Picker.SelectedItem as string)
            {
                case "Задан вручную":
                    // double.TryParse uses the current culture, so the decimal separator must
                    // match the device locale. Both ends of the range are allowed: 1.6 passes,
                    // while 1.61 or −0.1 is rejected. A failing summer value returns before winter
                    // is checked.
                    if (double.TryParse(Px_summer_Entry.Text, out Px_summer_try) == true)
                    {
                        if (Px_summer_try < 0.0 || Px_summer_try > 1.6)
                        {
                            AppShell.userDialogs.Alert("Введите значение от 0 до 1,6 МПа.", "", "Ок");
                            return;
                        }
                    }
                    else
                    {
                        AppShell.userDialogs.Alert("Введите значение от 0 до 1,6 МПа.", "", "Ок");
                        return;
                    }

                    if (double.TryParse(Px_winter_Entry.Text, out Px_winter_try) == true)
                    {
                        if (Px_winter_try < 0.0 || Px_winter_try > 1.6)
                        {
                            AppShell.userDialogs.Alert("Введите значение от 0 до 1,6 МПа.", "", "Ок");
                            return;
                        }
                    }
                    else
                    {
                        AppShell.userDialogs.Alert("Введите значение от 0 до 1,6 МПа.", "", "Ок");
                        return;
                    }

                    // Fields are written only after both values pass, so a rejected entry leaves
                    // the stored Px_summer, Px_winter and mode untouched. The values are narrowed
                    // to float when stored.
                    loadTable.Px_summer = (float)Px_summer_try;
                    loadTable.Px_winter = (float)Px_winter_try;
                    loadTable.switch_DavlenieColdWater = 2;
                    break;

                case "Исп. переменная":
                    itemString = (string)Peremen_DavlenieColdWater_Picker.SelectedItem;
                    // Same order as the Rasxod save: check the selection before parsing, so a null
                    // itemString is never used.
                    if (Peremen_DavlenieColdWater_Picker.SelectedIndex == -1)
                    {
                        AppShell.userDialogs.Alert("Выберите переменную", "", "Ок");
                        return;
                    }
                    // Same single-digit rule as the Rasxod save: "= P3" stores channel 2.
                    loadTable.NumChenal_DavlenieColdWater = (byte)(Convert.ToInt32(itemString.Substring(itemString.Length - 1, 1)) - 1);
                    loadTable.switch_DavlenieColdWater = 1;
                    break;

                default:
                    break;
            }

            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }

        /// <summary>
        /// Uses the same validation and storage steps as the Davlenie save, but with the range 0 to
        /// 180 for tx_summer and tx_winter, the "= t" labels and NumChenal_TemperaturaColdWater.
        /// </summary>
        private void SaveTemperaturaColdOptions_Clicked(object sender, EventArgs e)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;

            double tx_summer_try;
            double tx_winter_try;
            string itemString;
            switch (switch_TemperaturaColdWater_Picker.SelectedItem as string)
            {
                case "Задан вручную":
                    if (double.TryParse(tx_summer_Entry.Text, out tx_summer_try) == true)
                    {
                        // Both limits are inclusive: 180 is accepted and 180.5 is rejected, as is
                        // any text that does not parse.
                        if (tx_summer_try < 0.0 || tx_summer_try > 180)
                        {
                            AppShell.userDialogs.Alert("Введите значение от 0 до 180 град.", "", "Ок");
                            return;
                        }
                    }
                    else
                    {
                        AppShell.userDialogs.Alert("Введите значение от 0 до 180 град.", "", "Ок");
                        return;
                    }

                    if (double.TryParse(tx_winter_Entry.Text, out tx_winter_try) == true)
                    {
                        if (tx_winter_try < 0.0 || tx_winter_try > 180)
                        {
                            AppShell.userDialogs.Alert("Введите значение от 0 до 180 град.", "", "Ок");
                            return;
                        }
                    }
                    else
                    {
                        AppShell.userDialogs.Alert("Введите значение от 0 до 180 град.", "", "Ок");
                        return;
                    }

                    // The mode becomes 2 only together with both manual values, so a stored code
                    // of 2 always comes with values that passed the range check here.
                    loadTable.tx_summer = (float)tx_summer_try;
                    loadTable.tx_winter = (float)tx_winter_try;
                    loadTable.switch_TemperaturaColdWater = 2;
                    break;

                case "Исп. переменная":
                    itemString = (string)Peremen_TemperaturaColdWater_Picker.SelectedItem;
                    if (Peremen_TemperaturaColdWater_Picker.SelectedIndex == -1)
                    {
                        AppShell.userDialogs.Alert("Выберите переменную", "", "Ок");
                        return;
                    }
                    // "= t5" stores channel 4; the label's number is the stored channel plus one,
                    // as in the handler.
                    loadTable.NumChenal_TemperaturaColdWater = (byte)(Convert.ToInt32(itemString.Substring(itemString.Length - 1, 1)) - 1);
                    loadTable.switch_TemperaturaColdWater = 1;
                    break;

                default:
                    break;
            }

            // Any mode that changes nothing, including "Не используется", still writes the table
            // back and saves it.
            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }
    }
}
