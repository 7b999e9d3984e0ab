/*
 * Page code-behind that publishes its instance in the static AppShell.datchikiDavleniyaPage. It
 * sets DavlenieListView's binding context to a new DatchikiDavleniyaModel backed by shared
 * DataStorage values, then has RefreshPeremens run on the main thread.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using BelmeZa.Models;
using BelmeZa.ViewModels;


using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;

namespace BelmeZa.Views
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
            // Marshals the refresh onto the main thread, so ShowPeremens can be called from a
            // non-UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                RefreshPeremens();
            });
        }
    }
}
