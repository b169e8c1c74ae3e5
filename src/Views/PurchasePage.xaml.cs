/*
 * Code-behind that only loads the page's XAML, which the attribute compiles at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FollowerMonitor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePage : ContentPage
    {
        public PurchasePage()
        {
            InitializeComponent();
        }
    }
}
