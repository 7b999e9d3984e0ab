/*
 * Shows and edits one card of settings per channel, taken from the shared AppShell.LoadTable. On
 * creation the page stores itself on AppShell and fills the list at once. Each card's save command
 * parses that card's text fields back into its channel's slot of the table and then asks the data
 * manager to save the whole table.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Acr.UserDialogs;
using CyveRel.ViewModels;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatchikiRasxodaPage : ContentPage
    {

        #region Обработка параметров   
        public ObservableCollection<DatchikiRasxodaModel> ParamsList { get; set; }

        public DatchikiRasxodaPage()
        {
            InitializeComponent();
            Title = "Расхода";
            AppShell.datchikiRasxodaPage = this;
            RasxodListView.BindingContext = new DatchikiRasxodaModel();
            ParamsList = new ObservableCollection<DatchikiRasxodaModel>();
            ShowPeremens();
        }



        public void ShowPeremens()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Rebuilt from the settings table on every refresh, one card per channel in use.
                ParamsList.Clear();
                // Both bounds are checked, so if the count in use is 10 and ChenalsMax is 8, only
                // 8 cards are built and the table arrays are never indexed past ChenalsMax.
                for (int i = 0; i < AppShell.LoadTable.CountUsedNumberChenal && i < Structures.ChenalsMax; i++)
                {
                    // After the loop this field holds the last channel's card; with a count of
                    // zero it keeps its earlier value and the list stays empty.
                    AppShell.datchikiRasxodaModel = CreateRasxodModel(i);
                    ParamsList.Add(AppShell.datchikiRasxodaModel);
                }
                RasxodListView.ItemsSource = ParamsList;
            });

        }

        unsafe DatchikiRasxodaModel CreateRasxodModel(int chenal)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;
            DatchikiRasxodaModel model = new DatchikiRasxodaModel
            {
                PeremenText = "V" + (chenal + 1).ToString(),
                Switch_volume_Items = new List<string> { "Импульсный", "Отключен" },
                Switch_volume = loadTable.Switch_volume[chenal],
                Rasxod_Bimpulsa = loadTable.Rasxod_Bimpulsa[chenal].ToString(),
                Rasxod_MinValue = loadTable.Rasxod_MinValue[chenal].ToString(),
                Rasxod_PerValue = loadTable.Rasxod_PerValue[chenal].ToString(),
                Rasxod_MaxValue = loadTable.Rasxod_MaxValue[chenal].ToString()
            };
            // The lambda captures this call's own chenal and model, so each card's button writes
            // only its own channel.
            model.SaveButton = new Command(() => SaveRasxod(chenal, model));
            return model;
        }

        //Запись карточки в таблицу настроек и отправка в вычислитель
        unsafe void SaveRasxod(int chenal, DatchikiRasxodaModel model)
        {
            // Edits go into a local and are assigned back to AppShell.LoadTable before saving, so
            // the save call sees the new values.
            Structures.LoadTable loadTable = AppShell.LoadTable;
            loadTable.Switch_volume[chenal] = (byte)model.Switch_volume;
            // Commas become dots before the invariant parse, so "1,5" and "1.5" both give 1.5;
            // empty or non-numeric text throws here, and the save below is not reached.
            loadTable.Rasxod_Bimpulsa[chenal] = float.Parse(model.Rasxod_Bimpulsa.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Rasxod_MinValue[chenal] = float.Parse(model.Rasxod_MinValue.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Rasxod_PerValue[chenal] = float.Parse(model.Rasxod_PerValue.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Rasxod_MaxValue[chenal] = float.Parse(model.Rasxod_MaxValue.Replace(',', '.'), CultureInfo.InvariantCulture);
            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }
        #endregion
    }
}
