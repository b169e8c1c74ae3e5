/*
 * Event data holding a checked state for checkbox change handlers.
 */
using System;
namespace FollowerMonitor.Events
{
    public class CheckBoxEventArgs : EventArgs
    {
        public bool IsChecked { get; set; }
    }
}
