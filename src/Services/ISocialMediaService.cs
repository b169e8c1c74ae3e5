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
        Task<int> GetYouTubeSubscrptions(string id);
        Task<List<SearchItem>> SearchYouTubeChannels(string searchKey);
        Task<int> GetInstagramSubscrptions(string id, string username);
        Task<List<SearchItem>> SearchInstagramUsers(string searchKey);
        Task<int> GetTwitterSubscrptions(string id);
        Task<List<SearchItem>> SearchTwitterUsers(string searchKey);
        Task<int> GetTwitchSubscrptions(string id);
        Task<List<SearchItem>> SearchTwitchChannels(string searchKey);
        Task<int> GetDailymotionSubscrptions(string id);
        Task<List<SearchItem>> SearchDailymotionUsers(string searchKey);
        Task<int> GetFacebookLike(string id);
        Task<List<SearchItem>> SearchFacebookPages(string searchKey);
        Task<int> GetYandexZenSubscribers(string id);
        Task<List<SearchItem>> SearchYandexZenAuthor(string searchKey);
        Task<int> GetTikTokFollowers(string id);
        Task<List<SearchItem>> SearchTikTokUsers(string searchKey);
    }
}
