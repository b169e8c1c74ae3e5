/*
 * Groups three thumbnail URLs in Default, Medium and High sizes.
 */
namespace FollowerMonitor.Models
{
    public class YouTubeThumbnail
    {
        public YouTubeUrl Default { get; set; }
        public YouTubeUrl Medium { get; set; }
        public YouTubeUrl High { get; set; }
    }
}
