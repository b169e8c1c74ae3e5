/*
 * Holds one search result: social-media icon, id, name, description and picture URL, all as
 * strings.
 */
namespace FollowerMonitor.Models
{
    public class SearchItem
    {
        public string SocialMediaIcon { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PictureUrl { get; set; }
    }
}
