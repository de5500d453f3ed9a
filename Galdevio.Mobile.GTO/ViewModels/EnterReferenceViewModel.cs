/*
 * Holds the values for a reference-entry popup: the formatted info text, a maximum length, whether
 * the reference field is shown, and the entered Reference.
 */
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class EnterReferenceViewModel : BaseViewModel
    {
        public FormattedString InfoText { get; set; }
        public int MaxLength { get; set; }
        public string Reference { get; set; }
        public bool ShowRef { get; set; }

        public EnterReferenceViewModel(FormattedString info, int maxLength, bool showRef)
        {
            InfoText = info;
            MaxLength = maxLength;
            ShowRef = showRef;
        }
    }
}
