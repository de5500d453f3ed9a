/*
 * Adds bindable settings for capitalisation, border look, a mandatory flag, cursor retention and
 * left padding to a Xamarin.Forms Entry, though nothing here draws a border or checks input, so
 * their effect rests on code that reads the values. Each CLR property only wraps GetValue and
 * SetValue on its static BindableProperty, so values from XAML, styles, bindings and code share
 * one store. Every bindable property defaults to two-way binding, so a binding with no mode writes
 * user changes back to its source. The constructor sets layout options only.
 */
using System;
using Xamarin.Forms;
using Galdevio.Mobile.GTO.Helpers;
namespace Galdevio.Mobile.GTO.UserControls
{
    public class DismissableEntry : Entry
    {
        /// <summary>
        /// The default is KeyboardFlags.CapitalizeCharacter, so unless set otherwise the property
        /// asks for every typed character to be capitalised; being a flags enum, it can also hold
        /// combinations.
        /// </summary>
        public static readonly BindableProperty CapitalizeCharacterProperty =
            BindableProperty.Create(nameof(CapitalizeCharacter), typeof(KeyboardFlags), typeof(DismissableEntry), KeyboardFlags.CapitalizeCharacter,
                BindingMode.TwoWay);

        public static readonly BindableProperty BorderColorPoperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(DismissableEntry),
                Color.Gray, BindingMode.TwoWay);

        /// <summary>
        /// The default comes from Utility.OnPlatform with 2 for both arguments, and the property is
        /// typed int, so any value bound to it must be an int rather than a double.
        /// </summary>
        public static readonly BindableProperty BorderWidthPoperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(DismissableEntry),
                Utility.OnPlatform<int>(2, 2), BindingMode.TwoWay);

        /// <summary>
        /// The radius is typed double, unlike BorderWidth, so its default and any bound value must
        /// be doubles to match.
        /// </summary>
        public static readonly BindableProperty CornerRadiusPoperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(DismissableEntry),
                Utility.OnPlatform<double>(7, 7), BindingMode.TwoWay);

        public static readonly BindableProperty IsMandatoryProperty =
            BindableProperty.Create(nameof(IsMandatory), typeof(Boolean), typeof(DismissableEntry),
                false, BindingMode.TwoWay);

        public static readonly BindableProperty MaintainCursorPositionProperty =
            BindableProperty.Create(nameof(MaintainCursorPosition), typeof(Boolean), typeof(DismissableEntry),
                false, BindingMode.TwoWay);

        public static readonly BindableProperty PaddingLeftPoperty =
            BindableProperty.Create(nameof(PaddingLeft), typeof(double), typeof(DismissableEntry),
                0.0, BindingMode.TwoWay);

        /// <summary>
        /// This is a plain auto-property rather than a BindableProperty, so it cannot be a binding
        /// target or style setter and raises no change notification; it starts as true.
        /// </summary>
        public bool SetKeyboard { get; set; } = true;

        public DismissableEntry()
        {
            // These let the entry take spare space in a StackLayout, centred vertically and
            // stretched across, and callers may still override them after construction.
            this.VerticalOptions = LayoutOptions.CenterAndExpand;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        public KeyboardFlags CapitalizeCharacter
        {
            get
            {
                // The unboxing cast works only because the property was created with
                // typeof(KeyboardFlags); every getter below relies on the same match between its
                // cast and its declared type.
                return (KeyboardFlags)GetValue(CapitalizeCharacterProperty);
            }
            set
            {
                SetValue(CapitalizeCharacterProperty, value);
            }
        }

        public Color BorderColor
        {
            get
            {
                return (Color)GetValue(BorderColorPoperty);
            }
            set
            {
                SetValue(BorderColorPoperty, value);
            }
        }

        public int BorderWidth
        {
            get
            {
                return (int)GetValue(BorderWidthPoperty);
            }
            set
            {
                SetValue(BorderWidthPoperty, value);
            }
        }

        public double CornerRadius
        {
            get
            {
                return (double)GetValue(CornerRadiusPoperty);
            }
            set
            {
                SetValue(CornerRadiusPoperty, value);
            }
        }

        public bool IsMandatory
        {
            get
            {
                return (bool)GetValue(IsMandatoryProperty);
            }
            set
            {
                SetValue(IsMandatoryProperty, value);
            }
        }

        public bool MaintainCursorPosition
        {
            get
            {
                return (bool)GetValue(MaintainCursorPositionProperty);
            }
            set
            {
                SetValue(MaintainCursorPositionProperty, value);
            }
        }

        public double PaddingLeft
        {
            get
            {
                return (double)GetValue(PaddingLeftPoperty);
            }
            set
            {
                SetValue(PaddingLeftPoperty, value);
            }
        }
    }
}
