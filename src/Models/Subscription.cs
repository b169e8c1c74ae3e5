/*
 * Couples a SearchItem with a list position and a subscription count.
 */
namespace FollowerMonitor.Models
{
    public class Subscription
    {
        public SearchItem Item { get; set; }
        public int Position { get; set; }
        public int Subscriptions { get; set; }
    }
}
