/*
 * Holds a Facebook page's name and its profile image string.
 */
namespace FollowerMonitor.Models
{
    public class FacebookPage
    {
        public string Name { get; set; }
        public string ProfileImage { get; set; }
    }
}
