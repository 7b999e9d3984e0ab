/*
 * Builds a temperature list page that stores itself in AppShell.datchikiTemperaturePage and fills
 * its list view from AfterReceiveFromBleEvents.Temperatures.Items.
 */
using Acr.UserDialogs;
using BelmeZa.ViewModels;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BelmeZa.Views
{
    public partial class DatchikiTemperaturePage : ContentPage
    {
        public ObservableCollection<DatchikiTemperatureModel> ParamsList { get; set; }
        public DatchikiTemperaturePage()
        {
            InitializeComponent();

            Title = "Температуры";

            // The static field holds the most recently constructed page, so each new instance
            // replaces the previous one.
            AppShell.datchikiTemperaturePage = this;

            this.TemperatureListView.BindingContext = new DatchikiTemperatureModel();
            ParamsList = new ObservableCollection<DatchikiTemperatureModel>();

            ShowPeremens();
        }
        /// <summary>
        /// Установка параметров отображения
        /// </summary>
        public void ShowPeremens()
        {
            // The assignment is posted to the main thread, so callers on any thread can refresh
            // the list.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.TemperatureListView.ItemsSource = AfterReceiveFromBleEvents.Temperatures.Items;
            });
        }
    }
}
