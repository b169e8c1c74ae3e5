/*
 * Holds one Twitter user's string id, screen name, display name, follower count and profile image.
 */
namespace FollowerMonitor.Models
{
    public class TwitterUser
    {
        public string Id { get; set; }
        public string Screen_name { get; set; }
        public string Name { get; set; }
        public int Followers_count { get; set; }
        public string Profile_image { get; set; }
    }
}
