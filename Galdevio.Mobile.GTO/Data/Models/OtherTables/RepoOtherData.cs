/*
 * Pairs a table type name with its parsed rows. Xml starts as null and is filled in later.
 */
namespace Galdevio.Mobile.GTO.Data.Models.OtherTables
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class RepoOtherData
    {
        public RepoOtherData(string type, List<BaseOtherTable> coreList)
        {
            this.TableType = type;
            this.CoreTableData = coreList;
            this.Xml = null;
        }

        public string TableType { get; private set; }

        public List<BaseOtherTable> CoreTableData { get; private set; }

        public XElement Xml { get; set; }
    }
}
