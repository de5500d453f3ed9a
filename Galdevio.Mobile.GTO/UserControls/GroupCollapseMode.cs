/*
 * List grouping mode; AllExpanded is 0, so it is the default.
 */
namespace Galdevio.Mobile.GTO.UserControls
{
    public enum GroupCollapseMode
    {
        AllExpanded,
        AllCollapsed,
        FirstExpanded
    }
}
