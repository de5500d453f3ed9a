/*
 * Pairs a static table's type name with its rows, held as BaseStaticTable items, and an XML
 * element that starts out null.
 */
namespace Galdevio.Mobile.GTO.Data.Models.StaticTables
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class RepoStaticData
    {
        public RepoStaticData(string type, List<BaseStaticTable> coreList)
        {
            this.TableType = type;
            this.CoreTableData = coreList;
            this.Xml = null;
        }

        public string TableType { get; private set; }

        public List<BaseStaticTable> CoreTableData { get; private set; }

        /// <summary>
        /// Only this property stays settable from outside after construction.
        /// </summary>
        public XElement Xml { get; set; }
    }
}
