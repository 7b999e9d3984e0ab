/*
 * Shows current readings for the item chosen in a picker as a grouped list view. Picking an item,
 * or a call to GetedNewTekyshieData, rebuilds the table. The shared AppShell.pokazaniyaFunctions
 * helper is given the data list and the picker index. The list is then grouped by GroupName on the
 * main thread, with the "Нештатные ситуации" group moved to the end. The refresh button only calls
 * AppShell.dataManager, and redrawing happens when GetedNewTekyshieData is called.
 */
using CyveRel.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TekyshiePage : ContentPage
    {
        public TekyshiePage()
        {
            InitializeComponent();

            Title = "Текущие показания";
            
            // Stores this instance in a static field of AppShell, so other code holding that field
            // can reach the page, for example to call GetedNewTekyshieData.
            AppShell.tekyshiePage = this;

            TekyshieListView.BindingContext = new PokazaniyaListViewModel();

            // The list is created before the picker is filled, so if filling changes the
            // selection, the handler receives a non-null list.
            TekPokazaniyaData = new List<PokazaniyaListViewModel>();
            ShowPodSystemsInPicker();
        }

        /// <summary>
        /// Показать имена ПУ в Picker'е
        /// </summary>
        public void ShowPodSystemsInPicker() => AppShell.pokazaniyaFunctions.PriparePokazViewFromConfigurationString(PodSystemPicker);


        /// <summary>
        /// Список дынных для отображения
        /// </summary>
        public List<PokazaniyaListViewModel> TekPokazaniyaData { get; set; }


        /// <summary>
        /// Установить список в ListView
        /// </summary>
        public ObservableCollection<PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>> TekPokazaniyaGroups { get; set; }


        /// <summary>
        /// Если произошел выбор элемента из Picker'а, то перепиываем таблицу
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PodSystemPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowTekPokazaniyaData();            
        }

        /// <summary>
        /// Показать таблицу с текущими показаниями
        /// </summary>
        public void ShowTekPokazaniyaData()
        {
            // The grouping below reads TekPokazaniyaData only after this call returns, together
            // with the picker's index and the values held on AppShell.
            AppShell.pokazaniyaFunctions.ShowPokazaniyaTable(
                TekPokazaniyaData,
                PodSystemPicker.SelectedIndex,
                AppShell.TekyshieTable,
                AppShell.pokazaniyaFunctions.RazdelitelForShowPokaz,
                AppShell.pokazaniyaFunctions.TekyshieTemperatura,
                AppShell.pokazaniyaFunctions.TekyshieDavlenie,
                AppShell.pokazaniyaFunctions.TekyshieObemnui_rasxod,
                AppShell.pokazaniyaFunctions.TekyshieMassovui_rasxod,
                AppShell.pokazaniyaFunctions.TekyshieEnergi,
                AppShell.pokazaniyaFunctions.TekyshieObemnui_rasxod_ed,
                AppShell.pokazaniyaFunctions.TekyshieMassovui_rasxod_ed,
                AppShell.pokazaniyaFunctions.TekyshieEnergi_ed);

            // ItemsSource is a UI property, so the grouping and assignment run on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // LINQ grouping keeps groups in the order their keys first appear in
                // TekPokazaniyaData.
                var Groups = from p in TekPokazaniyaData
                            group p by p.GroupName into g
                            select new PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>(g.Key, g);

                TekPokazaniyaGroups = new ObservableCollection<PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>>(Groups);

                for (var i = 0; i < TekPokazaniyaGroups.Count; i++)
                {
                    if (TekPokazaniyaGroups[i].GroupName == "Нештатные ситуации")
                    {
                        // Appending first and removing second moves the group to the end, because
                        // the copy lands after index i. Example: [X, A, B] becomes [X, A, B, X],
                        // then [A, B, X].
                        TekPokazaniyaGroups.Insert(TekPokazaniyaGroups.Count, TekPokazaniyaGroups[i]);
                        TekPokazaniyaGroups.RemoveAt(i);
                    }
                }

                TekyshieListView.ItemsSource = TekPokazaniyaGroups;
            });
        }

        /// <summary>
        /// Обновление таблицы - получение данных с сервера
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateToolbar_Clicked(object sender, EventArgs e)
        {
            AppShell.dataManager.UpdateTekyshiePokazaniya();
        }

        /// <summary>
        /// Получили новые данные с сервера
        /// </summary>
        public void GetedNewTekyshieData()
        {
            ShowTekPokazaniyaData();
        }

    }
}
