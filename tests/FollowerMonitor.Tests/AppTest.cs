using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FollowerMonitor.Models;
using FollowerMonitor.Platform;
using FollowerMonitor.ViewModels;
using FollowerMonitor.WebServer;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FollowerMonitor.Tests
{
    /// <summary>
    /// Starts App on the stand-in platform, with a fresh properties store, against the web
    /// replacement; acts as the user does.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected static readonly WebReplacement Web;

        protected readonly string Folder = Directory.CreateTempSubdirectory("followermonitor-test").FullName;

        protected App App;

        protected AppTest()
        {
            CrossInAppBilling.Current.CompletesPurchases = false;
            CrossInAppBilling.Current.PurchasedProductIds.Clear();
        }

        static AppTest()
        {
            // With the thread pool's few default threads on a small machine, the app's fetches were
            // seen to stall for over a second, past the quiet time Dispose waits for, and end in
            // the next test's store.
            ThreadPool.SetMinThreads(32, 32);
            Web = new WebReplacement(new Uri(Environment.GetEnvironmentVariable("HTTPS_PROXY")).Port,
                Environment.GetEnvironmentVariable("SSL_CERT_FILE"), Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
            Web.Start();
        }

        /// <summary>
        /// Lets what the app still fetches in the background (digit images) end in this test's
        /// store: waits until the web replacement has been asked nothing for a while.
        /// </summary>
        public void Dispose()
        {
            int answered;
            do
            {
                answered = Web.Answered;
                Thread.Sleep(300);
            }
            while (Web.Answered != answered);
        }

        protected NavigationPage Stack => (NavigationPage)App.MainPage;

        protected Page Current => Stack.CurrentPage;

        protected MainPageViewModel Home => (MainPageViewModel)Stack.RootPage.BindingContext;


        /// <summary>Starts the app (again) on this test's store and waits for Home's first refresh.</summary>
        protected MainPageViewModel StartApp()
        {
            Phone.Start(Folder);
            App = new App();
            var started = DateTime.Now;
            var home = Home;
            Assert.Equal("Home", home.Title);
            Phone.WaitUntil(() => home.LastRefreshDateTime > started && !home.IsRefreshing);
            return home;
        }

        /// <summary>Does what leads back to Home and waits until Home has shown its refreshed list.</summary>
        protected void WaitForHomeAfter(Action action)
        {
            var published = false;
            Home.PropertyChanged += (sender, e) => published |= e.PropertyName == nameof(MainPageViewModel.Subscriptions);
            action();
            Phone.WaitUntil(() => published);
        }

        protected static void SaveProperties() => Application.Current.SavePropertiesAsync().Wait();

        protected static LinkSetting Link(string icon, string id, string name, int position, bool enabled = true) =>
            new LinkSetting { Item = new SearchItem { SocialMediaIcon = icon, Id = id, Name = name }, Position = position, Enabled = enabled };

        protected static void SaveLinks(params LinkSetting[] links)
        {
            Application.Current.Properties["LinkSettings"] = JsonConvert.SerializeObject(links);
            SaveProperties();
        }

        /// <summary>Taps the toolbar item of the current page that shows this icon.</summary>
        protected void TapToolbar(string icon)
        {
            Current.ToolbarItems.Single(t => ((FileImageSource)t.IconImageSource).File == icon).Command.Execute(null);
        }

        protected T CurrentModel<T>() => (T)Current.BindingContext;

        protected static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            Descendants(root).OfType<T>().First(e => match == null || match(e));

        private static IEnumerable<Element> Descendants(Element root) =>
            root.LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        protected static string LastDialog()
        {
            lock (Phone.Dialogs)
                return Phone.Dialogs.LastOrDefault();
        }
    }
}
