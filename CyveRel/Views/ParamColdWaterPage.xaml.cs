/*
 * Edits three cold-water/make-up settings held in the shared AppShell.LoadTable: temperature,
 * pressure and flow. ShowColdWaterOptions reads the table's switch values and subsystem channels,
 * fills the mode pickers and the label lists, and the PropertyChanged handlers then turn each mode
 * choice into the state of the matching variable picker and summer/winter entries. Each Save
 * handler reads its mode picker and validates the entries or the chosen label. It then writes the
 * result into a local copy of the table, assigns that copy back to AppShell.LoadTable and calls
 * SaveLoadTableWithConfigString. Channels appear 1-based in labels such as "= t3" and are stored
 * 0-based in the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using CymeZo;
using Xamarin.Forms.Xaml;

namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParamColdWaterPage : ContentPage
    {
        /// <summary>
        /// These lists are cleared and refilled on each ShowColdWaterOptions call; the "Переменная"
        /// pickers get a copy of them as ItemsSource, so each refill reaches the picker.
        /// </summary>
        List<string> TemperatureListOfPeremens = new List<string>();
        List<string> DavlenieListOfPeremens = new List<string>();
        List<string> RasxodListOfPeremens = new List<string>();

        Converts CONVERTS = new Converts();

        /// <summary>
        /// Publishes this instance through AppShell.paramColdWaterPage, then fills the controls
        /// from the current table.
        /// </summary>
        public ParamColdWaterPage()
        {
            InitializeComponent();
            Title = "Параметры холодной воды/подпитки";
            AppShell.paramColdWaterPage = this;

            ShowColdWaterOptions();
        }
        /// <summary>
        /// Rebuilds the three mode pickers and the label lists from AppShell.LoadTable; it can be
        /// called again to refresh the page, because every list is cleared before it is refilled.
        /// </summary>
        public void ShowColdWaterOptions()
        {
            // Picker and list updates are queued to the UI thread, so the method can be called
            // from any thread, and the picker property changes it triggers are raised there too.
            Device.BeginInvokeOnMainThread(() =>
            {
                Structures.LoadTable loadTable = AppShell.LoadTable;

                //Температура
                TemperatureListOfPeremens.Clear();
                // Only subsystems with exactly one channel contribute a label, built 1-based from
                // their first used channel: FirstUsedNumberChenal 2 gives "= t3". Subsystems with
                // zero or several channels are skipped, so the list can end up empty.
                for (int i = 0; i < loadTable.CountPodSystemsYchetaTY; i++)
                {
                    Structures.PodSystemaYchetaTY podSystemaYchetaTY = AppShell.PodSystemaYchetaTY[i];

                    if (podSystemaYchetaTY.CountChenals.FixedElementField == 1)
                    {
                        TemperatureListOfPeremens.Add("= t" + (podSystemaYchetaTY.FirstUsedNumberChenal.FixedElementField + 1).ToString());
                    }
                } 
                // Switch value 1 means use a variable, 2 means manual entry, and any other value
                // means not used; SelectedIndex picks the matching item in the list set just
                // before it.
                switch (loadTable.switch_TemperaturaColdWater)
                {
                    case 1:
                        // ItemsSource is set before SelectedIndex so that the index refers to the
                        // new list.
                        switch_TemperaturaColdWater_Picker.ItemsSource = new List<string> { "Исп. переменная", "Задан вручную" };
                        switch_TemperaturaColdWater_Picker.SelectedIndex = 0;
                        switch_TemperaturaColdWater_Picker.IsEnabled = true;
                        break;

                    case 2:
                        // Manual mode with no one-channel subsystem offers only the manual item
                        // and locks the picker, since there is no variable to choose.
                        if(TemperatureListOfPeremens.Count == 0)
                        {
                            switch_TemperaturaColdWater_Picker.ItemsSource = new List<string> { "Задан вручную" };
                            switch_TemperaturaColdWater_Picker.SelectedIndex = 0;
                            switch_TemperaturaColdWater_Picker.IsEnabled = false;
                        }
                        else
                        {
                            switch_TemperaturaColdWater_Picker.ItemsSource = new List<string> { "Исп. переменная", "Задан вручную" };
                            switch_TemperaturaColdWater_Picker.SelectedIndex = 1;
                            switch_TemperaturaColdWater_Picker.IsEnabled = true;
                        }
                        break;

                    default:
                        switch_TemperaturaColdWater_Picker.ItemsSource = new List<string> { "Не используется" };
                        switch_TemperaturaColdWater_Picker.SelectedIndex = 0;
                        switch_TemperaturaColdWater_Picker.IsEnabled = false;
                        break;
                }

                //Давление
                DavlenieListOfPeremens.Clear();
                // Same rule as for temperature, with a "P" prefix; both lists come from the same
                // subsystems, so they hold the same channel numbers.
                for (int i = 0; i < loadTable.CountPodSystemsYchetaTY; i++)
                {
                    Structures.PodSystemaYchetaTY podSystemaYchetaTY = AppShell.PodSystemaYchetaTY[i];

                    if (podSystemaYchetaTY.CountChenals.FixedElementField == 1)
                    {
                        DavlenieListOfPeremens.Add("= P" + (podSystemaYchetaTY.FirstUsedNumberChenal.FixedElementField + 1).ToString());
                    }
                }
                switch (loadTable.switch_DavlenieColdWater)
                {
                    case 1:
                        switch_DavlenieColdWater_Picker.ItemsSource = new List<string> { "Исп. переменная", "Задан вручную" };
                        switch_DavlenieColdWater_Picker.SelectedIndex = 0;
                        switch_DavlenieColdWater_Picker.IsEnabled = true;
                        break;

                    case 2:
                        if (DavlenieListOfPeremens.Count == 0)
                        {
                            switch_DavlenieColdWater_Picker.ItemsSource = new List<string> { "Задан вручную" };
                            switch_DavlenieColdWater_Picker.SelectedIndex = 0;
                            switch_DavlenieColdWater_Picker.IsEnabled = false;
                        }
                        else
                        {
                            switch_DavlenieColdWater_Picker.ItemsSource = new List<string> { "Исп. переменная", "Задан вручную" };
                            switch_DavlenieColdWater_Picker.SelectedIndex = 1;
                            switch_DavlenieColdWater_Picker.IsEnabled = true;
                        }
                        break;

                    default:
                        switch_DavlenieColdWater_Picker.ItemsSource = new List<string> { "Не используется" };
                        switch_DavlenieColdWater_Picker.SelectedIndex = 0;
                        switch_DavlenieColdWater_Picker.IsEnabled = false;
                        break;
                }

                //Расход
                RasxodListOfPeremens.Clear();
                // The flow label is the next channel after those in use: CountUsedNumberChenal 3
                // gives "= V4". When that number would exceed Structures.ChenalsMax, only "Не
                // используется" is offered and the list gets a "---" placeholder.
                if((loadTable.CountUsedNumberChenal + 1) > Structures.ChenalsMax)
                {
                    switch_RasxodColdWater_Picker.ItemsSource = new List<string> { "Не используется" };
                    RasxodListOfPeremens.Add("---");
                }
                else
                {

                    switch_RasxodColdWater_Picker.ItemsSource = new List<string> { "Не используется", "Исп. переменная" };
                    RasxodListOfPeremens.Add("= V" + (loadTable.CountUsedNumberChenal + 1).ToString());

                }
                // Flow has only two modes: 1 selects the variable item and anything else selects
                // not used. Selection is set by item text, so these strings must match the
                // ItemsSource items exactly.
                switch (loadTable.switch_RasxodColdWater)
                {
                    case 1:
                        switch_RasxodColdWater_Picker.SelectedItem = "Исп. переменная";
                        break;

                    default:
                        switch_RasxodColdWater_Picker.SelectedItem = "Не используется";
                        break;
                }
            });
        }
        /// <summary>
        /// Sets up the temperature variable picker and the summer/winter entries for the chosen
        /// mode. Manual enables the entries with the stored values, variable enables the picker
        /// with the one-channel labels, and not used locks everything showing "---".
        /// </summary>
        private void switch_TemperaturaColdWater_Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new list or a new choice rebuilds the controls below; focus and layout
            // changes keep what the user has entered.
            if (e.PropertyName != Picker.ItemsSourceProperty.PropertyName && e.PropertyName != Picker.SelectedItemProperty.PropertyName) return;
            Structures.LoadTable loadTable = AppShell.LoadTable;

            // The labels checked here must match, character for character, the items set in
            // ShowColdWaterOptions.
            switch (switch_TemperaturaColdWater_Picker.SelectedItem as string)
            {
                case ("Не используется"):

                    Peremen_TemperaturaColdWater_Picker.ItemsSource = new List<string> { "---" };
                    Peremen_TemperaturaColdWater_Picker.SelectedIndex = 0;
                    Peremen_TemperaturaColdWater_Picker.IsEnabled = false;

                    tx_summer_Entry.Text = "---";
                    tx_summer_Entry.IsEnabled = false;
                    tx_winter_Entry.Text = "---";
                    tx_winter_Entry.IsEnabled = false;

                    break;

                case ("Задан вручную"):

                    Peremen_TemperaturaColdWater_Picker.ItemsSource = new List<string> { "---" };
                    Peremen_TemperaturaColdWater_Picker.SelectedIndex = 0;
                    Peremen_TemperaturaColdWater_Picker.IsEnabled = false;

                    // ToString here and Double.TryParse in the Save handler both follow the
                    // current culture, so the decimal separator shown is the one the parse
                    // expects.
                    tx_summer_Entry.Text = loadTable.tx_summer.ToString();
                    tx_summer_Entry.IsEnabled = true;
                    tx_winter_Entry.Text = loadTable.tx_winter.ToString();
                    tx_winter_Entry.IsEnabled = true;

                    break;

                case ("Исп. переменная"):

                    // A fresh copy of the list is passed, so the picker receives a new ItemsSource
                    // object. The stored 0-based channel is turned back into its label to reselect
                    // it: channel 2 becomes "= t3".
                    Peremen_TemperaturaColdWater_Picker.ItemsSource = new List<string>(TemperatureListOfPeremens);
                    Peremen_TemperaturaColdWater_Picker.SelectedItem = "= t" + (loadTable.NumChenal_TemperaturaColdWater + 1).ToString();
                    Peremen_TemperaturaColdWater_Picker.IsEnabled = true;

                    tx_summer_Entry.Text = "---";
                    tx_summer_Entry.IsEnabled = false;
                    tx_winter_Entry.Text = "---";
                    tx_winter_Entry.IsEnabled = false;

                    break;
            } 

        }
        /// <summary>
        /// Mirrors the temperature handler for pressure, driving the pressure variable picker and
        /// the Px summer/winter entries.
        /// </summary>
        private void switch_DavlenieColdWater_Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != Picker.ItemsSourceProperty.PropertyName && e.PropertyName != Picker.SelectedItemProperty.PropertyName) return;
            Structures.LoadTable loadTable = AppShell.LoadTable;

            switch (switch_DavlenieColdWater_Picker.SelectedItem as string)
            {
                case ("Не используется"):

                    Peremen_DavlenieColdWater_Picker.ItemsSource = new List<string> { "---" };
                    Peremen_DavlenieColdWater_Picker.SelectedIndex = 0;
                    Peremen_DavlenieColdWater_Picker.IsEnabled = false;

                    Px_summer_Entry.Text = "---";
                    Px_summer_Entry.IsEnabled = false;
                    Px_winter_Entry.Text = "---";
                    Px_winter_Entry.IsEnabled = false;

                    break;

                case ("Задан вручную"):

                    Peremen_DavlenieColdWater_Picker.ItemsSource = new List<string> { "---" };
                    Peremen_DavlenieColdWater_Picker.SelectedIndex = 0;
                    Peremen_DavlenieColdWater_Picker.IsEnabled = false;

                    Px_summer_Entry.Text = loadTable.Px_summer.ToString();
                    Px_summer_Entry.IsEnabled = true;
                    Px_winter_Entry.Text = loadTable.Px_winter.ToString();
                    Px_winter_Entry.IsEnabled = true;

                    break;

                case ("Исп. переменная"):

                    // Reselects the stored pressure channel through its 1-based label, e.g.
                    // NumChenal_DavlenieColdWater 0 becomes "= P1".
                    Peremen_DavlenieColdWater_Picker.ItemsSource = new List<string>(DavlenieListOfPeremens);
                    Peremen_DavlenieColdWater_Picker.SelectedItem = "= P" + (loadTable.NumChenal_DavlenieColdWater + 1).ToString();
                    Peremen_DavlenieColdWater_Picker.IsEnabled = true;

                    Px_summer_Entry.Text = "---";
                    Px_summer_Entry.IsEnabled = false;
                    Px_winter_Entry.Text = "---";
                    Px_winter_Entry.IsEnabled = false;

                    break;
            }
        }
        /// <summary>
        /// Flow has no manual mode and no entries, so only the variable picker is updated.
        /// </summary>
        private void switch_RasxodColdWater_Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != Picker.ItemsSourceProperty.PropertyName && e.PropertyName != Picker.SelectedItemProperty.PropertyName) return;
            Structures.LoadTable loadTable = AppShell.LoadTable;

            switch (switch_RasxodColdWater_Picker.SelectedItem as string)
            {
                case ("Не используется"):

                    Peremen_RasxodColdWater_Picker.ItemsSource = new List<string> { "---" };
                    Peremen_RasxodColdWater_Picker.SelectedIndex = 0;
                    Peremen_RasxodColdWater_Picker.IsEnabled = false;

                    break;

                case ("Исп. переменная"):

                    Peremen_RasxodColdWater_Picker.ItemsSource = new List<string>(RasxodListOfPeremens);
                    // The label built here equals the list's single "= V" item only when the
                    // stored channel is the next free channel computed in ShowColdWaterOptions.
                    Peremen_RasxodColdWater_Picker.SelectedItem = "= V" + (loadTable.NumChenal_RasxodColdWater + 1).ToString();
                    Peremen_RasxodColdWater_Picker.IsEnabled = true;

                    break;
            }

        }
        /// <summary>
        /// Writes the flow mode to the table: 0 for not used, or 1 together with the chosen channel
        /// for variable. The table is saved after the switch even when no case matched.
        /// </summary>
        private void SaveRasxodColdOptions_Clicked(object sender, EventArgs e)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;

            switch (switch_RasxodColdWater_Picker.SelectedItem as string)
            {
                case "Не используется":
                    loadTable.switch_RasxodColdWater = 0;

                    break;

                case "Исп. переменная":
                    String NumChenal_RasxodColdWater = (string)Peremen_RasxodColdWater_Picker.SelectedItem;
                    // With no item chosen, the save stops before anything is written; the label
                    // read above is used only after this check.
                    if (Peremen_RasxodColdWater_Picker.SelectedIndex == -1)
                    {
                        AppShell.userDialogs.Alert("Выберите переменную", "", "Ок");
                        return;
                    }
                    // The channel number is taken from the label's last character alone and made
                    // 0-based: "= V4" gives 4, stored as 3.
                    loadTable.NumChenal_RasxodColdWater = (byte)((Convert.ToInt32(NumChenal_RasxodColdWater.Substring(NumChenal_RasxodColdWater.Length - 1, 1))) - 1);
                    loadTable.switch_RasxodColdWater = 1;

                    break;
            }

            // The edited local table is assigned back before saving, so AppShell.LoadTable holds
            // the change whether LoadTable is a class or a struct.
            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }
        /// <summary>
        /// Validates and stores the pressure settings. Manual mode needs both entries within 0 to
        /// 1.6 (the alert gives MPa) and stores them as float with switch 2; variable mode stores
        /// the chosen channel with switch 1.
        /// </summary>
        private void SaveDavlenieColdOptions_Clicked(object sender, EventArgs e)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;

            // A selection that matches no case, such as not used, leaves the switch at its old
            // value, while the table is still written back and saved.
            switch (switch_DavlenieColdWater_Picker.SelectedItem as string)
            {
                case "Задан вручную":
                    // The first invalid entry stops the save with an alert, so nothing is written
                    // unless both values pass; Double.TryParse follows the current culture's
                    // decimal separator.
                    if (!Double.TryParse(Px_summer_Entry.Text, out double Px_summer) || Px_summer < 0 || Px_summer > 1.6)
                    {
                        AppShell.userDialogs.Alert("Введите значение от 0 до 1,6 МПа.", "", "Ок");
                        return;
                    }
                    if (!Double.TryParse(Px_winter_Entry.Text, out double Px_winter) || Px_winter < 0 || Px_winter > 1.6)
                    {
                        AppShell.userDialogs.Alert("Введите значение от 0 до 1,6 МПа.", "", "Ок");
                        return;
                    }

                    loadTable.Px_summer = (float)Px_summer;
                    loadTable.Px_winter = (float)Px_winter;
                    loadTable.switch_DavlenieColdWater = 2;

                    break;

                case "Исп. переменная":
                    String NumChenal_DavlenieColdWater = (string)Peremen_DavlenieColdWater_Picker.SelectedItem;
                    if (Peremen_DavlenieColdWater_Picker.SelectedIndex == -1)
                    {
                        AppShell.userDialogs.Alert("Выберите переменную", "", "Ок");
                        return;
                    }
                    // As for flow, the last label character gives the 1-based channel: "= P2" is
                    // stored as 1.
                    loadTable.NumChenal_DavlenieColdWater = (byte)((Convert.ToInt32(NumChenal_DavlenieColdWater.Substring(NumChenal_DavlenieColdWater.Length - 1, 1))) - 1);
                    loadTable.switch_DavlenieColdWater = 1;

                    break;
            }

            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }
        /// <summary>
        /// Validates and stores the temperature settings the same way as pressure, with a range of
        /// 0 to 180 degrees for both the summer and winter values.
        /// </summary>
        private void SaveTemperaturaColdOptions_Clicked(object sender, EventArgs e)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;

            switch (switch_TemperaturaColdWater_Picker.SelectedItem as string)
            {
                case "Задан вручную":
                    // Both checks must pass before any field changes, so a bad winter value leaves
                    // the table untouched even when the summer value was valid.
                    if (!Double.TryParse(tx_summer_Entry.Text, out double tx_summer) || tx_summer < 0 || tx_summer > 180)
                    {
                        AppShell.userDialogs.Alert("Введите значение от 0 до 180 град.", "", "Ок");
                        return;
                    }
                    if (!Double.TryParse(tx_winter_Entry.Text, out double tx_winter) || tx_winter < 0 || tx_winter > 180)
                    {
                        AppShell.userDialogs.Alert("Введите значение от 0 до 180 град.", "", "Ок");
                        return;
                    }

                    // The checked doubles are narrowed to float for the table, and switch 2
                    // records manual mode, so ShowColdWaterOptions selects "Задан вручную" on the
                    // next refill.
                    loadTable.tx_summer = (float)tx_summer;
                    loadTable.tx_winter = (float)tx_winter;
                    loadTable.switch_TemperaturaColdWater = 2;

                    break;

                case "Исп. переменная":
                    String NumChenal_TemperaturaColdWater = (string)Peremen_TemperaturaColdWater_Picker.SelectedItem;
                    if (Peremen_TemperaturaColdWater_Picker.SelectedIndex == -1)
                    {
                        AppShell.userDialogs.Alert("Выберите переменную", "", "Ок");
                        return;
                    }
                    // For example, "= t3" is stored as 2, which the PropertyChanged handler turns
                    // back into "= t3" when the variable mode is shown again.
                    loadTable.NumChenal_TemperaturaColdWater = (byte)((Convert.ToInt32(NumChenal_TemperaturaColdWater.Substring(NumChenal_TemperaturaColdWater.Length - 1, 1))) - 1);
                    loadTable.switch_TemperaturaColdWater = 1;

                    break;
            }

            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }
    }
}
