/*
 * Pairs a record's Guid with a type name string, stored as given to the constructor.
 */
using System;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class DependancyToCheck
    {
        public Guid MyGuid { get; set; }
        public string MyType { get; set; }

public DependancyToCheck(Guid myGuid, string myType)
        {
            this.MyGuid = myGuid;
            this.MyType = myType;
        }
    }
}
