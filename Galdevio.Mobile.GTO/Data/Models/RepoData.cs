/*
 * Pairs a table type name with a list of table records, plus an XML element that starts as null
 * and can be assigned later.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace Galdevio.Mobile.GTO.Data.Models
{
    public class RepoData
    {

        #region Properties

        public string TableType { get; private set; }

        public List<BaseTableModel> CoreTableData { get; private set; }

        public XElement Xml { get; set; }

        #endregion Properties

        #region Constructor

        public RepoData(string type, List<BaseTableModel> coreList)
        {          
            TableType = type;
            CoreTableData = coreList;
            Xml = null;      
        }

        #endregion Constructor
    }
}
