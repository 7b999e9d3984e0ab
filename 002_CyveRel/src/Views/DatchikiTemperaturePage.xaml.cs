using System.Collections.ObjectModel;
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

            // This instance only serves as the ListView's binding context; rows come from
            // ParamsList, which is filled when LoadTemperatureData runs.
            TemperatureListView.BindingContext = new DatchikiTemperatureModel();
            ParamsList = new ObservableCollection<DatchikiTemperatureModel>();
            ShowPeremens();
        }

        public void ShowPeremens()
        {
            // Marshals loading onto the UI thread, so callers off the main thread can refresh the
            // list.
            Device.BeginInvokeOnMainThread(LoadTemperatureData);
        }

    }
}
