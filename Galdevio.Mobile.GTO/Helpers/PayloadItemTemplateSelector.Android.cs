/*
 * Picks a job-summary row template: RECOVERY_SUMMARY gets Exchange, CYLINDER_DEPOSITS gets
 * Deposit, and any other type gets Buyback. An item that is not a JobSummaryViewModel.KVP fails
 * the cast.
 */
using Xamarin.Forms;
using Galdevio.Mobile.GTO.ViewModels;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class PayloadItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Buyback { get; set; }

        public DataTemplate Deposit { get; set; }

        public DataTemplate Exchange { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var controlType = ((JobSummaryViewModel.KVP)item).Type;

            return controlType == JobSummaryViewModel.KVP.ControlType.RECOVERY_SUMMARY ? Exchange :
                controlType == JobSummaryViewModel.KVP.ControlType.CYLINDER_DEPOSITS ? Deposit : Buyback;
        }
    }
}
