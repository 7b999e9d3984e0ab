/*
 * Shows one editable card per used pressure channel, built from the settings table held in
 * AppShell, and writes a card back to that table when its save command runs. The constructor
 * creates the list and fills it through ShowPeremens, which does the filling on the main thread.
 * Each card's command carries its own channel index, parses the card's text fields into floats,
 * puts the table back into AppShell and then asks the data manager to save it.
 */
using CyveRel.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatchikiDavleniyaPage : ContentPage
    {
        public ObservableCollection<DatchikiDavleniyaModel> ParamsList { get; set; }
        public DatchikiDavleniyaPage()
        {
            InitializeComponent();
            Title = "Давления";
            AppShell.datchikiDavleniyaPage = this;
            DavlenieListView.BindingContext = new DatchikiDavleniyaModel();
            ParamsList = new ObservableCollection<DatchikiDavleniyaModel>();
            
            ShowPeremens();
        }
        public void ShowPeremens()
        {
            // The rebuild is queued to the UI thread because lb changes the list bound to
            // DavlenieListView.
            Device.BeginInvokeOnMainThread(new Action(lb));
        }

        //Карточки датчиков давления по занятым каналам из таблицы настроек
        unsafe void lb()
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;
            // Clearing first keeps repeated ShowPeremens calls from duplicating cards.
            ParamsList.Clear();
            // Both bounds apply, so a used count of 10 with ChenalsMax of 8 yields cards P1 to P8
            // only.
            for (int i = 0; i < loadTable.CountUsedNumberChenal && i < Structures.ChenalsMax; i++)
            {
                // A copy is needed because lambdas capture the single for-loop variable, which
                // would hold its final value when the command runs.
                int chenal = i;
                DatchikiDavleniyaModel model = new DatchikiDavleniyaModel
                {
                    PeremenText = "P" + (i + 1).ToString(),
                    Switch_davlenie_Items = new List<string> { "Датчик 4-20 мА", "Константа", "Отключен" },
                    Switch_davlenie = loadTable.Switch_davlenie[i],
                    Davlenie_P_max = loadTable.Davlenie_P_max[i].ToString(),
                    Davlenie_Io = loadTable.Davlenie_Io[i].ToString(),
                    Davlenie_Imax = loadTable.Davlenie_Imax[i].ToString(),
                    Davlenie_value = loadTable.Davlenie_value[i].ToString(),
                    Davlenie_value_ON_NS = loadTable.Davlenie_value_ON_NS[i].ToString()
                };
                model.SaveButton = new Command(() => SaveDavlenie(chenal, model));
                ParamsList.Add(model);
            }
            DavlenieListView.ItemsSource = ParamsList;
        }

        //Запись карточки в таблицу настроек и отправка в вычислитель
        unsafe void SaveDavlenie(int chenal, DatchikiDavleniyaModel model)
        {
            Structures.LoadTable loadTable = AppShell.LoadTable;
            loadTable.Switch_davlenie[chenal] = (byte)model.Switch_davlenie;
            // Swapping a comma for a dot and parsing with the invariant culture makes "1,5" and
            // "1.5" both give 1.5. Empty or non-numeric text throws, so the table is not stored or
            // saved.
            loadTable.Davlenie_P_max[chenal] = float.Parse(model.Davlenie_P_max.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Davlenie_Io[chenal] = float.Parse(model.Davlenie_Io.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Davlenie_Imax[chenal] = float.Parse(model.Davlenie_Imax.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Davlenie_value[chenal] = float.Parse(model.Davlenie_value.Replace(',', '.'), CultureInfo.InvariantCulture);
            loadTable.Davlenie_value_ON_NS[chenal] = float.Parse(model.Davlenie_value_ON_NS.Replace(',', '.'), CultureInfo.InvariantCulture);
            AppShell.LoadTable = loadTable;
            // Saving comes after the assignment, so the edited table is already in AppShell.
            AppShell.dataManager.SaveLoadTableWithConfigString();
        }
    }

}
