/*
 * Pairs an integer Position with an InstagramUserDetail record for one account.
 */
namespace FollowerMonitor.Models
{
    public class InstagramUser
    {
        public int Position { get; set; }
        public InstagramUserDetail User { get; set; }
    }
}
