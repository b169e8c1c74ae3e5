/*
 * Top level: kind and etag, paging totals in PageInfo, and YouTubeItem entries carrying
 * statistics.
 */
using System.Collections.Generic;

namespace FollowerMonitor.Models
{
    public class YouTubeResponseModel
    {
        public string Kind { get; set; }
        public string Etag { get; set; }
        public PageInfo PageInfo { get; set; }
        public List<YouTubeItem> Items { get; set; }

    }
}
