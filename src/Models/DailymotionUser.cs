/*
 * Holds one Dailymotion user's avatar URL, description, id, screen name and follower total; the
 * empty constructor leaves all of them at defaults.
 */
namespace FollowerMonitor.Models
{
    public class DailymotionUser
    {

        public string Avatar_120_url { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }
        public string Screenname { get; set; }
        public int Followers_total { get; set; }

        public DailymotionUser()
        {
        }
    }
}
