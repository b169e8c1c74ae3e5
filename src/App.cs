/*
 * Prism calls RegisterTypes first and OnInitialized after it, so every segment of the start URI
 * must already be registered by then. Each page is found by its class name, and each service
 * interface is bound to one instance that every asker shares.
 */
using FollowerMonitor.Services;
using FollowerMonitor.Views;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;

namespace FollowerMonitor
{
    /// <summary>
    /// The start: registers the pages and the services, then opens Home.
    /// </summary>
    public class App : PrismApplication
    {
        protected override async void OnInitialized()
        {
            // OnInitialized is async void, so App's constructor can return before this navigation
            // ends, and the example host waits until Home's view model appears.
            await NavigationService.NavigateAsync("NavigationPage/MainPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<LinkSettingPage>();
            containerRegistry.RegisterForNavigation<SearchChannelPage>();
            containerRegistry.RegisterForNavigation<PopupHelpPage>();
            containerRegistry.RegisterForNavigation<FeedbackPage>();
            containerRegistry.RegisterForNavigation<SettingPage>();
            containerRegistry.RegisterForNavigation<ShopPage>();
            containerRegistry.RegisterForNavigation<PurchasePage>();

            containerRegistry.RegisterSingleton<IFirebaseService, FirebaseService>();
            containerRegistry.RegisterSingleton<ISocialMediaService, SocialMediaService>();
        }
    }
}
