/*
 * Xamarin.Forms page whose layout comes entirely from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FollowerMonitor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShopPage : ContentPage
    {
        public ShopPage ()
        {
			// Builds the XAML-defined controls, so use them only after this call.
			InitializeComponent ();
		}
	}
}
