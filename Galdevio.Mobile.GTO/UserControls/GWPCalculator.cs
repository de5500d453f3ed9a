/*
 * Shows a bold title above three read-only, accent-coloured entries and fills them from a
 * product's GWP and an entered weight. The constructor builds the controls and loads the engineer
 * record into EngineerData. CalcRequirements reads that record to decide whether to rescale the
 * weight, so the record must be present before any calculation. CalcRequirements writes a rounded
 * total into the first entry and picks one of four leak-test interval pairs for the other two.
 * When the input is unusable, it clears all three entries instead.
 */
using System;
using System.Linq;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using CommonServiceLocator;
using Xamarin.Forms;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Helpers;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Galdevio.Mobile.Locale;

namespace Galdevio.Mobile.GTO.UserControls
{
    public class GWPCalculator : StackLayout
    {
        private Label _titleLabel;
        private Entry _gwp;
        private Entry _leakTestWithoutFixed;
        private Entry _leakTestFixed;

        public GWPCalculator()
        {
            // The first merged resource dictionary must hold this key, or the lookup throws before
            // any child control is created.
            var accentColor = (Color)Application.Current.Resources.MergedDictionaries.First()["SecondaryColorLightLight"];
            var fontColor = Color.Black;
            var margins = new Thickness(5, 0, 5, 0);
            _gwp = new DismissableEntry { Text = string.Empty, Placeholder = AppResources.UserControls_GWPCalculator_RequirementsCO2Equivalent, IsReadOnly = true, BackgroundColor = accentColor, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = margins, TextColor = fontColor};
            _leakTestWithoutFixed = new DismissableEntry { Text = string.Empty, Placeholder = AppResources.UserControls_GWPCalculator_RequirementsWithoutLeakDetection, IsReadOnly = true, BackgroundColor = accentColor, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = margins, TextColor = fontColor};
            _leakTestFixed = new DismissableEntry { Text = string.Empty, Placeholder = AppResources.UserControls_GWPCalculator_RequirementsWithLeakDetection, IsReadOnly = true, BackgroundColor = accentColor, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = margins, TextColor = fontColor};
            _titleLabel = new Label{FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)), FontAttributes = FontAttributes.Bold, Text = AppResources.UserControls_GWPCalculator_Requirements };
            this.Children.Add(_titleLabel);
            this.Children.Add(_gwp);
            // The with-detection entry is added before the without-detection entry, so it shows
            // second under the title.
            this.Children.Add(_leakTestFixed);
            this.Children.Add(_leakTestWithoutFixed);
            // InitModels has no await, so its body runs to completion synchronously within this
            // call. EngineerData is therefore set before the constructor returns, and an exception
            // from the lookup is captured in the returned task rather than thrown here.
            InitModels().SafeFireAndForget(false);
        }
        public EngineerData EngineerData { get; set; }
        
        private async Task InitModels()
        {
            IGTO GTO = ServiceLocator.Current.GetInstance<IGTO>();
            // Takes one engineer record that is not flagged as deleted; CalcRequirements reads its
            // region key.
            EngineerData = GTO.Database.Get<EngineerData>(x => !x.Deleted);
        }
        public void CalcRequirements(Product product, string entryWeight)
        {
            {
                double weight = 0;
                // Unparsable text, a null product or a ServerID of zero or less falls to the else
                // branch, which empties all three entries.
                if (double.TryParse(entryWeight, out weight) && product != null && product.ServerID > 0)
                {
                    double weighAmount = 0;
                    // Region key 4 divides the entered weight by the constant below before any
                    // product math; every other key uses the weight unchanged.
                    if(EngineerData.GaldevioRegionKey == 4)
                    {
                        weighAmount = weight / 2.2046226218487757;
                    }
                    else
                    {
                        weighAmount = weight;
                    }
                    // Example: a weight of 10 and a GWP of 2088 give requirements of 20880 and
                    // reqTonns of 20.88, shown in the current culture's number format; 20880 falls
                    // in the 5000 to 50000 band.
                    double requirements = weighAmount * product.GWP;
                    double reqTonns = (weighAmount * product.GWP) / 1000f;
                    _gwp.Text = Math.Round(reqTonns, 2).ToString();

                    // A GWP of 1 or less, or a zero weight, overwrites the figure just written
                    // with the not-applicable text; the interval bands below still run on
                    // requirements.
                    if (product.GWP <= 1 | weighAmount == 0)
                    {
                        _gwp.Text = AppResources.UserControls_GWPCalculator_RequirementsNA;
                    }
                    // The bands are half-open: below 5000, 5000 up to 50000, 50000 up to 500000,
                    // and 500000 or more. In every band the without-detection interval is half the
                    // with-detection one.
                    if (requirements < 5000f)
                    {
                        _leakTestWithoutFixed.Text = AppResources.UserControls_GWPCalculator_RequirementsNA;
                        _leakTestFixed.Text = AppResources.UserControls_GWPCalculator_RequirementsNA;
                    }
                    else if (requirements >= 5000f & requirements < 50000f)
                    {
                        _leakTestWithoutFixed.Text = AppResources.UserControls_GWPCalculator_RequirementsEvery12Months;
                        _leakTestFixed.Text = AppResources.UserControls_GWPCalculator_RequirementsEvery24Months;
                    }
                    else if (requirements >= 50000f & requirements < 500000f)
                    {
                        _leakTestWithoutFixed.Text = AppResources.UserControls_GWPCalculator_RequirementsEvery6Months;
                        _leakTestFixed.Text = AppResources.UserControls_GWPCalculator_RequirementsEvery12Months;
                    }
                    else
                    {
                        _leakTestWithoutFixed.Text = AppResources.UserControls_GWPCalculator_RequirementsEvery3Months;
                        _leakTestFixed.Text = AppResources.UserControls_GWPCalculator_RequirementsEvery6Months;
                    }
                }
                else
                {
                    _gwp.Text = string.Empty;
                    _leakTestWithoutFixed.Text = string.Empty;
                    _leakTestFixed.Text = string.Empty;
                }
            }
        }
    }
}
