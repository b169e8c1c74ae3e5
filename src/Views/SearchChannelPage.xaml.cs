/*
 * Code-behind for a Xamarin.Forms page whose content is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FollowerMonitor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchChannelPage : ContentPage
    {
        public SearchChannelPage()
        {
            // Builds the XAML-declared content, which must happen before it is used.
            InitializeComponent();
        }
    }
}
