/*
 * Wraps one channel's Snippet, the only data kept per item.
 */
namespace FollowerMonitor.Models
{
    public class YouTubeChannelItem
    {
        public YouTubeChannelSnippet Snippet { get; set; }
    }
}
