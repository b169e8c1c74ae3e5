/*
 * Holds one Twitch channel's numeric _id, display name, follower count, logo and description.
 */
namespace FollowerMonitor.Models
{
    public class TwitchChannel
    {
        public int _id { get; set; }
        public string Display_name { get; set; }
        public int Followers { get; set; }
        public string Logo { get; set; }
        public string Description { get; set; }
    }
}
