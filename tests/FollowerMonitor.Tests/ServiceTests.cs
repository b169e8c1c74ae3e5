/*
 * Calls SocialMediaService and FirebaseService directly against the fake web data, without going
 * through any page. The constructor builds the service around a FirebaseService and starts the
 * app, so Application.Current.Properties exists for the counts the service stores. Count maps a
 * network name to its getter; Instagram also needs the channel name, looked up in the fake data or
 * else taken as the id. ReportFor returns the last error report filed for an id, which shows
 * whether a failure was reported.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FollowerMonitor.Models;
using FollowerMonitor.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace FollowerMonitor.Tests
{
    /// <summary>J11: follower counts; J12: channel search; J13: error reports and feedback.</summary>
    public class ServiceTests : AppTest
    {
        /// <summary>
        /// The same instance serves the direct sends and the reports filed by the service.
        /// </summary>
        private readonly FirebaseService firebase = new FirebaseService();
        private readonly SocialMediaService service;

        public ServiceTests()
        {
            service = new SocialMediaService(firebase);
            // xUnit creates a new instance for each test, so every test starts with a freshly
            // started app.
            StartApp();
        }

        private static JObject ReportFor(string id)
        {
            // The read holds the lock on Web.ErrorReports, so it doesn't overlap other code
            // locking the same list.
            lock (Web.ErrorReports)
                return Web.ErrorReports.LastOrDefault(r => (string)r["SocialMediaId"] == id);
        }

        /// <summary>
        /// Any name not matched, "TikTok" included, falls to the last arm.
        /// </summary>
        private Task<int> Count(string network, string id) => network switch
        {
            "YouTube" => service.GetYouTubeSubscriptions(id),
            "Instagram" => service.GetInstagramSubscriptions(id, Web.Data.Instagram.FirstOrDefault(c => c.Id == id)?.Name ?? id),
            "Twitter" => service.GetTwitterSubscriptions(id),
            "Twitch" => service.GetTwitchSubscriptions(id),
            "Dailymotion" => service.GetDailymotionSubscriptions(id),
            "Facebook" => service.GetFacebookLike(id),
            "YandexZen" => service.GetYandexZenSubscribers(id),
            _ => service.GetTikTokFollowers(id),
        };

        [Theory]
        [InlineData("YouTube", "UCBR8-60-B28hp2BmDPdntcQ", 37200000)]
        [InlineData("Instagram", "25025320", 612000000)]
        [InlineData("Instagram", "18428658", 283000000)]
        [InlineData("Instagram", "1067259270", 96000000)]
        [InlineData("Twitter", "11348282", 84100000)]
        [InlineData("Twitch", "71092938", 11900000)]
        [InlineData("Dailymotion", "x23hb6p", 61000)]
        [InlineData("Facebook", "facebook", 188000000)]
        [InlineData("YandexZen", "media/zen", 1234567)]
        [InlineData("TikTok", "nasa", 8700000)]
        public async Task ACountIsReadAndStoredUnderTheChannelId(string network, string id, int followers)
        {
            // A count that is read is also stored under the channel id as an int, the stored count
            // that StartTests shows for a failing channel.
            Assert.Equal(followers, await Count(network, id));
            Assert.Equal(followers, (int)Application.Current.Properties[id]);
        }

        [Theory]
        [InlineData("YouTube", "UCnobody-count", true)]
        [InlineData("Instagram", "999-instagram", true)]
        [InlineData("Twitter", "999-twitter", false)]
        [InlineData("YandexZen", "nobody-zen", true)]
        [InlineData("TikTok", "nobody-tiktok", false)]
        public async Task AnUnknownChannelGivesMinusOne(string network, string id, bool reported)
        {
            // An unknown channel returns -1 and stores nothing; the Twitter and TikTok failures
            // file no report, the other three do.
            Assert.Equal(-1, await Count(network, id));
            Assert.False(Application.Current.Properties.ContainsKey(id));
            Assert.Equal(reported, ReportFor(id) != null);
        }

        [Fact]
        public async Task SearchesBuildResultsFromEachNetwork()
        {
            // Each query matches exactly one channel in the fake data; Single fails the test
            // otherwise.
            var results = new[]
            {
                (await service.SearchYouTubeChannels("you")).Single(),
                (await service.SearchInstagramUsers("geo")).Single(),
                (await service.SearchTwitterUsers("@nasa")).Single(),
                (await service.SearchTwitchChannels("xqc")).Single(),
                (await service.SearchDailymotionUsers("bloomberg")).Single(),
                (await service.SearchFacebookPages("facebook")).Single(),
                (await service.SearchYandexZenAuthor("id/5a5e3e1d")).Single(),
                (await service.SearchTikTokUsers("tiktok")).Single(),
            };

            // Fields are joined by pipes: the Twitter result has no picture address, the Yandex
            // Zen name keeps its trailing space and the Facebook picture keeps its query string.
            Assert.Equal(new[]
            {
                "youtube.png|UCBR8-60-B28hp2BmDPdntcQ|YouTube|YouTube's official channel.|https://yt3.ggpht.example/youtube.jpg",
                "instagram.png|18428658|natgeo|National Geographic|https://instagram.example/natgeo.jpg",
                "twitter.png|11348282|NASA|@NASA|",
                "twitch.png|71092938|xQc|Streamer.|https://twitch.example/xqc.png",
                "dailymotion.png|x23hb6p|Bloomberg|Business news.|https://dailymotion.example/bloomberg.jpg",
                "facebook.png|facebook|Facebook App|facebook|https://facebook.example/pic.jpg?a=1&b=2",
                "yandexzen.png|id/5a5e3e1d|Science |Science stories.|https://zen.example/science.jpg",
                "tiktok.png|tiktok|TikTok|Make Your Day|https://tiktok.example/tiktok.jpeg",
            }, results.Select(r => $"{r.SocialMediaIcon}|{r.Id}|{r.Name}|{r.Description}|{r.PictureUrl}"));
        }

        [Fact]
        public async Task AFailedSearchThrowsItsMessageAndReportsAllButA404()
        {
            // An unknown Twitch channel gives an empty list rather than an exception.
            Assert.Empty(await service.SearchTwitchChannels("nobody"));
            // The Facebook search throws with its message and files a report carrying the same
            // message.
            Assert.Equal("Invalid Facebook Id", (await Assert.ThrowsAsync<Exception>(() => service.SearchFacebookPages("nobody"))).Message);
            Assert.Equal("Invalid Facebook Id", (string)ReportFor("nobody")["ErrorMsg"]);

            Assert.Equal("Invalid Channel Id", (await Assert.ThrowsAsync<Exception>(() => service.SearchYandexZenAuthor("nobody2"))).Message);
            Assert.Equal("Invalid TikTok Id", (await Assert.ThrowsAsync<Exception>(() => service.SearchTikTokUsers("nobody2"))).Message);
            // Both searches throw with their messages, but no report is filed for either id.
            Assert.Null(ReportFor("nobody2"));
        }

        [Fact]
        public async Task FeedbackAndErrorReportsArriveWithTheirFields()
        {
            // An empty string means the send succeeded; the "&" in the comment arrives unchanged.
            Assert.Equal("", await firebase.SendFeedback("me@mail.example", "Hello & bye"));
            lock (Web.Feedback)
                Assert.Contains("FollowerCounter|me@mail.example|Hello & bye", Web.Feedback);

            // SendError adds AppName itself, as "FollowerCounter", to the report.
            Assert.Equal("", await firebase.SendError(new SendError { ErrorMsg = "Boom", SocialMediaName = "Test", SocialMediaId = "report-1", ResponseStatusCode = "NotFound" }));
            var report = ReportFor("report-1");
            Assert.Equal(("FollowerCounter", "Boom", "Test", "NotFound"), ((string)report["AppName"], (string)report["ErrorMsg"], (string)report["SocialMediaName"], (string)report["ResponseStatusCode"]));

            Web.Unreachable = true;
            try
            {
                // When the web is unreachable, SendFeedback returns a non-empty message instead of
                // throwing; finally restores the fake.
                Assert.NotEmpty(await firebase.SendFeedback("", "Hello"));
            }
            finally
            {
                Web.Unreachable = false;
            }
        }
    }
}
