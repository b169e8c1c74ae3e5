/*
 * For each of eight networks, the contract pairs a count lookup by id, which returns an int, with
 * a free-text search that returns SearchItem results. App binds it to one shared
 * SocialMediaService.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FollowerMonitor.Models;

namespace FollowerMonitor.Services
{
    /// <summary>
    /// Follower counts and channel searches of each social network.
    /// </summary>
    public interface ISocialMediaService
    {
        Task<int> GetYouTubeSubscriptions(string id);
        Task<List<SearchItem>> SearchYouTubeChannels(string searchKey);
        /// <summary>
        /// The Instagram count is the only one that takes a username as well as the id.
        /// </summary>
        Task<int> GetInstagramSubscriptions(string id, string username);
        Task<List<SearchItem>> SearchInstagramUsers(string searchKey);
        Task<int> GetTwitterSubscriptions(string id);
        Task<List<SearchItem>> SearchTwitterUsers(string searchKey);
        Task<int> GetTwitchSubscriptions(string id);
        Task<List<SearchItem>> SearchTwitchChannels(string searchKey);
        Task<int> GetDailymotionSubscriptions(string id);
        Task<List<SearchItem>> SearchDailymotionUsers(string searchKey);
        Task<int> GetFacebookLike(string id);
        Task<List<SearchItem>> SearchFacebookPages(string searchKey);
        Task<int> GetYandexZenSubscribers(string id);
        Task<List<SearchItem>> SearchYandexZenAuthor(string searchKey);
        Task<int> GetTikTokFollowers(string id);
        Task<List<SearchItem>> SearchTikTokUsers(string searchKey);
    }
}
