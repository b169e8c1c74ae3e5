/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FollowerMonitor.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SettingPage : ContentPage {
        public SettingPage () {
            // Builds the XAML-defined content; named elements are null before this runs.
            InitializeComponent ();
        }
    }
}
