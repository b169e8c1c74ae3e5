/*
 * Keeps view, comment, subscriber and video counts as strings that need parsing;
 * HiddenSubscriberCount is a bool.
 */
namespace FollowerMonitor.Models
{
    public class YouTubeStatistics
    {
        public string ViewCount { get; set; }
        public string CommentCount { get; set; }
        public string SubscriberCount { get; set; }
        public bool HiddenSubscriberCount { get; set; }
        public string VideoCount { get; set; }
    }
}
