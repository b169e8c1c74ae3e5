/*
 * Couples a SearchItem with an enabled flag and a list position.
 */
namespace FollowerMonitor.Models
{
    public class LinkSetting
    {
        public SearchItem Item { get; set; }
        public bool Enabled { get; set; }
        public int Position { get; set; }
    }
}
