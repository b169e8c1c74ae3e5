/*
 * Wraps a lowercase list of DailymotionUser records; list stays null until assigned.
 */
using System.Collections.Generic;

namespace FollowerMonitor.Models
{
    public class DailymotionResponseModel
    {
        public List<DailymotionUser> list { get; set; }

        public DailymotionResponseModel()
        {
        }
    }
}
