/*
 * Holds the total result count and how many results fit per page.
 */
namespace FollowerMonitor.Models
{
    public class PageInfo
    {
        public int TotalResults { get; set; }
        public int ResultsPerPage { get; set; }
    }
}
