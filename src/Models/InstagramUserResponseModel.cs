/*
 * Wraps a list of InstagramUser entries, each carrying Position and detail.
 */
using System.Collections.Generic;

namespace FollowerMonitor.Models
{
    public class InstagramUserResponseModel
    {
        public List<InstagramUser> Users { get; set; }
    }
}
