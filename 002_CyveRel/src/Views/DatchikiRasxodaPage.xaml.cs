using System.Collections.ObjectModel;
using Acr.UserDialogs;
using CyveRel.Models;
using CyveRel.Services;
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
            // Stores this instance in a static field on AppShell so other code can reach this
            // page.
            AppShell.datchikiRasxodaPage = this;
            RasxodListView.BindingContext = new DatchikiRasxodaModel();
            ParamsList = new ObservableCollection<DatchikiRasxodaModel>();
            ShowPeremens();
        }



        public void ShowPeremens()
        {
            // The collection may drive UI, so it is changed only on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Each call appends the shared model again, so repeated calls add duplicate cards.
                ParamsList.Add(AppShell.datchikiRasxodaModel);
            });

        }
        #endregion
    }
}
