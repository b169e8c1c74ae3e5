/*
 * Checks what the home page shows right after start: the default channel, saved links filtered and
 * ordered, and channels that fail or whose link format is retired. Most tests start once so
 * properties exist, write links with SaveLinks and Link, then start again so the home page loads
 * them. The view model returned by StartApp gives the subscriptions and the error line.
 */
using System.Collections.Generic;
using System.Linq;
using FollowerMonitor.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace FollowerMonitor.Tests
{
    /// <summary>J1: start and home screen.</summary>
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstStartShowsTheDefaultYouTubeChannel()
        {
            // Without saved links, home shows one default channel with the fake count 11300000.
            var home = StartApp();

            Assert.Equal("Home", Current.Title);
            var google = Assert.Single(home.Subscriptions);
            Assert.Equal(("UCK8sQmJBp8GCxrOtXWBpyEA", "Google", 11300000), (google.Item.Id, google.Item.Name, google.Subscriptions));
            // The update label is found by its text prefix.
            Assert.StartsWith("Last Update: ", Find<Label>(Current, l => l.Text?.StartsWith("Last") == true).Text);
            Assert.Equal("", home.ErrorMessage);
        }

        [Fact]
        public void SavedLinksShowInPositionOrderAndDisabledOnesAreLeftOut()
        {
            StartApp();
            // Positions are given out of order as 2, 0, 3 and 1, and Twitter at 3 is disabled.
            SaveLinks(Link("twitch.png", "12826", "Twitch", 2), Link("tiktok.png", "tiktok", "TikTok", 0),
                Link("twitter.png", "783214", "Twitter", 3, false), Link("dailymotion.png", "x1audmk", "Dailymotion", 1));

            var home = StartApp();

            // Home lists the enabled links by position 0, 1, 2 with their fake counts, leaving out
            // disabled Twitter.
            Assert.Equal(new[] { ("TikTok", 54000000), ("Dailymotion", 52000), ("Twitch", 1800000) },
                home.Subscriptions.Select(s => (s.Item.Name, s.Subscriptions)));
        }

        [Fact]
        public void AFailingChannelSetsTheErrorLineAndIsReported()
        {
            StartApp();
            SaveLinks(Link("youtube.png", "UCK8sQmJBp8GCxrOtXWBpyEA", "Google", 0), Link("youtube.png", "UCnobody", "Nobody", 1));

            var home = StartApp();

            // The failing channel is left out of the list, and the error line names its network in
            // angle brackets and then the channel name.
            Assert.Equal("Google", Assert.Single(home.Subscriptions).Item.Name);
            Assert.Equal("Error: Fail to load <youtube> Nobody", home.ErrorMessage);
            lock (Web.ErrorReports)
                Assert.Contains(Web.ErrorReports, r => (string)r["SocialMediaId"] == "UCnobody" && (string)r["AppName"] == "FollowerCounter");
        }

        [Fact]
        public void AFailedChannelShowsItsStoredCount()
        {
            StartApp();
            SaveLinks(Link("youtube.png", "UCK8sQmJBp8GCxrOtXWBpyEA", "Google", 0), Link("twitch.png", "404404", "Gone", 1));
            // Unlike UCnobody above, this id has a count stored under it before the restart.
            Application.Current.Properties["404404"] = 321;
            SaveProperties();

            var home = StartApp();

            Assert.False(home.IsRefreshing);
            // The failing channel is listed with its stored 321, and the error line still names
            // it.
            Assert.Equal(new[] { ("Google", 11300000), ("Gone", 321) }, home.Subscriptions.Select(s => (s.Item.Name, s.Subscriptions)));
            Assert.Equal("Error: Fail to load <twitch> Gone", home.ErrorMessage);
        }

        [Fact]
        public void AnOldInstagramLinkIsRemovedOnceWithItsNotice()
        {
            StartApp();
            SaveLinks(Link("instagram.png", "instagram", "instagram", 0), Link("youtube.png", "UCK8sQmJBp8GCxrOtXWBpyEA", "Google", 1));
            // RemovedInstagram is cleared, so this start treats the old Instagram link as not yet
            // removed.
            Application.Current.Properties.Remove("RemovedInstagram");
            SaveProperties();

            var home = StartApp();

            // The old link is dropped from the saved LinkSettings and a notice takes the error
            // line.
            Assert.Equal("Existing Instagram linkage is no longer available.\nPlease add this linkage again", home.ErrorMessage);
            var links = JsonConvert.DeserializeObject<List<LinkSetting>>((string)Application.Current.Properties["LinkSettings"]);
            Assert.Equal("Google", Assert.Single(links).Item.Name);

            // Once RemovedInstagram is true, the same link gives no notice.
            SaveLinks(Link("instagram.png", "instagram", "instagram", 0));
            home = StartApp();

            Assert.Equal("", home.ErrorMessage);
            Assert.True((bool)Application.Current.Properties["RemovedInstagram"]);
        }
    }
}
