/*
 * Pairs a Guid property's name with the type name of the table that Guid refers to.
 */
namespace Galdevio.Mobile.GTO.Data.Models
{
    public class DependancyClass
    {
		public string GuidProperty { get; set; }
        public string TableType { get; set; }

		public DependancyClass(string guidProperty, string tableType)
        {
            this.GuidProperty = guidProperty;
            this.TableType = tableType;
        }
    }
}
