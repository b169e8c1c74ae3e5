/*
 * Holds one Instagram account's identifiers, names, picture fields, verification and privacy
 * flags, and integer counters such as Follower_count.
 */
namespace FollowerMonitor.Models
{
    public class InstagramUserDetail
    {
        public string PK { get; set; }
        public string Username { get; set; }
        public string Full_name { get; set; }
        public bool Is_private { get; set; }
        public string Profile_pic_url { get; set; }
        public string Pprofile_pic_id { get; set; }
        public bool Is_verified { get; set; }
        public bool Has_anonymous_profile_picture { get; set; }
        /// <summary>
        /// Stored as int, so a count above int.MaxValue (2,147,483,647) cannot be held here.
        /// </summary>
        public int Follower_count { get; set; }
        public string Byline { get; set; }
        public int Mutual_followers_count { get; set; }
        public int Latest_reel_media { get; set; }
        public int Unseen_count { get; set; }
    }
}
