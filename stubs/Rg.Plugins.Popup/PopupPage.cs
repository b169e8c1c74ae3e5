// Stand-in for Rg.Plugins.Popup (not served here): a popup page, navigated to like any page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
