using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CymeZo.ViewModels;

namespace CymeZo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    { 
        /// <summary>
        /// Privacy policy HTML comes from App.PrivacyPolicyContent and is shown in the embedded
        /// webView.
        /// </summary>
        public AboutPage()
        {
            // Must run first, since webView is created by the XAML.
            InitializeComponent();
            HtmlWebViewSource webContent = new HtmlWebViewSource();
            webContent.Html = App.PrivacyPolicyContent;
            webView.Source = webContent;

        }
    }
}
