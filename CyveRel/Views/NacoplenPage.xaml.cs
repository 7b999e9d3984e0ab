/*
 * Shows accumulated readings for the subsystem chosen in PodSystemPicker, grouped by GroupName in
 * NacoplenListView. The constructor registers the page on AppShell and fills the picker from
 * configuration. Picker changes and GetedNewNacoplenData both redraw through
 * ShowNacoplenPokazaniyaData, which fills the shared list and then regroups it for display.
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
    public partial class NacoplenPage : ContentPage
    {
      public List<PokazaniyaListViewModel> NacoplenPokazaniyaData { get; set; }
      public ObservableCollection<PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>> NacoplenPokazaniyaGroups { get; set; }
     
      public NacoplenPage( )
      {
        InitializeComponent();
        Title = "Накопленные показания";

        AppShell.nacoplenPage = this;

        NacoplenListView.BindingContext = new PokazaniyaListViewModel();
       
        // The list must exist before any redraw, because ShowNacoplenPokazaniyaData passes it to
        // ShowSummarnueTable to be filled.
        NacoplenPokazaniyaData = new List<PokazaniyaListViewModel>();
        ShowPodSystemsInPicker();
      }//constructor

      public void ShowPodSystemsInPicker()
      {
        AppShell.pokazaniyaFunctions.PriparePokazViewFromConfigurationString(PodSystemPicker);
      }

      private void PodSystemPicker_SelectedIndexChanged(object sender, EventArgs e)
      {
        ShowNacoplenPokazaniyaData();
      }

      public void ShowNacoplenPokazaniyaData()
      {
        AppShell.pokazaniyaFunctions.ShowSummarnueTable(NacoplenPokazaniyaData, PodSystemPicker.SelectedIndex, AppShell.SummarnueTable, AppShell.pokazaniyaFunctions.RazdelitelForShowPokaz);

        // Grouping and the ItemsSource assignment are queued to the main thread, so the list
        // updates correctly even when this method is called off it.
        Device.BeginInvokeOnMainThread(() =>
        {
          // Groups follow the order in which each GroupName first appears, so items A, B, A give
          // group A then group B.
          var sorted = from p in NacoplenPokazaniyaData group p by p.GroupName into g select new PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>(g.Key, g);
          NacoplenPokazaniyaGroups = new ObservableCollection<PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>>(sorted);
          NacoplenListView.ItemsSource = NacoplenPokazaniyaGroups;
        });
      }

      private void UpdateToolbar_Clicked(object sender, EventArgs e)
      {
        // Only starts the update; this handler does not redraw the list.
        AppShell.dataManager.UpdateNacoplenPokazaniya();
      }

      public void GetedNewNacoplenData()
      {
        ShowNacoplenPokazaniyaData();
      }
    }//class
}//namespace
