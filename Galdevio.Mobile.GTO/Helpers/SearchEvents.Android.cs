/*
 * Event data with one Show flag, set by the constructor and writable afterwards.
 */
using System;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class ToggleSearchBarEventArgs : EventArgs
    {
        public ToggleSearchBarEventArgs(bool show)
        {
            Show = show;
        }

        public bool Show { get; set; }
    }
}
