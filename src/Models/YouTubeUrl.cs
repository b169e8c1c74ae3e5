/*
 * Wraps a single URL string for one thumbnail size.
 */
namespace FollowerMonitor.Models
{
    public class YouTubeUrl
    {
        public string Url { get; set; }
    }
}
