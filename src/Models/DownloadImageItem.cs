/*
 * Pairs an image URI string with an integer priority value.
 */
using System;

namespace FollowerMonitor.Models
{
    public class DownloadImageItem
    {
        public int Priority { get; set; }
        public string Uri { get; set; }
    }
}
