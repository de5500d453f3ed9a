/*
 * Pairs an image source, held in FeatureName, with a description text.
 */
namespace Galdevio.Mobile.GTO.Data.Models
{
    public class NewFeature
    {
        public Xamarin.Forms.ImageSource FeatureName { get; set; }
        public string Description { get; set; }
    }
}
