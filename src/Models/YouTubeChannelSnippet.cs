/*
 * Holds a YouTube channel snippet: publish time as DateTime, channel id, titles, description,
 * live-broadcast state and a thumbnail set in three sizes.
 */
using System;

namespace FollowerMonitor.Models
{
    public class YouTubeChannelSnippet
    {
        public DateTime PublishedAt { get; set; }
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ChannelTitle { get; set; }
        public string LiveBroadcastContent { get; set; }
        public YouTubeThumbnail Thumbnails { get; set; }
    }
}
