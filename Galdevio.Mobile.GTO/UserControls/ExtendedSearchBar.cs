/*
 * Extends the Xamarin.Forms SearchBar with a bindable Keyboard property that binds one-way and
 * defaults to Keyboard.Default; this class only stores the value.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    public class ExtendedSearchBar : SearchBar
    {
        public static readonly BindableProperty KeyboardProperty =
        BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(ExtendedSearchBar), Keyboard.Default, BindingMode.OneWay, null, null, null, null, null);
        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }
    }
}
