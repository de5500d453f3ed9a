/*
 * Base for SQLite-stored rows that sync with a server. It holds a local auto-increment key, the
 * server key, a GUID identity and the change-tracking flags. Rows load from server XML through
 * SetDataFromXml and are marked dirty through SetModified. A row needs sending while it is
 * modified locally or has no server key. Before a send, AllDependanciesResolved follows the
 * GUID-valued properties listed in Dependancies and looks up the rows they point to, so a row can
 * be held back until those rows have been sent.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Interfaces;
using SQLite;
using CommonServiceLocator;

namespace Galdevio.Mobile.GTO.Data.Models
{
    #region BaseTableModel

    public class BaseTableModel : BaseModel, IBaseTableModel
    {
        /// <summary>
        /// SQLite assigns LocalID on insert. ServerID stays 0 until the server has accepted the
        /// row, and RequiresSending relies on that.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalID { get; set; }

        public int ServerID { get; set; }

        public Guid LocalGuid { get; set; }

        private DateTime _modifiedAt = System.DateTime.MinValue;
        public DateTime ModifiedAt
        {
            get { return this._modifiedAt; }
            set { SetProperty(ref _modifiedAt, value); }
        }

        private bool _deleted = false;
        public bool Deleted
        {
            get { return this._deleted; }
            set { SetProperty(ref _deleted, value); }
        }

        private bool _modifiedLocally = false;
        public bool ModifiedLocally
        {
            get { return this._modifiedLocally; }
            set { SetProperty(ref _modifiedLocally, value); }
        }

        /// <summary>
        /// [Ignore] keeps the service references out of the SQLite table columns.
        /// </summary>
        [Ignore]
        public IGTO GTO { get; set; }
        [Ignore]
        public IExternalCommsAccess ExternalCommsAccess { get; set; }


        /// <summary>
        /// Every instance resolves its services from the global CommonServiceLocator, so the
        /// locator must be set up before any model is constructed. ModifiedAt starts at the current
        /// UTC time.
        /// </summary>
        public BaseTableModel()
        {
            GTO = ServiceLocator.Current.GetInstance<IGTO>();
            ExternalCommsAccess = ServiceLocator.Current.GetInstance<IExternalCommsAccess>();
            ModifiedAt = DateTime.UtcNow;
            Dependancies = new List<DependancyClass>();
        }

        /// <summary>
        /// Missing attributes fall back to defaults: ServerID 0, a new random GUID, not deleted,
        /// and DateTime.MinValue. Deleted arrives as a number, so "1" becomes true and "0" false.
        /// ModifiedAt is parsed with the current culture. ModifiedLocally is cleared because the
        /// row now matches the server copy.
        /// </summary>
        public virtual void SetDataFromXml(XElement xml)
        {
            ServerID = Convert.ToInt32(xml.Attribute("ServerID")?.Value ?? "0");
            LocalGuid = Guid.Parse(xml.Attribute("LocalGuid")?.Value ?? Guid.NewGuid().ToString());
            Deleted = Convert.ToBoolean(Convert.ToInt16(xml.Attribute("Deleted")?.Value ?? "0",
                System.Globalization.CultureInfo.InvariantCulture));
            ModifiedAt = Convert.ToDateTime(xml.Attribute("ModifiedAt")?.Value ?? System.DateTime.MinValue.ToString());
            ModifiedLocally = false;
        }

        #region Dependecies

        [Ignore]
        public List<DependancyClass> Dependancies { get; set; }

        /// <summary>
        /// For each declared dependency, reads the named property by reflection and casts it to
        /// Guid. Guid.Empty is skipped, so unset references are not checked. The property must be a
        /// Guid or the unboxing cast throws.
        /// </summary>
        public List<DependancyToCheck> ReturnDependancies()
        {
            List<DependancyToCheck> ret = new List<DependancyToCheck>();
            Dependancies.ForEach(
                (DependancyClass d) =>
                {
                    Guid g = (Guid)GetType().GetProperty(d.GuidProperty).GetValue(this, null);
                    if (!g.Equals(Guid.Empty))
                        ret.Add(new DependancyToCheck(g, d.TableType));

                });
            return ret;
        }

        /// <summary>
        /// The two sets carry results across calls: a GUID already in dependanciesOK is skipped,
        /// and one in dependanciesNotOK fails the row at once. Otherwise the table type is found by
        /// matching the dependency's type name to a Type's FullName, and the row is loaded by GUID.
        /// If the loaded row still requires sending, its GUID goes into the not-OK set; if it is
        /// missing or already sent, the GUID goes into the OK set. A type that is not in tables is
        /// left unrecorded. Example: a reference to a row with ServerID 0 returns false and adds
        /// that GUID to dependanciesNotOK.
        /// </summary>
        public bool AllDependanciesResolved(ref HashSet<Guid> dependanciesOK, ref HashSet<Guid> dependanciesNotOK, ref List<Type> tables)
        {
            bool ret = true;
            foreach (var dependancy in ReturnDependancies())
            {
                if (!dependanciesOK.Contains(dependancy.MyGuid))
                {
                    if (dependanciesNotOK.Contains(dependancy.MyGuid))
                        ret = false;

                    // Stops at the first unresolved dependency, so the remaining ones are neither
                    // checked nor cached.
                    if (!ret)
                        break;

                    var TableType = tables.Where(t => t.FullName.Equals(dependancy.MyType)).FirstOrDefault();
                    if (TableType != null)
                    {
                        var dependantModel = GTO.Database.Get(TableType, dependancy.MyGuid);

                        if (dependantModel != null && ((BaseTableModel)dependantModel).RequiresSending())
                        {
                            dependanciesNotOK.Add(dependancy.MyGuid);
                            ret = false;
                        }
                        else
                            dependanciesOK.Add(dependancy.MyGuid);
                    }
                }
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Compares the local change time with the server's. Equal times give false from both this
        /// method and IsModifiedDateGreaterThan.
        /// </summary>
        public bool IsModifiedDateLessThan(DateTime serverModified)
        {
            return ModifiedAt.CompareTo(serverModified) < 0;
        }

        public bool IsModifiedDateGreaterThan(DateTime serverModified)
        {
            return ModifiedAt.CompareTo(serverModified) > 0;
        }

        public void SetServerID(int serverID)
        {
            ServerID = serverID;
        }

        public void SetClean()
        {
            ModifiedLocally = false;
        }

        /// <summary>
        /// Marks the row for sending and gives it a GUID if it has none, so other rows can
        /// reference it through their dependency properties.
        /// </summary>
        public void SetModified()
        {
            ModifiedLocally = true;
            ModifiedAt = DateTime.UtcNow;
            if (Guid.Empty.Equals(LocalGuid))
                LocalGuid = Guid.NewGuid();
        }

        /// <summary>
        /// True for a row the server has never accepted (ServerID 0), even if it is unmodified.
        /// </summary>
        public bool RequiresSending()
        {
            return ModifiedLocally || ServerID == 0;
        }
    }
    #endregion
}
