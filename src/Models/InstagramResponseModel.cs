/*
 * Alternative top level: the count sits at Graphql.User.Edge_followed_by.Count, beside a page id
 * and a flag.
 */
namespace FollowerMonitor.Models
{
    public class InstagramResponseModel
    {
        public string Logging_page_id { get; set; }
        public bool Show_suggested_profiles { get; set; }
        public InstagramGraphql Graphql { get; set; }
    }
}
