/*
 * Exercises the home page: pull-to-refresh, the refresh rate limit, ads, the digit images of each
 * row and the switch between the portrait list and the landscape carousel. PullToRefresh raises
 * the list's refresh as a pull gesture would and waits until Home reports that refreshing has
 * finished. StartWithTwoChannels starts the app so properties exist, saves two links and starts
 * again so the home page loads them. Row, IconOf and DigitsOf read a drawn list row, where column
 * 0 holds the network icon, column 1 the channel picture, and columns from 2 on hold one image per
 * digit of the count.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FollowerMonitor.Platform;
using FollowerMonitor.ViewModels;
using MarcTron.Plugin;
using MarcTron.Plugin.Controls;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace FollowerMonitor.Tests
{
    /// <summary>J2: refresh and ads; J3: Home in portrait and landscape.</summary>
    public class HomeTests : AppTest
    {
        private void PullToRefresh()
        {
            ((IListViewController)Find<ListView>(Current)).SendRefreshing();
            Phone.WaitUntil(() => !Home.IsRefreshing);
        }

        private MainPageViewModel StartWithTwoChannels()
        {
            StartApp();
            SaveLinks(Link("youtube.png", "UCK8sQmJBp8GCxrOtXWBpyEA", "Google", 0), Link("twitch.png", "12826", "Twitch", 1));
            return StartApp();
        }

        private Grid Row(int index) => (Grid)((ViewCell)Find<ListView>(Current).TemplatedItems[index]).View;

        /// <summary>
        /// Single throws unless column 0 holds exactly one image, so this also checks that the row
        /// has a single icon.
        /// </summary>
        private static string IconOf(Grid row) => ((FileImageSource)row.Children.OfType<Image>().Single(i => Grid.GetColumn(i) == 0).Source).File;

        /// <summary>
        /// Ordering by column makes the joined string read left to right; the digit function maps
        /// each image to a character, such as its digit or a marker for its source type.
        /// </summary>
        private static string DigitsOf(Grid row, Func<Image, string> digit) =>
            string.Concat(row.Children.OfType<Image>().Where(i => Grid.GetColumn(i) >= 2).OrderBy(Grid.GetColumn).Select(digit));

        [Fact]
        public void PullToRefreshFetchesAgainAfterAnInterstitial()
        {
            var home = StartApp();
            var before = home.LastRefreshDateTime;
            var loaded = CrossMTAdmob.Current.LoadedInterstitials.Count;
            var shown = CrossMTAdmob.Current.ShownInterstitials;
            // A count of 11300001 proves the refresh fetched again; finally puts back 11300000 so
            // other tests see the usual value.
            Web.Data.YouTube[0].Followers = 11300001;
            try
            {
                PullToRefresh();
            }
            finally
            {
                Web.Data.YouTube[0].Followers = 11300000;
            }

            // The interstitial appears only after the refresh has finished, so the test waits for
            // the shown count to grow by one.
            Phone.WaitUntil(() => CrossMTAdmob.Current.ShownInterstitials == shown + 1);
            Assert.Equal(11300001, home.Subscriptions.Single().Subscriptions);
            Assert.True(home.LastRefreshDateTime > before);
            Assert.Equal(loaded + 1, CrossMTAdmob.Current.LoadedInterstitials.Count);
            // After the refresh both a 15 minute timer and a 5 second timer are registered.
            Assert.Contains(TimeSpan.FromMinutes(15), Phone.Timers);
            Assert.Contains(TimeSpan.FromSeconds(5), Phone.Timers);
        }

        [Fact]
        public async Task ATimerRefreshDuringAnotherRefreshShowsEachChannelOnce()
        {
            var home = StartWithTwoChannels();

            // Two overlapping refreshes must not duplicate channels: the list ends with each
            // channel once and IsRefreshing back to false.
            await Task.WhenAll(home.Refresh(), home.Refresh());

            Assert.False(home.IsRefreshing);
            Assert.Equal(new[] { "Google", "Twitch" }, home.Subscriptions.Select(s => s.Item.Name));
        }

        [Fact]
        public void TheSixthRefreshWithinFiveMinutesIsRefused()
        {
            StartApp();
            // Five pulls are accepted; LastDialog can be null when nothing has been shown, hence
            // the fallback to an empty string.
            for (var i = 0; i < 5; i++)
                PullToRefresh();
            Assert.DoesNotContain("frequently", LastDialog() ?? "");

            PullToRefresh();

            // The sixth pull inside the window gives the 5 minute message instead of fetching.
            Assert.Equal("Error: You're refreshing too frequently.\nPlease try again after 5 mins.", LastDialog());
        }

        [Fact]
        public void PurchasedAdsShowNoBannerAndNoInterstitial()
        {
            StartApp();
            Assert.NotNull(Find<MTAdView>(Current));
            // Ads set to "Purchased" and saved, then restarted, so the page is rebuilt without the
            // banner.
            Application.Current.Properties["Ads"] = "Purchased";
            SaveProperties();
            StartApp();
            var loaded = CrossMTAdmob.Current.LoadedInterstitials.Count;

            // With ads purchased, a refresh loads no interstitial, so the loaded count stays the
            // same.
            PullToRefresh();

            Assert.Equal(loaded, CrossMTAdmob.Current.LoadedInterstitials.Count);
            Assert.Empty(((StackLayout)((ContentPage)Current).Content).Children.OfType<MTAdView>());
        }

        [Fact]
        public void PortraitRowsShowADigitImagePerDigitFromTheDownloadAddressThenFromStore()
        {
            StartApp();
            var row = Row(0);

            // Each digit image address is the image base, the "normal%2Fnormal" prefix and then
            // the digit, so stripping the prefix and taking the first character reads back
            // 11300000.
            Assert.Equal("11300000", DigitsOf(row, i => ((UriImageSource)i.Source).Uri.ToString().Replace(Constants.ImageBaseUrl + "normal%2Fnormal", "")[0].ToString()));
            // Column 0 is the network icon file and column 1 the channel picture address; the
            // "File: " and "Uri: " prefixes of ToString are removed.
            Assert.Equal(new[] { "youtube.png", "https://yt3.ggpht.com/-v0soe-ievYE/AAAAAAAAAAI/AAAAAAAAAAA/OixOH_h84Po/s88-c-k-no-mo-rj-c0xffffff/photo.jpg" },
                row.Children.OfType<Image>().Where(i => Grid.GetColumn(i) < 2).OrderBy(Grid.GetColumn).Select(i => i.Source.ToString().Replace("File: ", "").Replace("Uri: ", "")));
            // The refresh waits for the key normal9, so the redrawn row can take all eight digits
            // from stored images as stream sources.
            Phone.WaitUntil(() => Application.Current.Properties.ContainsKey("normal9"));

            PullToRefresh();
            row = Row(0);

            Assert.Equal(8, DigitsOf(row, i => i.Source is StreamImageSource ? "s" : "").Length);
        }

        [Fact]
        public void AfterARefreshEachRowShowsItsOwnChannelWhenOnlyTheFirstWasDrawn()
        {
            StartWithTwoChannels();
            // Only row 0 has been drawn before the refresh; afterwards each row must still show
            // its own channel's icon.
            Assert.Equal("youtube.png", IconOf(Row(0)));

            PullToRefresh();

            Assert.Equal(new[] { "youtube.png", "twitch.png" }, new[] { IconOf(Row(0)), IconOf(Row(1)) });
        }

        [Fact]
        public async Task AfterARefreshTheCarouselShowsTheChannelAtItsPosition()
        {
            var home = StartWithTwoChannels();
            Current.Layout(new Rectangle(0, 0, 400, 800));
            Current.Layout(new Rectangle(0, 0, 800, 400));
            var carousel = Find<CarouselViewControl>(Current);
            // Position 1 is set before refreshing, and the label must then name the channel at the
            // carousel's current position.
            carousel.Position = 1;

            await home.Refresh();

            Assert.Equal(home.Subscriptions[carousel.Position].Item.Name, Find<Label>(carousel).Text);
        }

        [Fact]
        public void ARowDrawnWhileTheDigitImagesAreBeingStoredTakesThemFromTheDownloadAddress()
        {
            StartApp();
            // With normal0 present the digit images count as being stored, and all eight digits of
            // a new row use download addresses.
            Application.Current.Properties["normal0"] = "";

            Assert.Equal(8, DigitsOf(Row(0), i => i.Source is UriImageSource ? "u" : "").Length);
        }

        [Fact]
        public void LandscapeShowsTheCarouselWithTheChannelNameAndHidesTheStatusBar()
        {
            StartApp();
            // Laying out in portrait first makes the following landscape layout an orientation
            // change; portrait keeps the status bar.
            Current.Layout(new Rectangle(0, 0, 400, 800));
            Assert.True(Phone.StatusBarVisible);

            Current.Layout(new Rectangle(0, 0, 800, 400));

            var carousel = Find<CarouselViewControl>(Current);
            // In landscape the carousel label shows the first channel's name, and both the status
            // bar and the navigation bar are hidden.
            Assert.Equal("Google", Find<Label>(carousel).Text);
            Assert.False(Phone.StatusBarVisible);
            Assert.False(NavigationPage.GetHasNavigationBar(Current));

            // Returning to portrait brings back the status bar and the list.
            Current.Layout(new Rectangle(0, 0, 400, 800));

            Assert.True(Phone.StatusBarVisible);
            Assert.NotNull(Find<ListView>(Current));
        }
    }
}
