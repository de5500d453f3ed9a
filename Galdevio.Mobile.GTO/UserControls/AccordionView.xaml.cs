/*
 * A collapsible content view. mainView starts hidden, and the tap command shows or hides it from a
 * boolean parameter. It also turns the icon half a turn and pulses the icon frame's opacity, then
 * passes the same parameter to the bindable header-tap command. Bindable properties hold the icon
 * text, that outer command and two control templates.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccordionView : ContentView
    {
        public AccordionView()
        {
            InitializeComponent();
            // Sets the starting icon glyph, which a binding can later replace. mainView starts
            // collapsed.
            AccordionImage = "\uF078";
            mainView.IsVisible = false;
        }

        /// <summary>
        /// The getter builds a new Command on every read. The parameter must be a boxed bool: true
        /// hides mainView and false shows it. Null or any other type makes the cast throw. The
        /// rotation is relative, so each tap adds 180 degrees. The awaits run the rotation,
        /// fade-out and fade-in in turn before the bound command runs.
        /// </summary>
        public ICommand IconTapCommand => new Command(async (obj) =>
        {
            mainView.IsVisible = !(bool)obj;
            await icon.RelRotateTo(180);
            await iconFrm.FadeTo(0.1, 100);
            await iconFrm.FadeTo(1, 100);

            AccordionHeaderTapCommand?.Execute(obj);
        });

        public static readonly BindableProperty AccordionImageProperty =
        BindableProperty.Create("AccordionImage", typeof(string), typeof(AccordionView), null, BindingMode.TwoWay);


        public string AccordionImage
        {
            get { return (string)GetValue(AccordionImageProperty); }
            set { SetValue(AccordionImageProperty, value); }
        }
        public static readonly BindableProperty AccordionHeaderTapCommandProperty =
        BindableProperty.Create("AccordionHeaderTapCommand", typeof(ICommand), typeof(AccordionView), null, BindingMode.TwoWay);

        public ICommand AccordionHeaderTapCommand
        {
            get { return (ICommand)GetValue(AccordionHeaderTapCommandProperty); }
            set { SetValue(AccordionHeaderTapCommandProperty, value); }
        }

        public static readonly BindableProperty AccordionMainTemplateProperty =
        BindableProperty.Create("AccordionMainTemplate", typeof(ControlTemplate), typeof(AccordionView), null, BindingMode.TwoWay);

        public ControlTemplate AccordionMainTemplate
        {
            get { return (ControlTemplate)GetValue(AccordionMainTemplateProperty); }
            set { SetValue(AccordionMainTemplateProperty, value); }
        }

        public static readonly BindableProperty AccordionDetailTemplateProperty =
        BindableProperty.Create("AccordionDetailTemplate", typeof(ControlTemplate), typeof(AccordionView), null, BindingMode.TwoWay);

        public ControlTemplate AccordionDetailTemplate
        {
            get { return (ControlTemplate)GetValue(AccordionDetailTemplateProperty); }
            set { SetValue(AccordionDetailTemplateProperty, value); }
        }
    }
}
