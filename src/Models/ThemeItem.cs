/*
 * Holds only a theme's name; it carries no other state.
 */
namespace FollowerMonitor.Models
{
    public class ThemeItem
    {
        public string Name { get; set; }
    }
}
