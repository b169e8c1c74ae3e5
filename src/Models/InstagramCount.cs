/*
 * Wraps a single integer count, used as the followed-by edge.
 */
namespace FollowerMonitor.Models
{
    public class InstagramCount
    {
        public int Count { get; set; }
    }
}
