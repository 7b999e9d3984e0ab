using CyveRel.ViewModels;
using System;
using System.Collections.ObjectModel;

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
            // Published as a static field so other code can reach this page; each new instance
            // overwrites it.
            AppShell.datchikiDavleniyaPage = this;
            DavlenieListView.BindingContext = new DatchikiDavleniyaModel();
            ParamsList = new ObservableCollection<DatchikiDavleniyaModel>();
            
            ShowPeremens();
        }
        public void ShowPeremens()
        {
            // Posted to the main thread because lb may touch bound UI, and ShowPeremens can be
            // called from other threads.
            Device.BeginInvokeOnMainThread(new Action(lb));
        }
    }

}
