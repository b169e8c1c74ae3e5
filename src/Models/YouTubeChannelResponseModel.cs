/*
 * Wraps a list of YouTubeChannelItem entries, each with one snippet.
 */
using System.Collections.Generic;

namespace FollowerMonitor.Models
{
    public class YouTubeChannelResponseModel
    {
        public List<YouTubeChannelItem> Items { get; set; }
    }
}
