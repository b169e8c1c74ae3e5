/*
 * Top-level shape whose count sits at Data.User.Edge_followed_by.Count.
 */
namespace FollowerMonitor.Models
{
    public class InstagramQueryResponseModel
    {
        public InstagramGraphql Data { get; set; }
    }
}
