using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;

using CyveRel.Views;
using Acr.UserDialogs;

using Xamarin.Essentials;

namespace CyveRel.Views
{
    public partial class AlgoritmsPage : ContentPage
    {
        public List<ViewModels.PokazaniyaListViewModel> AlgoritmsData { get; set; }
        public ObservableCollection<ViewModels.PokazaniyaListViewModel.Grouping<string, ViewModels.PokazaniyaListViewModel>> AlgoritmsGroups { get; set; }
        private char[] Qchar = { 'a', 'b', 'c', 'd', 'e', 'f' };
        Converts CONVERTS = new Converts();

        public AlgoritmsPage()
        {
            InitializeComponent();

            Title = "Алгоритмы учета ТЭ";   // - заголовок окна
            // Registers this instance globally; creating another page replaces the reference other
            // classes use.
            AppShell.algoritmsPage = this;      // для возможности обращения к элементам этой текущей страницы из других классов

            AlgoritmsListView.BindingContext = new ViewModels.PokazaniyaListViewModel();
            AlgoritmsData = new List<ViewModels.PokazaniyaListViewModel>();
            AlgoritmsLoadAllPodsystemsTY();
        }

        async void AlgoritmsAddSystemButton_Clicked(object sender, EventArgs e)
        {
            // The add-subsystem page is created once and reused, so state left on it persists
            // between visits.
            if (AppShell.addNewPodsystemPage == null)
            {
                AppShell.addNewPodsystemPage = new AddNewPodsystemPage();
            }

            await Navigation.PushAsync(AppShell.addNewPodsystemPage);
        }
        void AlgoritmsDeleteButton_Clicked(object sender, EventArgs e)
        {
            AppShell.dataManager.AlgoritmsDelete();
        }

        /// <summary>
        /// Lets other classes block adding while the device state forbids it.
        /// </summary>
        public void MakeEnableAddSystemButton(bool EnableState)
        {
            AlgoritmsAddSystemButton.IsEnabled = EnableState;
        }

        void ShowAlgoritmsGroups()
        {
            // Rebuilds the grouped view from AlgoritmsData each call; groups keep the order in
            // which each GroupName first appears, and an empty list shows no groups.
            var dataGroups = from p in AlgoritmsData
                             group p by p.GroupName into g
                             select new ViewModels.PokazaniyaListViewModel.Grouping<string, ViewModels.PokazaniyaListViewModel>(g.Key, g);
            AlgoritmsGroups = new ObservableCollection<ViewModels.PokazaniyaListViewModel.Grouping<string, ViewModels.PokazaniyaListViewModel>>(dataGroups);

            // The ListView has IsGroupingEnabled set, so its items must be these groupings rather
            // than flat view models.
            AlgoritmsListView.ItemsSource = AlgoritmsGroups;
        }
    }
}
