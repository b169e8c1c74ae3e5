/*
 * Code-behind for a Rg.Plugins.Popup page whose content comes from its build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Mvvm;
using Rg.Plugins.Popup.Pages;

namespace FollowerMonitor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupHelpPage : PopupPage
    {
        public PopupHelpPage()
        {
            // Builds the XAML content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
