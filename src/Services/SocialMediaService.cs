/*
 * Fetches follower, subscriber and like counts for YouTube, Instagram, Twitter, Twitch,
 * Dailymotion, Facebook, Yandex Zen and TikTok, and looks up accounts on them, using JSON APIs for
 * some services and scraped HTML pages for others. A count method that succeeds stores its result
 * in Application.Current.Properties under the raw account id, persists it with SavePropertiesAsync
 * and returns it. Count methods return -1 on failure rather than throwing. Search methods map each
 * service's reply to SearchItem objects and, on failure, rethrow a new exception that carries only
 * the message. Most failures that reach an outer catch go through SendError to the injected
 * Firebase service before the method returns or rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FollowerMonitor.Models;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xamarin.Forms;

namespace FollowerMonitor.Services
{
    /// <summary>
    /// Each method builds its own RestClient and RestRequest, so the only state kept between calls
    /// is the injected error sink and the application-wide Properties cache, which every service
    /// writes to, keyed by id alone.
    /// </summary>
    public class SocialMediaService : ISocialMediaService
    {
        /// <summary>
        /// The only injected collaborator, used only by SendError; it is not null-checked here, so
        /// a null dependency fails only when the first error is reported.
        /// </summary>
        private readonly IFirebaseService firebaseService;

        public SocialMediaService(IFirebaseService firebaseService)
        {
            this.firebaseService = firebaseService;
        }

        /// <summary>
        /// Builds an error record from the exception and, when a response exists, from that
        /// response's error message, body and status code. The response is null when the failure
        /// happened before ExecuteAsync returned. The Firebase call is awaited, so the caller's
        /// return or rethrow waits until the report finishes, and an exception thrown by the report
        /// itself escapes from the caller's catch block.
        /// </summary>
        private async Task SendError(Exception ex, string media, string id, IRestResponse response)
        {
            SendError sendError = new SendError()
            {
                ErrorMsg = ex.Message,
                SocialMediaName = media,
                SocialMediaId = id
            };

            if (response != null)
            {
                sendError.ResponseErrorMsg = response.ErrorMessage;
                sendError.ResponseContent = response.Content;
                // StatusCode is an HttpStatusCode enum, so ToString records the name of a defined
                // status, such as "NotFound", rather than the number 404.
                sendError.ResponseStatusCode = response.StatusCode.ToString();
            }
            await firebaseService.SendError(sendError);
        }

        #region YouTube

        /// <summary>
        /// Queries the YouTube Data API channels endpoint for the statistics part of one channel id
        /// and returns its subscriber count, or -1 after reporting the failure.
        /// </summary>
        public async Task<int> GetYouTubeSubscriptions(string id)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://www.googleapis.com/youtube/v3/channels");
                var request = new RestRequest(Method.GET);
                request.AddParameter("part", "statistics");
                request.AddParameter("id", id);
                request.AddParameter("key", Constants.YouTube.ApiKey);
                response = await client.ExecuteAsync(request);
                // Unlike the Twitter, Twitch and Dailymotion counters, this counter turns an
                // unsuccessful status into an exception, so the failure is reported through
                // SendError before -1 is returned.
                if (response.IsSuccessful)
                {
                    var data = JsonConvert.DeserializeObject<YouTubeResponseModel>(response.Content);
                    // The model holds the count as a string, so it is parsed here; if no channel
                    // matches and Items has no first element, indexing fails and the catch reports
                    // it and returns -1.
                    var result = int.Parse(data.Items[0].Statistics.SubscriberCount);
                    // Caches the latest count under the channel id in the app-wide Properties
                    // dictionary; SavePropertiesAsync writes the dictionary to storage so the
                    // value outlives the process.
                    Application.Current.Properties[id] = result;
                    await Application.Current.SavePropertiesAsync();
                    return result;
                }
                else
                {
                    throw new Exception("Request Unsuccessful");
                }
            }
            catch (Exception ex)
            {
                await SendError(ex, "YouTube", id, response);
                // -1 is the failure sentinel for every count method in this class, so callers must
                // treat a negative value as no data rather than as a count.
                return -1;
            }
        }

        /// <summary>
        /// Searches YouTube for channels that match free text; fields=items/snippet trims the reply
        /// to the snippet objects, which hold every value read below.
        /// </summary>
        public async Task<List<SearchItem>> SearchYouTubeChannels(string searchKey)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://www.googleapis.com/youtube/v3/search");
                var request = new RestRequest(Method.GET);
                request.AddParameter("part", "snippet");
                request.AddParameter("type", "channel");
                request.AddParameter("fields", "items/snippet");
                request.AddParameter("q", searchKey);
                request.AddParameter("key", Constants.YouTube.ApiKey);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var models = new List<SearchItem>();
                    var array = (JArray)JObject.Parse(response.Content)["items"];
                    foreach (var item in array)
                    {
                        // Each snippet supplies the channel id, title, description and default
                        // thumbnail URL; a missing key makes the indexer yield null and ToObject
                        // throw, which fails the whole search.
                        models.Add(new SearchItem()
                        {
                            SocialMediaIcon = "youtube.png",
                            Id = item["snippet"]["channelId"].ToObject<string>(),
                            Name = item["snippet"]["channelTitle"].ToObject<string>(),
                            Description = item["snippet"]["description"].ToObject<string>(),
                            PictureUrl = item["snippet"]["thumbnails"]["default"]["url"].ToObject<string>()
                        });
                    }
                    return models;
                }
                // A failed status becomes an exception with RestSharp's ErrorMessage, and the
                // catch reports it together with the full response, so the body and status code
                // are kept.
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                await SendError(ex, "YouTube", searchKey, response);
                // Callers get a plain Exception that carries only the original message, without
                // the original type or stack trace, so they can tell failures apart only by that
                // text.
                throw new Exception(ex.Message);
            }
        }

        #endregion YouTube

        #region Instagram

        /// <summary>
        /// Tries three sources in turn for an Instagram follower count: a third-party profile page
        /// scraped by username, then Instagram's GraphQL query endpoint by id, then the profile
        /// page with __a=1 by username. The id keys the cache and the GraphQL query, while username
        /// builds the two page URLs, so both must refer to the same account.
        /// </summary>
        public async Task<int> GetInstagramSubscriptions(string id, string username)
        {
            IRestResponse response = null;
            try
            {
                // Starts at -1, so the value stays the sentinel until a source yields a count.
                int followers = -1;
                var isSuccessful = true;
                var client = new RestClient($"http://smihub.com/v/{username}");
                var request = new RestRequest(Method.GET);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    try
                    {
                        var doc = new HtmlDocument();
                        doc.LoadHtml(response.Content);
                        // Takes the first li whose text contains "Followers"; if there is none,
                        // FirstOrDefault gives null and reading InnerText throws, which the inner
                        // catch turns into a move to the fallbacks.
                        var inputFollowers = doc.DocumentNode.Descendants("li").FirstOrDefault(c => c.InnerText.Contains("Followers")).InnerText;
                        // Strips every non-digit before parsing, e.g. "1,234 Followers" becomes
                        // "1234" and then 1234; text with no digits leaves an empty string, and
                        // int.Parse throws into the same inner catch.
                        followers = int.Parse(System.Text.RegularExpressions.Regex.Replace(inputFollowers, "[^0-9]", ""));
                        Application.Current.Properties[id] = followers;
                        await Application.Current.SavePropertiesAsync();
                        return followers;
                    }
                    catch(Exception)
                    {
                        isSuccessful = false;
                    }
                }
                else
                {
                    isSuccessful = false;
                }

                // Reached only when the first scrape returned a failure status or its parse threw.
                // A successful parse returns early, so the later fallbacks are skipped on that path.
                if (!isSuccessful)
                {
                    // This second source replaces both client and response, so any later report
                    // describes the newest attempt rather than the scrape.
                    client = new RestClient("https://www.instagram.com/graphql/query");
                    request = new RestRequest(Method.GET);
                    request.AddParameter("query_hash", "c76146de99bb02f6415203be841dd25a");
                    // The variables JSON is built by concatenation, so for id 123 it reads
                    // {"id":"123","include_reel":true,"fetch_mutual":true,"first":"1"}.
                    request.AddParameter("variables", @"{""id"":""" + id + @""",""include_reel"":true,""fetch_mutual"":true,""first"":""1""}");
                    response = await client.ExecuteAsync(request);
                    // An HTML reply counts as a failure even with a success status, because it is
                    // a page rather than the JSON the model expects; in either case the __a=1
                    // profile request is tried next.
                    if (!response.IsSuccessful || response.ContentType.StartsWith("text/html"))
                    {
                        client = new RestClient($"https://www.instagram.com/{username}");
                        request = new RestRequest(Method.GET);
                        request.AddParameter("__a", 1);
                        response = await client.ExecuteAsync(request);
                        // When the last source also fails, throwing here routes the failure to the
                        // outer catch, which reports it and returns -1.
                        if (!response.IsSuccessful || response.ContentType.StartsWith("text/html"))
                        {
                            throw new Exception("Instagram Unsuccessful");
                        }
                        var data = JsonConvert.DeserializeObject<InstagramResponseModel>(response.Content);
                        // The profile reply is read through InstagramResponseModel's Graphql.User
                        // path, whereas the query reply below uses InstagramQueryResponseModel's
                        // Data.User path; both end in Edge_followed_by.Count.
                        followers = data.Graphql.User.Edge_followed_by.Count;
                        Application.Current.Properties[id] = followers;
                        await Application.Current.SavePropertiesAsync();
                        return followers;
                    }
                    var dataQuery = JsonConvert.DeserializeObject<InstagramQueryResponseModel>(response.Content);
                    followers = dataQuery.Data.User.Edge_followed_by.Count;
                    Application.Current.Properties[id] = followers;
                    await Application.Current.SavePropertiesAsync();
                    return followers;
                }
                return followers;
            }
            catch (Exception ex)
            {
                // The response reported here is whichever request ran last, so a failure after
                // both fallbacks describes the final profile request.
                await SendError(ex, "Instagram", id, response);
                return -1;
            }
        }

        /// <summary>
        /// Uses Instagram's web topsearch endpoint; each entry of its "users" array wraps the
        /// account in a "user" object, whose pk is stored as Id and username as Name, the two
        /// values GetInstagramSubscriptions takes.
        /// </summary>
        public async Task<List<SearchItem>> SearchInstagramUsers(string searchKey)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://www.instagram.com/web/search/topsearch");
                var request = new RestRequest(Method.GET);
                request.AddParameter("query", searchKey);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var models = new List<SearchItem>();
                    var array = (JArray)JObject.Parse(response.Content)["users"];
                    foreach (var item in array)
                    {
                        models.Add(new SearchItem()
                        {
                            SocialMediaIcon = "instagram.png",
                            Id = item["user"]["pk"].ToObject<string>(),
                            Name = item["user"]["username"].ToObject<string>(),
                            Description = item["user"]["full_name"].ToObject<string>(),
                            PictureUrl = item["user"]["profile_pic_url"].ToObject<string>()
                        });
                    }
                    return models;
                }
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                await SendError(ex, "Instagram", searchKey, response);
                throw new Exception(ex.Message);
            }
        }

        #endregion Instagram

        #region Twitter

        /// <summary>
        /// Looks up Twitter accounts through the follow-button info endpoint by screen name rather
        /// than by free-text search; the reply is a bare JSON array, so it is parsed with
        /// JArray.Parse instead of being read from a property.
        /// </summary>
        public async Task<List<SearchItem>> SearchTwitterUsers(string searchKey)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://cdn.syndication.twimg.com/widgets/followbutton/info.json");
                var request = new RestRequest(Method.GET);
                request.AddParameter("screen_names", searchKey);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var models = new List<SearchItem>();
                    var array = JArray.Parse(response.Content);
                    foreach (var item in array)
                    {
                        models.Add(new SearchItem()
                        {
                            SocialMediaIcon = "twitter.png",
                            Id = item["id"].ToObject<string>(),
                            Name = item["name"].ToObject<string>(),
                            Description = "@" + item["screen_name"].ToObject<string>(),
                            PictureUrl = "",
                        });
                    }
                    return models;
                }
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                await SendError(ex, "Twitter", searchKey, response);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Calls the same endpoint by user id instead of screen name and returns the first entry's
        /// followers count.
        /// </summary>
        public async Task<int> GetTwitterSubscriptions(string id)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://cdn.syndication.twimg.com/widgets/followbutton/info.json");
                var request = new RestRequest(Method.GET);
                request.AddParameter("user_ids", id);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var data = JsonConvert.DeserializeObject<List<TwitterUser>>(response.Content);
                    // An empty array means no account matched; -1 is returned before anything is
                    // cached and without a SendError report.
                    if (data.Count == 0) return -1;
                    var result = data.FirstOrDefault().Followers_count;
                    // The count is stored and returned, zero included.
                    Application.Current.Properties[id] = result;
                    await Application.Current.SavePropertiesAsync();
                    // A negative count is still cached above but is returned to the caller as -1.
                    if (result >= 0) return result;
                    return -1;
                }
                // An unsuccessful status returns -1 without calling SendError; only exceptions,
                // such as a body that does not deserialize, reach the report.
                return -1;
            }
            catch (Exception ex)
            {
                await SendError(ex, "Twitter", id, response);
                return -1;
            }
        }

        #endregion Twitter

        #region Twitch

        /// <summary>
        /// Reads a Twitch channel's follower total from the v5 API's follows endpoint; the Accept
        /// header selects API version 5, Client-ID identifies the app, and id goes into the URL
        /// path.
        /// </summary>
        public async Task<int> GetTwitchSubscriptions(string id)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient($"https://api.twitch.tv/kraken/channels/{id}/follows");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Accept", "application/vnd.twitchtv.v5+json");
                request.AddHeader("Client-ID", Constants.Twitch.ClientId);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var jObject = JObject.Parse(response.Content);
                    // Only _total is read, and the follow entries in the same reply are not used;
                    // a missing _total throws, and the catch reports it.
                    var followers = jObject["_total"].ToObject<int>();
                    Application.Current.Properties[id] = followers;
                    await Application.Current.SavePropertiesAsync();
                    return followers;
                }
                // A failed status returns -1 without a report, unlike the YouTube counter.
                return -1;
            }
            catch (Exception ex)
            {
                await SendError(ex, "Twitch", id, response);
                return -1;
            }
        }

        /// <summary>
        /// Looks up Twitch users by exact login name through the v5 users endpoint and maps each
        /// entry of the "users" array.
        /// </summary>
        public async Task<List<SearchItem>> SearchTwitchChannels(string searchKey)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://api.twitch.tv/kraken/users");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Accept", "application/vnd.twitchtv.v5+json");
                request.AddHeader("Client-ID", Constants.Twitch.ClientId);
                request.AddParameter("login", searchKey);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var models = new List<SearchItem>();
                    var array = (JArray)JObject.Parse(response.Content)["users"];
                    foreach (var item in array)
                    {
                        models.Add(new SearchItem()
                        {
                            SocialMediaIcon = "twitch.png",
                            Id = item["_id"].ToObject<string>(),
                            Name = item["display_name"].ToObject<string>(),
                            Description = item["bio"].ToObject<string>(),
                            PictureUrl = item["logo"].ToObject<string>()
                        });
                    }
                    return models;
                }
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                await SendError(ex, "Twitch", searchKey, response);
                throw new Exception(ex.Message);
            }
        }

        #endregion Twitch

        #region Dailymotion

        /// <summary>
        /// Resolves Dailymotion users by username; the fields parameter limits each entry of the
        /// "list" array to the values mapped below plus followers_total.
        /// </summary>
        public async Task<List<SearchItem>> SearchDailymotionUsers(string searchKey)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://api.dailymotion.com/users");
                var request = new RestRequest(Method.GET);
                request.AddParameter("fields", "avatar_120_url,description,id,screenname,followers_total");
                request.AddParameter("usernames", searchKey);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var models = new List<SearchItem>();
                    var array = (JArray)JObject.Parse(response.Content)["list"];
                    foreach (var item in array)
                    {
                        models.Add(new SearchItem()
                        {
                            SocialMediaIcon = "dailymotion.png",
                            Id = item["id"].ToObject<string>(),
                            Name = item["screenname"].ToObject<string>(),
                            Description = item["description"].ToObject<string>(),
                            PictureUrl = item["avatar_120_url"].ToObject<string>()
                        });
                    }
                    return models;
                }
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                await SendError(ex, "Dailymotion", searchKey, response);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads one Dailymotion user by id with the same field list and returns followers_total
        /// through the DailymotionUser model; a failed status returns -1 without a report.
        /// </summary>
        public async Task<int> GetDailymotionSubscriptions(string id)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient($"https://api.dailymotion.com/user/{id}");
                var request = new RestRequest(Method.GET);
                request.AddParameter("fields", "avatar_120_url,description,id,screenname,followers_total");
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var data = JsonConvert.DeserializeObject<DailymotionUser>(response.Content);
                    var followers = data.Followers_total;
                    Application.Current.Properties[id] = followers;
                    await Application.Current.SavePropertiesAsync();
                    return followers;
                }
                return -1;
            }
            catch (Exception ex)
            {
                await SendError(ex, "Dailymotion", id, response);
                return -1;
            }
        }

        #endregion Dailymotion

        #region Facebook

        /// <summary>
        /// There is no search call for Facebook here: the page plugin is loaded for the given id
        /// and the page name and picture are scraped from it, so the result is a single item, keyed
        /// and described by the id itself, or an exception.
        /// </summary>
        public async Task<List<SearchItem>> SearchFacebookPages(string searchKey)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://www.facebook.com/plugins/fan.php");
                var request = new RestRequest(Method.GET);
                request.AddParameter("connections", 100);
                request.AddParameter("id", searchKey);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var doc = new HtmlDocument();
                    doc.LoadHtml(response.Content);
                    try
                    {
                        // Takes the src of the first img that has an attribute whose value is
                        // exactly "_1drn _-s img"; the value must match in full, so any other
                        // class string leaves the lookup empty and the catch reports an invalid
                        // id.
                        var picUrl = doc.DocumentNode.Descendants("img").Select(o => o.Attributes).FirstOrDefault(o => o.FirstOrDefault(b => b.Value == "_1drn _-s img") != null).FirstOrDefault(c => c.Name == "src").Value;
                        var name = doc.DocumentNode.Descendants("a").FirstOrDefault(o => o.Attributes.Any(b => b.Value == "_1drp _5lv6")).InnerText;
                        // The src is read as HTML-encoded text, so &amp; is turned back into &,
                        // e.g. "a.jpg?x=1&amp;y=2" becomes "a.jpg?x=1&y=2".
                        picUrl = picUrl.Replace("&amp;", "&");
                        var model = new SearchItem()
                        {
                            SocialMediaIcon = "facebook.png",
                            Id = searchKey,
                            Name = name,
                            Description = searchKey,
                            PictureUrl = picUrl
                        };
                        return new List<SearchItem>() { model };
                    }
                    catch (Exception)
                    {
                        // Every scraping failure is replaced by this message, which the outer
                        // catch reports and rethrows.
                        throw new Exception("Invalid Facebook Id");
                    }
                }
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                await SendError(ex, "Facebook", searchKey, response);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Loads the same page plugin as the search and reads the like count from the first div
        /// that has an attribute whose value is exactly "_1drq".
        /// </summary>
        public async Task<int> GetFacebookLike(string id)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://www.facebook.com/plugins/fan.php");
                var request = new RestRequest(Method.GET);
                request.AddParameter("connections", 100);
                request.AddParameter("id", id);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var doc = new HtmlDocument();
                    doc.LoadHtml(response.Content);
                    try
                    {
                        // Keeping only digits turns text such as "12,345 likes" into "12345",
                        // which the next line parses as 12345.
                        var likeRegex = System.Text.RegularExpressions.Regex.Replace(doc.DocumentNode.Descendants("div").FirstOrDefault(o => o.Attributes.Any(b => b.Value == "_1drq")).InnerText, "[^0-9]", "");

                        var likes = int.Parse(likeRegex);
                        Application.Current.Properties[id] = likes;
                        await Application.Current.SavePropertiesAsync();
                        return likes;
                    }
                    catch (Exception)
                    {
                        // Scraping failures return -1 here without a report, because this inner
                        // catch handles them before the outer one can.
                        return -1;
                    }

                }
                return -1;
            }
            catch (Exception ex)
            {
                await SendError(ex, "Facebook", id, response);
                return -1;
            }
        }

        #endregion Facebook

        #region YandexZen

        /// <summary>
        /// Looks up a Yandex Zen channel by the path after the domain, scraping the page's image
        /// and description meta tags and its title; the result is one item or an exception.
        /// </summary>
        public async Task<List<SearchItem>> SearchYandexZenAuthor(string searchKey)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://zen.yandex.ru/" + searchKey);
                var request = new RestRequest(Method.GET);
                var result = new List<SearchItem>();
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var doc = new HtmlDocument();
                    doc.LoadHtml(response.Content);
                    try
                    {
                        var imageSrc = doc.DocumentNode.Descendants("meta").Select(o => o.Attributes).FirstOrDefault(o => o.FirstOrDefault(b => b.Name == "itemprop" && b.Value == "image") != null).FirstOrDefault(c => c.Name == "content").Value;
                        var name = doc.DocumentNode.Descendants("title").FirstOrDefault().InnerText;
                        // Keeps the title text before the first "|", e.g. "Channel | Zen" gives
                        // "Channel " with its trailing space; a title without "|" makes IndexOf
                        // return -1, and Substring throws.
                        name = name.Substring(0, name.IndexOf("|"));

                        var desc = doc.DocumentNode.Descendants("meta").Select(o => o.Attributes).FirstOrDefault(o => o.FirstOrDefault(b => b.Name == "name" && b.Value == "description") != null).FirstOrDefault(c => c.Name == "content").Value;
                        result.Add(new SearchItem()
                        {
                            SocialMediaIcon = "yandexzen.png",
                            Id = searchKey,
                            Name = name,
                            Description = desc,
                            PictureUrl = imageSrc
                        });
                        return result;
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                }
                // A 404 means there is no channel at that path, so it gets its own message.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new Exception("Invalid Channel Id");
                }
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                // Not-found lookups are rethrown without a Firebase report, so a nonexistent
                // channel reaches the caller only as the message; every other failure is reported.
                if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    await SendError(ex, "YandexZen", searchKey, response);
                }
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Scrapes a Yandex Zen channel page for its subscriber count and tries two page layouts in
        /// turn.
        /// </summary>
        public async Task<int> GetYandexZenSubscribers(string id)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient("https://zen.yandex.ru/" + id);
                var request = new RestRequest(Method.GET);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    try
                    {
                        var doc = new HtmlDocument();
                        doc.LoadHtml(response.Content);
                        // First looks for a div whose class attribute is exactly
                        // desktop-channel-2-counter__value.
                        var followersDiv = doc.DocumentNode.Descendants("div").FirstOrDefault(o => o.Attributes.FirstOrDefault(b => b.Name == "class" && b.Value == "desktop-channel-2-counter__value") != null);
                        if(followersDiv == null)
                        {
                            // If that is absent, takes the last div whose class is exactly
                            // channel-info-view__value and uses its text as the count.
                            followersDiv = doc.DocumentNode.Descendants("div").LastOrDefault(o => o.Attributes.FirstOrDefault(b => b.Name == "class" && b.Value == "channel-info-view__value") != null);
                        }

                        // Removes spaces used as thousands separators before parsing, e.g. "12
                        // 345" gives 12345; if neither div was found, followersDiv is null and the
                        // resulting exception is reported and turned into -1.
                        var followers = int.Parse(followersDiv.InnerText.Replace(" ", string.Empty));
                        Application.Current.Properties[id] = followers;
                        await Application.Current.SavePropertiesAsync();
                        return followers;
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                }
                // Unlike the search method, this method also reports a 404.
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                await SendError(ex, "YandexZen", id, response);
                return -1;
            }
        }

        #endregion YandexZen

        #region TikTok

        /// <summary>
        /// Loads the TikTok profile page for the handle, which the URL prefixes with "@", and reads
        /// the JSON embedded in the script tag with id __NEXT_DATA__; the handle itself becomes the
        /// item's Id.
        /// </summary>
        public async Task<List<SearchItem>> SearchTikTokUsers(string searchKey)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient($"https://www.tiktok.com/@{searchKey}");
                var request = new RestRequest(Method.GET);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    var doc = new HtmlDocument();
                    doc.LoadHtml(response.Content);
                    try
                    {
                        var key = "__NEXT_DATA__";
                        var data = doc.DocumentNode.Descendants("script").FirstOrDefault(o => o.Id == key).InnerText;
                        // User fields come from props.pageProps.userInfo.user, and the JSON text
                        // is parsed again for each field, so one lookup parses it three times.
                        var picUrl = JObject.Parse(data)["props"]["pageProps"]["userInfo"]["user"]["avatarThumb"].ToString();
                        var name = JObject.Parse(data)["props"]["pageProps"]["userInfo"]["user"]["nickname"].ToString();
                        var desc = JObject.Parse(data)["props"]["pageProps"]["userInfo"]["user"]["signature"].ToString();
                        var model = new SearchItem()
                        {
                            SocialMediaIcon = "tiktok.png",
                            Id = searchKey,
                            Name = name,
                            Description = desc,
                            PictureUrl = picUrl
                        };
                        return new List<SearchItem>() { model };
                    }
                    catch (Exception)
                    {
                        // A missing script tag, a missing key or malformed JSON all end up as this
                        // one invalid-id message.
                        throw new Exception("Invalid TikTok Id");
                    }
                }
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new Exception("Invalid TikTok Id");
                }
                throw new Exception(response.ErrorMessage);

            }
            catch (Exception ex)
            {
                // As in the Yandex Zen search, a 404 is rethrown without a Firebase report.
                if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    await SendError(ex, "TikTok", searchKey, response);
                }
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads the follower count from the same embedded JSON at
        /// props.pageProps.userInfo.stats.followerCount, which sits beside user rather than inside
        /// it.
        /// </summary>
        public async Task<int> GetTikTokFollowers(string id)
        {
            IRestResponse response = null;
            try
            {
                var client = new RestClient($"https://www.tiktok.com/@{id}");
                var request = new RestRequest(Method.GET);
                response = await client.ExecuteAsync(request);
                if (response.IsSuccessful)
                {
                    try
                    {
                        var doc = new HtmlDocument();
                        doc.LoadHtml(response.Content);
                        var key = "__NEXT_DATA__";
                        var data = doc.DocumentNode.Descendants("script").FirstOrDefault(o => o.Id == key).InnerText;
                        var result = JObject.Parse(data)["props"]["pageProps"]["userInfo"]["stats"]["followerCount"].ToString();
                        var followers = int.Parse(result);
                        Application.Current.Properties[id] = followers;
                        await Application.Current.SavePropertiesAsync();
                        return followers;
                    }
                    catch (Exception)
                    {
                        // Scraping and parsing failures return -1 here without a report, so only
                        // request-level exceptions reach SendError.
                        return -1;
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {
                await SendError(ex, "TikTok", id, response);
                return -1;
            }
        }

        #endregion TikTok
    }
}
