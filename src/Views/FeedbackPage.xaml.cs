/*
 * Popup page whose content comes from its XAML, compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FollowerMonitor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : PopupPage
    {
        public FeedbackPage ()
        {
            // Loads the XAML-declared content; without this call the page stays empty.
            InitializeComponent ();
        }
    }
}
