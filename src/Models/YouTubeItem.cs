/*
 * Holds one item's kind, etag and id with its statistics attached.
 */
namespace FollowerMonitor.Models
{
    public class YouTubeItem
    {
        public string Kind { get; set; }
        public string Etag { get; set; }
        public string Id { get; set; }
        public YouTubeStatistics Statistics { get; set; }
    }
}
