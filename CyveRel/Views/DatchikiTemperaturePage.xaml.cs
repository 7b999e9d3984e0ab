/*
 * Shows an editable temperature-sensor card for each used channel of the shared settings table and
 * writes an edited card back. The constructor assigns the page to AppShell.datchikiTemperaturePage
 * and calls ShowPeremens, which queues LoadTemperatureData on the main thread. That method
 * rebuilds ParamsList from AppShell.LoadTable. Each card's SaveButton passes its own channel to
 * SaveTemperatura, which copies the card's fields into the table, stores the table on AppShell and
 * asks the data manager to save it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using CyveRel.ViewModels;
using Xamarin.Forms;

namespace CyveRel.Views
{
    public partial class DatchikiTemperaturePage : ContentPage
    {
        public ObservableCollection<DatchikiTemperatureModel> ParamsList { get; set; }

        public DatchikiTemperaturePage()
        {
            InitializeComponent();
            Title = "Температуры";
            AppShell.datchikiTemperaturePage = this;

            TemperatureListView.BindingContext = new DatchikiTemperatureModel();
            ParamsList = new ObservableCollection<DatchikiTemperatureModel>();
            ShowPeremens();
        }

        public void ShowPeremens()
        {
            // Queues the load on the main thread, so ParamsList and ItemsSource are changed from
            // the UI thread even when ShowPeremens is called from elsewhere.
            Device.BeginInvokeOnMainThread(LoadTemperatureData);
        }

        //Карточки датчиков температуры по занятым каналам из таблицы настроек
        unsafe void LoadTemperatureData()
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;
            ParamsList.Clear();
            // With CountUsedNumberChenal 3 this builds cards t1 to t3; ChenalsMax caps the loop
            // even if the count is larger.
            for (int i = 0; i < loadTable.CountUsedNumberChenal && i < Structures.ChenalsMax; i++)
            {
                // The copy gives each SaveButton lambda its own channel; capturing i directly
                // would hand every card the loop's final value.
                int chenal = i;
                DatchikiTemperatureModel model = new DatchikiTemperatureModel
                {
                    PeremenText = "t" + (i + 1).ToString(),
                    Switch_temperatura_Items = new List<string> { "Датчик", "Константа", "Отключен" },
                    Switch_temperatura = loadTable.Switch_temperatura[i],
                    Type_datchikov_temperatur_Items = new List<string> { "Pt (W100=1,385)", "Pt (W100=1,391)", "Cu (W100=1,428)" },
                    Type_datchikov_temperatur = loadTable.Type_datchikov_temperatur[i],
                    Ro_datchikov_temperatur_Items = new List<string> { "100", "500", "1000" },
                    Ro_datchikov_temperatur = loadTable.Ro_datchikov_temperatur[i],
                    Temperatura_value = loadTable.Temperatura_value[i].ToString(),
                    Temperatura_MinValue = loadTable.Temperatura_MinValue[i].ToString(),
                    Temperatura_MaxValue = loadTable.Temperatura_MaxValue[i].ToString()
                };
                model.SaveButton = new Command(() => SaveTemperatura(chenal, model));
                ParamsList.Add(model);
            }
            TemperatureListView.ItemsSource = ParamsList;
        }

        //Запись карточки в таблицу настроек и отправка в вычислитель
        unsafe void SaveTemperatura(int chenal, DatchikiTemperatureModel model)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;
            // The selector values are stored as bytes, taken as indexes into the three-item lists
            // built for the card.
            loadTable.Switch_temperatura[chenal] = (byte)model.Switch_temperatura;
            loadTable.Type_datchikov_temperatur[chenal] = (byte)model.Type_datchikov_temperatur;
            loadTable.Ro_datchikov_temperatur[chenal] = (byte)model.Ro_datchikov_temperatur;
            // Replacing ',' with '.' lets "21,5" and "21.5" both parse to 21.5; text that is still
            // not a number makes float.Parse throw, so nothing after it runs.
            loadTable.Temperatura_value[chenal] = float.Parse(model.Temperatura_value.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Temperatura_MinValue[chenal] = float.Parse(model.Temperatura_MinValue.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Temperatura_MaxValue[chenal] = float.Parse(model.Temperatura_MaxValue.Replace(',', '.'), CultureInfo.InvariantCulture);
            AppShell.LoadTable = loadTable;
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }

    }
}
