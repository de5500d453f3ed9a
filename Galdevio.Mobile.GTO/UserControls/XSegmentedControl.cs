/*
 * Subclasses the plugin's segmented control without adding any behaviour.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    public class XSegmentedControl : SegmentedControl.FormsPlugin.Abstractions.SegmentedControl
    {
        public XSegmentedControl()
        {
        }
    }
}
