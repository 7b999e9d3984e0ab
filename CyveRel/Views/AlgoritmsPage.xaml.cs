/*
 * Shows the configured metering subsystems as a grouped list. It reads the subsystem table in
 * AppShell and turns each subsystem into rows for its channels, ambient sensor, formulas and total
 * heat label. It then groups the rows by subsystem and binds them to the list view. The
 * constructor registers the page in AppShell so other classes can trigger a reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using CymeZo;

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
        /// <summary>
        /// Maps a subsystem's QcharIndex to the letter of its total heat label; only indexes 0 to 5
        /// produce a row.
        /// </summary>
        private char[] Qchar = { 'a', 'b', 'c', 'd', 'e', 'f' };
        Converts CONVERTS = new Converts();

        public AlgoritmsPage()
        {
            InitializeComponent();

            Title = "Алгоритмы учета ТЭ";   // - заголовок окна
            AppShell.algoritmsPage = this;      // для возможности обращения к элементам этой текущей страницы из других классов

            AlgoritmsListView.BindingContext = new ViewModels.PokazaniyaListViewModel();
            AlgoritmsData = new List<ViewModels.PokazaniyaListViewModel>();
            AlgoritmsLoadAllPodsystemsTY();
        }

        async void AlgoritmsAddSystemButton_Clicked(object sender, EventArgs e)
        {
            // The add page is created once and reused on later clicks.
            if (AppShell.addNewPodsystemPage == null)
            {
                AppShell.addNewPodsystemPage = new AddNewPodsystemPage();
            }

            await Navigation.PushAsync(AppShell.addNewPodsystemPage);
        }
        void AlgoritmsDeleteButton_Clicked(object sender, EventArgs e)
        {
            // Deletion is handled by the shared data manager, not by this page.
            AppShell.dataManager.AlgoritmsDelete();
        }

        public void MakeEnableAddSystemButton(bool EnableState)
        {
            AlgoritmsAddSystemButton.IsEnabled = EnableState;
        }

        //Список подсистем учета с их каналами и формулами; вызывается и из потока приема данных
        public unsafe void AlgoritmsLoadAllPodsystemsTY()
        {
            // All list changes run on the UI thread, because this method is also called from the
            // receiving thread. Clearing first keeps repeated reloads from duplicating rows.
            Device.BeginInvokeOnMainThread(() =>
            {
                AlgoritmsData.Clear();
                // Both limits keep the index inside the subsystem array, even if the loaded count
                // is larger.
                for (int i = 0; i < AppShell.LoadTable.CountPodSystemsYchetaTY && i < Structures.PodSystemsMax; i++)
                {
                    Structures.PodSystemaYchetaTY podSystema = AppShell.PodSystemaYchetaTY[i];
                    // Text slot 0 holds the subsystem name, so the third subsystem named "Heat"
                    // gives "3. Heat".
                    string GroupName = (i + 1).ToString() + ". " + Text(podSystema, 0);
                    // Channel numbers are shown from 1. With FirstUsedNumberChenal 2 and
                    // CountChenals 2, the value is "[t3, P3, V3] [t4, P4, V4]". A count of zero
                    // gives an empty string.
                    int first = podSystema.FirstUsedNumberChenal.FixedElementField + 1;
                    string chenals = string.Join(" ", Enumerable.Range(first, podSystema.CountChenals.FixedElementField)
                        .Select(n => "[t" + n + ", P" + n + ", V" + n + "]"));
                    AlgoritmsData.Add(new ViewModels.PokazaniyaListViewModel { GroupName = GroupName, Name = "Каналы:", Value = chenals, ValueED = "" });
                    AlgoritmsData.Add(new ViewModels.PokazaniyaListViewModel { GroupName = GroupName, Name = "Датчик окр. среды:", Value = podSystema.UseTemperatOkrSredu == 1 ? "Да" : "Нет", ValueED = "" });
                    // Slots 1 to 4 hold mass formulas and slots 5 to 8 hold heat energy formulas.
                    // Empty slots add no row.
                    for (int k = 1; k <= 8; k++)
                    {
                        string formula = Text(podSystema, k);
                        if (formula != "")
                            AlgoritmsData.Add(new ViewModels.PokazaniyaListViewModel { GroupName = GroupName, Name = k <= 4 ? "Учет массы:" : "Формула ТЭ:", Value = formula, ValueED = "" });
                    }
                    if (podSystema.QcharIndex < Qchar.Length)
                        AlgoritmsData.Add(new ViewModels.PokazaniyaListViewModel { GroupName = GroupName, Name = "Суммарная ТЭ:", Value = "Q" + Qchar[podSystema.QcharIndex], ValueED = "" });
                }
                ShowAlgoritmsGroups();
            });
        }

        unsafe string Text(Structures.PodSystemaYchetaTY podSystema, int index)
        {
            // Each slot is PodSystemTextLen bytes long, so slot k starts at k times that length.
            // Trailing NULs are trimmed, so an unused slot comes back as "".
            return CONVERTS.GetUniStringFromFixedBytes(podSystema.Texts + index * Structures.PodSystemTextLen, Structures.PodSystemTextLen).TrimEnd('\0');
        }

        void ShowAlgoritmsGroups()
        {
            // Groups keep the order in which they first appear. The number prefix keeps subsystems
            // with the same name in separate groups.
            var dataGroups = from p in AlgoritmsData
                             group p by p.GroupName into g
                             select new ViewModels.PokazaniyaListViewModel.Grouping<string, ViewModels.PokazaniyaListViewModel>(g.Key, g);
            AlgoritmsGroups = new ObservableCollection<ViewModels.PokazaniyaListViewModel.Grouping<string, ViewModels.PokazaniyaListViewModel>>(dataGroups);

            // A new collection is assigned on each reload, and this replacement is what refreshes
            // the list view.
            AlgoritmsListView.ItemsSource = AlgoritmsGroups;
        }
    }
}
