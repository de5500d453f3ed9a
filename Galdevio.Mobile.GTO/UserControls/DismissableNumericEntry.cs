/*
 * Gives an Entry a numeric keyboard and the same centred, horizontally stretched layout that
 * DismissableEntry sets.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Galdevio.Mobile.GTO.UserControls
{
    public class DismissableNumericEntry : Entry
    {       
        
        public DismissableNumericEntry() : base()
        {
            this.Keyboard = Keyboard.Numeric;
            this.VerticalOptions = LayoutOptions.CenterAndExpand;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }      
    }
}
