/*
 * Code-behind for a compiled-XAML page whose list handler clears each selection, so a tapped row
 * doesn't stay selected.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FollowerMonitor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkSettingPage : ContentPage
    {
        public LinkSettingPage()
        {
            InitializeComponent();
        }

        private void Listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with a null item, and this check
            // makes that second call do nothing.
            if (e.SelectedItem != null)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
