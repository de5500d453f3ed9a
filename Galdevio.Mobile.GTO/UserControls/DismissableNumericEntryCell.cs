/*
 * Places a caller-supplied numeric entry in a horizontal row after a text label, forming one
 * labelled form line.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    public class DismissableNumericEntryCell: StackLayout
    {
        public DismissableNumericEntryCell(string Label, DismissableNumericEntry entry)
        {           
            // The outer layout holds this single horizontal row, so the label and entry always
            // share one line.
            this.Children.Add(new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Xamarin.Forms.Label() {
                        VerticalOptions = LayoutOptions.Center,
                        Text = Label
                    },
                    entry
                }
            });
        }      
    }
}
