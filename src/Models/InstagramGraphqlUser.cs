/*
 * Reaches a count through Edge_followed_by, an InstagramCount wrapper object.
 */
namespace FollowerMonitor.Models
{
    public class InstagramGraphqlUser
    {
        public InstagramCount Edge_followed_by { get; set; }
    }
}
