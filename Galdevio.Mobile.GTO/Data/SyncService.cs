/*
 * Keeps a local SQLite-backed database in step with a remote VCS server and reports failures. The
 * class is given an IGTO that supplies the main and logon databases, platform info, version and
 * timeouts. FullLoad runs StaticDataRoutine, GetUserPermissionData and SyncRoutine in that order,
 * stops at the first step that returns false, and updates Status before and after. SyncRoutine
 * pings the server, uploads locally modified rows table by table, then downloads base data changed
 * since the newest local ModifiedAt and merges it inside one transaction. Errors travel over
 * MessagingCenter: "OnError" queues an AppError in memory for the next upload, and "SendDBOnError"
 * sends both database files to App Center Crashes.
 */
using Galdevio.Mobile.DataAccess.VCS;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.SyncEngine;
using Galdevio.Mobile.GTO.Views.Logon;
using Microsoft.AppCenter.Crashes;
using Galdevio.Mobile.Locale;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galdevio.Mobile.GTO.Data
{
    /// <summary>
    /// Inherits BaseModel so that Status can raise change notifications through SetProperty.
    /// </summary>
    public class SyncService : BaseModel, ISyncService
    {
        /// <summary>
        /// Both subscriptions use this instance as subscriber and accept messages from any sender
        /// typed as object, so any component can send them, including this class's own catch
        /// blocks.
        /// </summary>
        public SyncService(IGTO gTO)
        {
            _gto = gTO;
            Status = new SyncStatus();
            Background = new BackgroundSync();
            AppErrors = new List<AppError>();

            //SyncData listens for non fatal error messages from database sync loop.  We then attempt to store them in a list and 
            //send it when there is connectivity.
            MessagingCenter.Subscribe<System.Object, System.Exception>(this, "OnError", (sender, ex) =>
            {
                // Stays 0 when there is no database yet or no non-deleted EngineerData row, so
                // errors raised before logon are still queued.
                int engineerKey = 0;
                if (_gto.Database != null)
                {
                    var currentEngineer = _gto.Database.Get<EngineerData>(x => !x.Deleted);
                    engineerKey = currentEngineer == null ? 0 : currentEngineer.ServerID;
                }

                // Flagged ModifiedLocally so the AppError pass at the start of SyncRoutine picks
                // it up. The queue lives only in memory until that pass sends it.
                AppErrors.Add(new AppError()
                {
                    EngineerKey = engineerKey,
                    ExceptionStack = ex.ToString(),
                    ModifiedLocally = true
                });
            });

           // Runs on a background task so the sender is not held up while both database files are
           // read. Any failure while building or sending the report is tracked as an error of its
           // own and does not propagate.
           MessagingCenter.Subscribe<object, Exception>(this, "SendDBOnError", (sender, ex) =>
           {
               Task.Run(async () =>
               {
                   System.Collections.Generic.ICollection<ErrorAttachmentLog> attachments = null;
                   try
                   {
                       Dictionary<string, string> properties = new Dictionary<string, string>();                      
                       // LastPage is the type name of the top page on the main navigation stack,
                       // or an empty string when any link in that chain is null.
                       properties.Add("LastPage", Application.Current.MainPage.Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name ?? "");
                      
                       // The whole main database file is read into memory before Utility decides
                       // how to attach it.
                       var byteArray = await File.ReadAllBytesAsync(_gto.Database.DatabasePath());
                       attachments = new List<ErrorAttachmentLog>();
                     
                       // Utility decides from the byte count alone whether to compress. On that
                       // path the list returned by GetDBFileAsAttachments replaces the empty list
                       // created above.
                       if (Utility.NeedToCompressFile(byteArray.Length))
                       {
                           attachments = Utility.GetDBFileAsAttachments(byteArray, _gto.Database.DatabasePath(), _gto);
                       }
                       else
                       {
                           // A small file is attached as it is, under its own file name, with the
                           // SQLite MIME type.
                           attachments.Add(ErrorAttachmentLog.AttachmentWithBinary(byteArray, Path.GetFileName(_gto.Database.DatabasePath()), "application/x-sqlite3"));
                       }
                      
                       // Logon Database Attachment
                       byteArray = await File.ReadAllBytesAsync(_gto.LogonDatabase.DatabasePath());

                       // The logon database is always attached uncompressed, whatever its size.
                       var attachment = ErrorAttachmentLog.AttachmentWithBinary(byteArray, Path.GetFileName(_gto.LogonDatabase.DatabasePath()), "application/x-sqlite3");
                       attachments.Add(attachment);

                       // A single report carries the original exception, the LastPage property and
                       // every attachment built above.
                       Crashes.TrackError(ex, properties, attachments.ToArray());
                       attachments = null;
                       properties = null;
                   }
                   catch (Exception trackEx)
                   {
                       Crashes.TrackError(trackEx);
                   }
               });
           });
        }

        
        /// <summary>
        /// Backing field for Status. Replacing the whole status object notifies bound views through
        /// SetProperty.
        /// </summary>
        private ISyncStatus status;
        public ISyncStatus Status
        {
            get { return status; }
            set { SetProperty(ref status, value); }
        }

        /// <summary>
        /// Created once in the constructor and never replaced.
        /// </summary>
        public IBackgroundSync Background { get; }

        /// <summary>
        /// Filled by the OnError handler and emptied by SyncRoutine, which takes a snapshot and
        /// then clears it.
        /// </summary>
        private List<AppError> appErrors;
        public List<AppError> AppErrors
        {
            get { return appErrors; }
            set { appErrors = value; }
        }

        /// <summary>
        /// The single source of databases, locale, version, device platform and timeouts for every
        /// call in this class.
        /// </summary>
        private IGTO _gto;

        /// <summary>
        /// Adds up the rows flagged ModifiedLocally in fourteen tables. For example, two dirty
        /// Equipment rows and one dirty Voucher row give 3. SyncRoutine reports the result through
        /// Status.SetItemCount. This table list is kept separately from the upload list in
        /// SyncRoutine.
        /// </summary>
        public int FetchLocallyModifiedItemCount()
        {
            int count = 0;
                count = count + _gto.Database.GetCount<EndCustomer>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<Location>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<Equipment>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<ClientRefrigerantJob>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<JobEquipmentLink>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<EquipmentLeakDetected>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<VesselStock>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<VesselUsage>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<VesselStockLocation>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<JobLinkVessel>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<Voucher>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<PayloadData>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<ProjectImageData>(x => x.ModifiedLocally);
                count = count + _gto.Database.GetCount<ReturnOrderForm>(x => x.ModifiedLocally);

            return count;
        }

        /// <summary>
        /// Each step runs only if the previous one returned true. For example, if
        /// GetUserPermissionData fails, SyncRoutine is skipped and SetSyncFinished receives false.
        /// isLogonProcess is passed only to SyncRoutine.
        /// </summary>
        public async Task<bool> FullLoad(bool isLogonProcess = false)
        {            
            bool success = false;
            Status.SetSyncing();
            // The three steps run on the thread pool. The value returned by the lambda is what
            // ends up in success.
            success = await Task.Run(async () =>
            {
                success = await StaticDataRoutine();
                if (success)
                {
                    success = await GetUserPermissionData();
                }
                if (success)
                {
                    success = await SyncRoutine(isLogonProcess);
                }
                return success;
            });
            Status.SetSyncFinished(success);
            return success;
        }

        /// <summary>
        /// Returns false when the ping fails or any exception is caught, and true after the
        /// download merge commits. Only the download merge runs between BeginTransaction and
        /// Commit. The upload phase saves each row as it goes.
        /// </summary>
        public async Task<bool> SyncRoutine(bool isLogonProcess =false)
        {
            try
            {
                // Every server call in this class resolves the endpoint the same way: the active
                // logon's TargetEndpoint key is matched against the stored targets.
                var logonData = await _gto.LogonDatabase.GetActiveItemAsync();
                var targets = await _gto.LogonDatabase.GetTargetsAsync();
                var targetVCS = targets.Where(x => x.TargetEndpointKey == logonData.TargetEndpoint).FirstOrDefault();
                // With no matching target an empty TargetEndpoint is used, and its FullUrl is what
                // the requests receive.
                if (targetVCS == null) { targetVCS = new TargetEndpoint(); }
                // The credentials and endpoint key are passed explicitly, so Ping does not look
                // them up again. When the ping fails, nothing is uploaded or downloaded, but the
                // finally block still runs.
                if ((await Ping(logonData.UserName, logonData.DecryptedPassword, targetVCS.TargetEndpointKey)).Success)
                {

                    // These sets and the types list are shared across every table in this pass and
                    // passed by ref to AllDependanciesResolved, which can change them while
                    // checking dependency chains.
                    HashSet<Guid> triedBuildLogicalChain = new HashSet<Guid>();
                    HashSet<Guid> pendingPhotoItems = new HashSet<Guid>();
                    //FYI - tables need to be in chronological order.  For example Job before JobContact.
                    List<Type> types = new List<Type>()
                    {
                        typeof(AppError), //AppError need to be first as may error on subsequent saves
                        typeof(EndCustomer),
                        typeof(Location),
                        typeof(Equipment),
                        typeof(ClientRefrigerantJob),
                        typeof(JobEquipmentLink),
                        typeof(EquipmentLeakDetected),
                        typeof(VesselStock),
                        typeof(VesselStockExtra),
                        typeof(VesselUsage),
                        typeof(ReturnOrderForm),
                        typeof(VesselStockLocation),
                        typeof(JobLinkVessel),
                        typeof(VesselSnapshot),
                        typeof(Voucher),
                        typeof(PayloadData),
                        typeof(ProjectImageData)
                    };

                    //Work out the latest sync date before we upload anything - to ensure nothing gets missed.
                    var cachedAppErrors = AppErrors.ConvertAll(x => (BaseTableModel)x);
                    // The snapshot is taken before clearing, so errors raised during this sync go
                    // into the fresh list and wait for the next sync.
                    AppErrors.Clear();
                    // The largest GetMaxModifiedAt across the data tables becomes the download
                    // watermark. For example, table maxima of 10:00 and 10:05 give 10:05. If every
                    // table reports DateTime.MinValue, the download later takes the Full route.
                    DateTime latestSyncDateUTC = types.Where(x=>x != typeof(AppError)).Select(x => _gto.Database.GetMaxModifiedAt(x)).Max();

                    foreach (Type table in types)
                    {
                        //Only the AppError Comes from CacheData all else come from DB here
                        if (table == typeof(AppError))
                        {
                            // SetClean clears the flag that FirstOrDefault tests, so each pass
                            // finds the next unsent error. The returned server ID is not checked.
                            // An exception from SendToServer leaves this loop and goes to the
                            // outer catch.
                            while (cachedAppErrors.FirstOrDefault(x => x.ModifiedLocally) is BaseTableModel item)
                            {
                                int serverID = await ((ISyncTable)item).SendToServer(logonData, targetVCS);
                                item.SetClean();
                                item = null;
                            }
                            continue;
                        }

                        // Ids are tracked per table. An id whose send failed, or whose
                        // dependencies were unresolved, stays in this set and is skipped on later
                        // passes.
                        HashSet<Guid> triedItems = new HashSet<Guid>();

                        // Refetches the pending ids and drops the ones already tried. The loop
                        // ends once every pending id has been tried. For example, with pending {A,
                        // B}, where A sends and B cannot: pass one leaves triedItems as {B}, and
                        // pass two finds nothing untried.
                        while (_gto.Database.GetPendingSyncGuidItems(table) is List<Guid> dirtyIds 
                            && dirtyIds.Count() > 0
                           && (dirtyIds = dirtyIds.Where(x => !triedItems.Contains(x))?.ToList()) != null
                           && dirtyIds.Count() > 0)
                        {
                            // Iterates over the filtered snapshot. An id whose row does not load
                            // as a BaseTableModel is not added to triedItems.
                            foreach (var dirtyId in dirtyIds)
                            {
                                if (_gto.Database.Get(table, dirtyId) is BaseTableModel baseTableModel)
                                {
                                    triedItems.Add(dirtyId); // only try each SendToServer once per table pass
                                    // Dependencies are checked before sending so that parent rows,
                                    // which come earlier in types, reach the server first.
                                    if (baseTableModel.AllDependanciesResolved(ref triedBuildLogicalChain, ref pendingPhotoItems, ref types))
                                    {
                                        // A server ID of 0 counts as failure. The row stays dirty
                                        // and is retried on the next sync.
                                        int serverID = await ((ISyncTable)baseTableModel).SendToServer(logonData, targetVCS);
                                        if (serverID != 0)
                                        {
                                            //need to update local item to clean and if new record (ServerID == 0) server ID
                                            baseTableModel.SetServerID(serverID);
                                            baseTableModel.SetClean();
                                            // Saved with keepClean: true, as every save of
                                            // server-confirmed data in this class is, after
                                            // SetServerID and SetClean have updated the row.
                                            _gto.Database.Save(baseTableModel, keepClean: true);
                                            // Only remove from triedItems if it is 'dirty' and there was a successful save to the server
                                            // otherwise if this item is used by another item being saved later it will fail server logic checks 
                                            triedItems.Remove(dirtyId);
                                        }
                                    }
                                    baseTableModel = null;
                                }
                            }
                        }
                    }

                    //Dont want to include the AppError, ReturnOrderForm or Photos as doesn't have changes to save down or user does not download all the photos.
                    types.Remove(typeof(AppError));
                    types.Remove(typeof(ProjectImageData));
                    types.Remove(typeof(ReturnOrderForm));
                    // The request uses the watermark taken before the upload, so rows just
                    // uploaded can come back in the response. The merge below leaves existing
                    // clean rows alone unless the server's ModifiedAt is newer.
                    var xml = await InvokeVCSGetBaseData(latestSyncDateUTC, targetVCS, logonData);

                    // The transaction opens before validation. An invalid response throws into the
                    // outer catch, which rolls back.
                    _gto.Database.BeginTransaction();
                    if (XmlIsValid(ref xml))
                    {
                        try
                        {
                            //On each sync, Save only changes for each table.
                            foreach (Type table in types)
                            {
                                try
                                {
                                    // The response must contain an XmlData section whose
                                    // ParameterName equals the table's class name, for example
                                    // "Voucher". Without one, Elements is called on null, which
                                    // throws and rolls back the whole merge. Rows are ordered by
                                    // ServerID ascending, and rows without a ServerID sort last as
                                    // int.MaxValue.
                                    var sortOrder = xml.Root.Descendants("XmlData").FirstOrDefault(x => x.Attribute("ParameterName")?.Value == table.Name).Elements()
                                        .OrderBy(o => Convert.ToInt32(o.Attribute("ServerID")?.Value ?? int.MaxValue.ToString()));
                                    foreach (var xmlData in sortOrder)
                                    {
                                        try
                                        {
                                            // A missing LocalGuid becomes Guid.Empty.
                                            var localContentGuid = Guid.Parse(xmlData.Attribute("LocalGuid")?.Value ?? Guid.Empty.ToString());
                                            // DateTime.MinValue marks the Full download. Any other
                                            // watermark means a Partial download that is merged
                                            // row by row.
                                            if (latestSyncDateUTC != DateTime.MinValue)
                                            {
                                                if (_gto.Database.Get(table, localContentGuid) is object DBItemObj)
                                                {
                                                    // A missing ModifiedAt attribute is compared as
                                                    // DateTime.MinValue, written in the sortable "s"
                                                    // format so that Convert.ToDateTime can read it
                                                    // back.
                                                    BaseTableModel DBItem = (BaseTableModel)DBItemObj;
                                                    //If item not changed locally - if user has saved - server may not assigned id yet so wont get choosen to save
                                                    if (!DBItem.ModifiedLocally)
                                                    {
                                                        //But has it changed in the database - we can have merged back an old version and overwritten a new - shouldn't but better safe than sorry.
                                                        if (DBItem.IsModifiedDateLessThan(Convert.ToDateTime(xmlData.Attribute("ModifiedAt")?.Value ?? DateTime.MinValue.ToString("s"))))
                                                        {
                                                            // A row with unsent local edits is left untouched,
                                                            // so those edits are not overwritten before they
                                                            // reach the server.
                                                            DBItem.SetDataFromXml(xmlData);
                                                            _gto.Database.Save(DBItemObj, keepClean: true);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    //New Item to DB - doesn't exist locally.
                                                    dynamic newItem = Activator.CreateInstance(table);
                                                    // New rows are built with the table type's
                                                    // parameterless constructor. SetDataFromXml is bound
                                                    // at run time through dynamic.
                                                    newItem.SetDataFromXml(xmlData);
                                                    _gto.Database.Save(newItem, keepClean: true);
                                                }
                                            }
                                            else
                                            { //Full Refresh - mainly if all was removed.
                                                //Not again what this sync has just uploaded.
                                                if (_gto.Database.Get(table, localContentGuid) != null)
                                                    continue;
                                                // In a full refresh, any guid already present
                                                // locally is skipped, so rows are only ever added
                                                // and never overwritten.
                                                dynamic newItem = Activator.CreateInstance(table);
                                                newItem.SetDataFromXml(xmlData);
                                                _gto.Database.Save(newItem, keepClean: true);
                                            }
                                        }
                                        catch (Exception ex1)
                                        {
                                            // A failure on any row propagates to the outer catch,
                                            // which rolls back every table merged so far in this
                                            // download.
                                            throw ex1;
                                        }
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    throw ex2;
                                }
                            }
                        }
                        catch (Exception ex3)
                        {
                            throw ex3;
                        }

                    }
                    else
                    {
                        //What to do with an invalid Base Data XML.  Try again later.
                        throw new InvokeVCSException("SyncRoutine() - Xml is Valid = false. Need to cope.");
                    }
                    // Reached only when every remaining table has merged without an exception.
                    _gto.Database.Commit();
                }
                else
                {
                    // The finally block still runs after this return, refreshing the item count
                    // and the current page.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the upload or the download phase, ends here. The
                // error is queued as an AppError for the next sync, and both database files are
                // sent to Crashes.
                _gto.Database.Rollback();
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
                MessagingCenter.Send<object, Exception>(this, "SendDBOnError", ex);
                return false;
            }
            finally
            {
                // The count is refreshed only while the database is open.
                if (!_gto.Database.IsClosed())
                {
                    Status.SetItemCount(FetchLocallyModifiedItemCount());
                }

                // If the last page is Logon close the database as it will need to reload anyway.
                MessagingCenter.Send(new object(), "Refresh" + Application.Current.MainPage?.Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name);
                // Every outcome sends "Refresh" plus the top page's type name, for example
                // "RefreshLogon", so that page can reload. When that page is Logon, the database
                // is closed unless this call is part of the logon process.
                if (Application.Current.MainPage?.Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name == typeof(Logon).Name)
                {
                    if (!isLogonProcess) _gto.Database.Close();
                }
            }

            // Reached only after the download merge commits.
            return true;
        }

        /// <summary>
        /// Takes the first element at any depth named Validity, ignoring case, and compares its
        /// value to SUCCESS, also ignoring case. For example, "Success" gives true. A missing
        /// element falls back to "FAIL" and gives false. The document is only read.
        /// </summary>
        private bool XmlIsValid(ref XDocument xml)
        {
            return ((xml.Descendants().Where(x => x.Name.LocalName.ToUpper() == "VALIDITY".ToUpper()).FirstOrDefault()?.Value.ToUpper() ?? "Fail".ToUpper()) == "SUCCESS".ToUpper());
        }

        /// <summary>
        /// Picks the stored procedure from the watermark. DateTime.MinValue gives
        /// "GTOBaseData_V6_Full" with only Locale. Any other date gives "GTOBaseData_V6_Partial",
        /// plus SyncUpdatedDate in yyyy-MM-ddTHH:mm:ss form.
        /// </summary>
        private async Task<XDocument> InvokeVCSGetBaseData(DateTime latestSyncDateUTC, TargetEndpoint targetVCS, ILogonData userData)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            try
            {
                dict.Add("Locale", _gto.Platform.LocaleKey.ToString());
                string defaultAppParm = "GTOBaseData_V6_{0}";

                string url = string.Empty;
                if (latestSyncDateUTC == DateTime.MinValue)
                {
                    url = string.Format(defaultAppParm,"Full");
                }
                else
                {
                    url = string.Format(defaultAppParm, "Partial");
                    dict.Add("SyncUpdatedDate", latestSyncDateUTC.ToString("s"));
                }

                return await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(
                                              new VCSBaseUri(targetVCS.FullUrl, VCSBaseUri.VCSHttpVerbType.GET, VCSBaseUri.VCSRequestType.StoredProcedure, url),
                                              dict,
                                              new VCSClientCredentials(userData.UserName, userData.DecryptedPassword),
                                              _gto.GetDefaultLoadTimeout(),
                                              true));
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as InvokeVCSException, with the original exception as
                // its inner exception.
                throw new InvokeVCSException($"VCSGetBaseData : {dict}", ex);
            }
        }

        /// <summary>
        /// Replaces nine lookup tables with the contents of the GTOStaticData_V2 response, all in
        /// one transaction. Any failure rolls back, so the previous lookup rows survive. FullLoad
        /// runs this first.
        /// </summary>
        internal async Task<bool> StaticDataRoutine()
        {
            try
            {
                _gto.Database.BeginTransaction();

                // BaseStaticTable versions used for non grid tables.
                List<RepoStaticData> allStaticDatabases = new List<RepoStaticData>()
                {
                    new RepoStaticData(typeof(Product).ToString(), _gto.Database.GetList<Product>().ConvertAll(x => (BaseStaticTable)x)),
                    new RepoStaticData(typeof(EquipmentType).ToString(), _gto.Database.GetList<EquipmentType>().ConvertAll(x => (BaseStaticTable)x)),
                    new RepoStaticData(typeof(InOut).ToString(), _gto.Database.GetList<InOut>().ConvertAll(x => (BaseStaticTable)x)),
                    new RepoStaticData(typeof(Supplier).ToString(), _gto.Database.GetList<Supplier>().ConvertAll(x => (BaseStaticTable)x)),
                    new RepoStaticData(typeof(Wholesaler).ToString(), _gto.Database.GetList<Wholesaler>().ConvertAll(x => (BaseStaticTable)x)),
                    new RepoStaticData(typeof(VesselType).ToString(), _gto.Database.GetList<VesselType>().ConvertAll(x => (BaseStaticTable)x)),
                    new RepoStaticData(typeof(VesselStockLocationType).ToString(), _gto.Database.GetList<VesselStockLocationType>().ConvertAll(x => (BaseStaticTable)x)),
                    new RepoStaticData(typeof(VesselUsageType).ToString(), _gto.Database.GetList<VesselUsageType>().ConvertAll(x => (BaseStaticTable)x)),
                    new RepoStaticData(typeof(JobType).ToString(), _gto.Database.GetList<JobType>().ConvertAll(x => (BaseStaticTable)x))
                };
              
                // Uses the same endpoint resolution as SyncRoutine, falling back to an empty
                // TargetEndpoint.
                var logonData = await _gto.LogonDatabase.GetActiveItemAsync();
                var targets = await _gto.LogonDatabase.GetTargetsAsync();
                var targetVCS = targets.Where(x => x.TargetEndpointKey == logonData.TargetEndpoint).FirstOrDefault();
                if (targetVCS == null) { targetVCS = new TargetEndpoint(); }

                XDocument xml = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(
                                              new VCSBaseUri(targetVCS.FullUrl, VCSBaseUri.VCSHttpVerbType.GET, VCSBaseUri.VCSRequestType.StoredProcedure, "GTOStaticData_V2"),
                                              new Dictionary<string, string>() { { "Locale", _gto.Platform.LocaleKey.ToString() } },
                                              new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                                              _gto.GetDefaultLoadTimeout()));

                // Rows are deleted only after the response has passed the Validity check, and the
                // deletes share the transaction with the inserts that follow.
                if (XmlIsValid(ref xml))
                {
                    _gto.Database.DeleteAll<Product>();
                    _gto.Database.DeleteAll<EquipmentType>();
                    _gto.Database.DeleteAll<InOut>();
                    _gto.Database.DeleteAll<Supplier>();
                    _gto.Database.DeleteAll<Wholesaler>();
                    _gto.Database.DeleteAll<VesselType>();
                    _gto.Database.DeleteAll<VesselStockLocationType>();
                    _gto.Database.DeleteAll<VesselUsageType>();
                    _gto.Database.DeleteAll<JobType>();

                    //Lookup - Now only for types that are not grided or special
                    try
                    {
                        allStaticDatabases.ForEach(db =>
                        {
                            // ParameterName is matched against the text after the last '.' of the
                            // full type name, so "a.b.Product" matches "Product". A missing
                            // section leaves Xml null, and the next line then throws and rolls
                            // back.
                            db.Xml = xml.Root.Descendants("XmlData").FirstOrDefault(x => x.Attribute("ParameterName")?.Value == db.TableType.Substring(db.TableType.LastIndexOf('.') + 1));
                            db.Xml.Elements().ForEach(x =>
                            {
                                try
                                {
                                    // Type.GetType is given a namespace-qualified name without an
                                    // assembly, which resolves only types in the calling assembly
                                    // or the core library.
                                    dynamic newItem = Activator.CreateInstance(Type.GetType(db.TableType));
                                    newItem.SetDataFromXml(x);
                                    _gto.Database.Save(newItem, keepClean: true);
                                }
                                catch (Exception e)
                                {
                                    throw e;
                                }
                            });
                        });
                    }
                    catch (Exception xe)
                    {
                        throw xe;
                    }
                }
                else
                {
                    throw new InvokeVCSException("StaticDataRoutine() - Xml is Valid = false. Need to cope.");
                }
                // Commits the deletes and inserts together.
                _gto.Database.Commit();
            }
            catch (Exception ex)
            {
                // Unlike SyncRoutine, this sends only OnError. No database files are uploaded.
                _gto.Database.Rollback();
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Posts to GTOJobSummary. On success it returns a localized send-success text; on a non-1
        /// result it returns the server's Msg; on any exception it returns a localized send-error
        /// text. Callers always get a string back.
        /// </summary>
        public async Task<string> SendEmailFromServer(string to, string subject, string html)
        {
            try
            {
                // A non-deleted EngineerData row is required, because its ServerID becomes the
                // Blind value. Without one, the call throws and the error text is returned.
                var engineerData = _gto.Database.Get<EngineerData>(x => !x.Deleted);

                var logonData = await _gto.LogonDatabase.GetActiveItemAsync();
                var targets = await _gto.LogonDatabase.GetTargetsAsync();
                var targetVCS = targets.Where(x => x.TargetEndpointKey == logonData.TargetEndpoint).FirstOrDefault();
                if (targetVCS == null) { targetVCS = new TargetEndpoint(); }

                Dictionary<string, string> dict = new Dictionary<string, string>()
                {
                    {"To", to},
                    {"Subject", subject },
                    {"Xml", html },
                    {"Blind", engineerData.ServerID.ToString()}
                };

                var postResponse = (await VCSHttpClient.Instance.InvokeVCS(
                    new VCSClientParameters(new VCSBaseUri(targetVCS.FullUrl, VCSBaseUri.VCSHttpVerbType.POST, VCSBaseUri.VCSRequestType.StoredProcedure, "GTOJobSummary"),
                    dict,
                    new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                    _gto.GetDefaultSaveTimeout())));

                // The response must contain an XmlData section named SendJobSummaryResponse with
                // at least one child. First throws otherwise, and that failure is caught below.
                var postResult = postResponse.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "SendJobSummaryResponse").First().Elements().First();

                // Success must parse as an integer, and only 1 counts as sent. For example,
                // Success="0" returns Msg, or an empty string when Msg is absent.
                int success = Convert.ToInt32(postResult.Attributes().Where(x => x.Name.LocalName == "Success").FirstOrDefault().Value);
                string message = postResult.Attributes().Where(x => x.Name.LocalName == "Msg").FirstOrDefault()?.Value ?? string.Empty;

                if (success != 1)
                {
                    return message;
                }
                // The two resource strings are joined with a single space.
                return AppResources.App_Send + " " + AppResources.App_Success;
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<object, Exception>(this, "OnError", new InvokeVCSException("Unable to send Job Summary Email.", ex));
                return AppResources.App_Send + " " + AppResources.App_Error;
            }
        }

        /// <summary>
        /// Loads five account tables from GTOPermissionData_V3 in one transaction. Unlike
        /// StaticDataRoutine, it does not clear these tables first; each parsed row is passed to
        /// Save.
        /// </summary>
        public async Task<bool> GetUserPermissionData()
        {
            try
            {
                _gto.Database.BeginTransaction();

                var logonData = await _gto.LogonDatabase.GetActiveItemAsync();
                var targets = await _gto.LogonDatabase.GetTargetsAsync();
                var targetVCS = targets.Where(x => x.TargetEndpointKey == logonData.TargetEndpoint).FirstOrDefault();
                if (targetVCS == null) { targetVCS = new TargetEndpoint(); }

                //not grid tables or special
                List<RepoOtherData> allOtherDatabases = new List<RepoOtherData>()
                {
                    new RepoOtherData(typeof(LinkedDistributor).ToString(), new List<BaseOtherTable>()),
                    new RepoOtherData(typeof(EngineerData).ToString(), new List<BaseOtherTable>()),
                    new RepoOtherData(typeof(EngineerPermission).ToString(), new List<BaseOtherTable>()),
                    new RepoOtherData(typeof(ExternalCommsAuth).ToString(), new List<BaseOtherTable>()),
                    new RepoOtherData(typeof(ExternalCommsModel).ToString(), new List<BaseOtherTable>())
                };

                //Do OverRides if any before we SetDataFromXML - this is becaurse the permissions class runs a routine in SetDataFromXML.
                PermissionsOverrides();

                //Version Tracks the GetBaseData XML changes to identify the different fields returned over time.
                XDocument xml = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(
                                              new VCSBaseUri(targetVCS.FullUrl, VCSBaseUri.VCSHttpVerbType.GET, VCSBaseUri.VCSRequestType.StoredProcedure, "GTOPermissionData_V3"),
                                              new Dictionary<string, string>() { { "Locale", _gto.Platform.LocaleKey.ToString() } },
                                              new VCSClientCredentials(logonData.UserName, logonData.DecryptedPassword),
                                              _gto.GetDefaultLoadTimeout()));

                if (XmlIsValid(ref xml))
                {
                    try
                    {
                        allOtherDatabases.ForEach(db =>
                        {
                            // Sections are matched by short class name, as in StaticDataRoutine. A
                            // missing section throws and rolls back everything, including the
                            // override saved just before the request.
                            db.Xml = xml.Root.Descendants("XmlData").FirstOrDefault(x => x.Attribute("ParameterName")?.Value == db.TableType.Substring(db.TableType.LastIndexOf('.') + 1));
                            db.Xml.Elements().ForEach(x =>
                            {
                                try
                                {
                                    dynamic newItem = Activator.CreateInstance(Type.GetType(db.TableType));
                                    newItem.SetDataFromXml(x);
                                    _gto.Database.Save(newItem, keepClean: true);
                                }
                                catch (Exception e)
                                {
                                    // A failure in any single row aborts the whole permission load
                                    // through the outer catch.
                                    throw e;
                                }
                            });
                        });
                    }
                    catch (Exception xe)
                    {
                        throw xe;
                    }
                }
                else
                {
                    throw new InvokeVCSException("Xml is Valid = false. Need to cope.");
                }

                // Commits the override and the downloaded rows together.
                _gto.Database.Commit();
            }
            catch (Exception ex)
            {
                _gto.Database.Rollback();
                // Failures are only queued through OnError, and FullLoad then skips SyncRoutine.
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the LinkedDistributor with ServerID 1, sets Deleted to false and saves it, inside
        /// the caller's transaction. That row must already exist; otherwise the resulting exception
        /// rolls back GetUserPermissionData.
        /// </summary>
        private void PermissionsOverrides()
        {
            var linkedDistributor = _gto.Database.Get<LinkedDistributor>(x => x.ServerID == 1); //default
            linkedDistributor.Deleted = false;
            _gto.Database.Save(linkedDistributor, keepClean: true);
        }

        /// <summary>
        /// A null username or password, or a targetKey of 0, is taken from the active logon.
        /// Success is true only when Validity is SUCCESS and the PingResponse row has Ping="Alive".
        /// </summary>
        public async Task<IPingResponse> Ping(string username = null, string password = null, int targetKey = 0)
        {
            // Starts as a failure with an empty message, so every path that fails returns this
            // unchanged object.
            PingResponse response = new PingResponse() { Success = false, Message = String.Empty };
            try
            {
                var logonData = await _gto.LogonDatabase.GetActiveItemAsync();

                if (username == null) { username = logonData.UserName; }
                if (password == null) { password = logonData.DecryptedPassword; }
                if (targetKey == 0) { targetKey = logonData.TargetEndpoint; }

                var targets = await _gto.LogonDatabase.GetTargetsAsync();
                var targetVCS = targets.Where(x => x.TargetEndpointKey == targetKey).FirstOrDefault();
                if (targetVCS == null) { targetVCS = new TargetEndpoint(); }


                try
                {
                    XDocument xml = await VCSHttpClient.Instance.InvokeVCS(new VCSClientParameters(
                                                  new VCSBaseUri(targetVCS.FullUrl, VCSBaseUri.VCSHttpVerbType.GET, VCSBaseUri.VCSRequestType.StoredProcedure, "GTOPing"),
                                                  new Dictionary<string, string>() { { "Version", _gto.Version }, { "Platform", _gto.Platform.DevicePlatform.ToString() }, { "Locale", _gto.Platform.LocaleKey.ToString() } },
                                                  new VCSClientCredentials(username, password),
                                                  _gto.GetDefaultPingTimeout()));

                    if (XmlIsValid(ref xml))
                    {
                        // The response must contain a PingResponse section. First throws
                        // otherwise, and the outer catch reports it, leaving Success false.
                        var pingResponse = xml.Root.Descendants("XmlData").Where(p => p.Attribute("ParameterName").Value == "PingResponse").First().Elements().FirstOrDefault();
                        if (pingResponse != null)
                        {
                            var ping = pingResponse.Attributes().ToList().Where(x => x.Name.LocalName == "Ping").FirstOrDefault();
                            var message = pingResponse.Attributes().ToList().Where(x => x.Name.LocalName == "Message").FirstOrDefault();

                            if (ping != null)
                            {
                                if (ping.Value == "Alive")
                                {
                                    response.Success = true;
                                    if (message != null) { response.Message = message.Value; }
                                    var appReset = pingResponse.Attributes().ToList().Where(x => x.Name.LocalName == "ResetRequired").FirstOrDefault();

                                    // Only the value "1" sets AppResetRequired. Nothing in this
                                    // method clears it.
                                    if (appReset != null && appReset.Value == "1")
                                    {
                                        _gto.AppResetRequired = true;
                                    }
                                }
                                else
                                {
                                    // For any value other than Alive, that value becomes the
                                    // message. For example, Ping="Down" returns Success false with
                                    // Message "Down".
                                    response.Message = ping.Value;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Passes the failure to the outer catch, which reports it and still returns
                    // the response.
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported, not rethrown. The caller sees only Success false.
                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
            }

            return response;

        }
    }
}
