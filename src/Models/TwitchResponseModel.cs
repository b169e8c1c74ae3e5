/*
 * Wraps a Channels list with an integer _total count beside it.
 */
using System.Collections.Generic;

namespace FollowerMonitor.Models
{
    public class TwitchResponseModel
    {
        public int _total { get; set; }
        public List<TwitchChannel> Channels { get; set; }
    }
}
