/*
 * Nests an InstagramGraphqlUser under User; both Instagram response models hold it.
 */
namespace FollowerMonitor.Models
{
    public class InstagramGraphql
    {
        public InstagramGraphqlUser User { get; set; }
    }
}
