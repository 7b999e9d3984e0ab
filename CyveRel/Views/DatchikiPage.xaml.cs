/*
 * Tabbed page that loads its XAML, then publishes itself through a static AppShell field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatchikiPage : TabbedPage
    {
        public DatchikiPage()
        {
            InitializeComponent();
            AppShell.datchikiPage = this;
        }
    }
}
