/*
 * Records a quick collection of cylinders from a job site in the local database, alongside the
 * cylinders dropped off there just before. The constructor receives the dropped cylinders, their
 * reference, the job and the data services. InitModels must then run to load the engineer, the
 * product list and the selectable cylinder groups, which the commands depend on. AddMoreCommand
 * and DeleteItemCommand edit the CollectCylinders rows. SaveCommand validates the rows, pairs
 * drops with collections by capacity through MatchCylinders and asks for a reference. It then
 * writes stock, location, usage and job-link records in one transaction and navigates back past
 * the drop-off list page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.Views.Stock;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using System.Collections.Generic;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Models.Core;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using System;
using Polly;
using Galdevio.Mobile.GTO.Models;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class QuickCollectListViewModel : BaseViewModel, IBaseViewModel
    {
        IGTO GTO;
        IEquipmentCore _equipmentCore;
        /// <summary>
        /// Cylinders from the preceding drop-off, supplied by the caller; SaveCommand pairs them
        /// with the collect rows and writes an Exchange location for each.
        /// </summary>
        List<CylinderGroup> DropCylinders;
        JobCore Job;

        EngineerData engineerData;
        public EngineerData EngineerData
        {
            get { return engineerData; }
            set { SetProperty(ref engineerData, value); }
        }

        /// <summary>
        /// Both lists stay null until InitModels runs; AddMoreCommand hands them to every new row
        /// as its choices, so rows added before initialisation receive null lists.
        /// </summary>
        List<Product> _products;
        List<CylinderGroup> _cylinderGroups;

        ObservableCollection<ExchangeCylinderModel> _collectCylinders = new ObservableCollection<ExchangeCylinderModel>();

        /// <summary>
        /// Reference entered for the drop-off, stored on each Exchange location written by
        /// SaveCommand; null is saved as an empty string.
        /// </summary>
        string _dropCylinderReference;
        /// <summary>
        /// Optional popup supplied by the caller; when it is null, SaveCommand builds an
        /// EnterReferenceView on first use and keeps it in this field for later saves.
        /// </summary>
        IPopup _popUp;

        public QuickCollectListViewModel(List<CylinderGroup> dropCylinders, string dropCylinderReference, JobCore job, IGTO gTO, IEquipmentCore equipmentCore, IPopup popup = null)
        {
            GTO = gTO;
            _equipmentCore = equipmentCore;
            DropCylinders = dropCylinders;
            _dropCylinderReference = dropCylinderReference;
            Job = job;
            _popUp = popup;
        }

        /// <summary>
        /// Loads everything the commands read. EngineerData is the first non-deleted engineer row,
        /// and SaveCommand dereferences it whenever a collection is written, so this must complete
        /// before saving.
        /// </summary>
        public async Task InitModels()
        {
            EngineerData = GTO.Database.Get<EngineerData>(x => x.Deleted == false);
            var favouritedProducts = await GTO.LogonDatabase.GetFavoriteItems(typeof(Product), GTO);
            // Each product is flagged against the stored favourites, then favourites are sorted
            // first and each block by name; for example, favourites B and D among A to D give the
            // order B, D, A, C.
            _products = GTO.Database.GetList<Product>()
               .Select(x =>
               {
                   x.IsFavourite = Extensions.IsFavourite(x, favouritedProducts);
                   return x;
               })
               .OrderByDescending(x => x.IsFavourite)
               .ThenBy(x => x.ProductName)
               .ToList();

            // Guids of stock already linked to the job; a missing Job or inner Job falls back to
            // Guid.Empty, and a null result becomes an empty list so the filter below still runs.
            var jobcylindersGuid = VesselStockCore.GetStockLinkedToJob(Job?.Job?.LocalGuid ?? Guid.Empty, GTO)?.Select(x => x.LocalGuid).ToList() ?? new List<Guid>();

            _cylinderGroups = GTO.Database.GetList<CylinderGroup>(VesselStockCore.ListOfCFMGroups_QuickCollect_Query);

            // Keeps only the groups for which IsIn reports false against the job's stock guids,
            // and replaces the loaded list with that result.
            var listOfCyls = _cylinderGroups.Where(x => !x.VesselStock_GuidList.IsIn(jobcylindersGuid)).ToList();
            _cylinderGroups = listOfCyls;
        }

        public ICommand AddMoreCommand
        {
            get
            {
                // The command is built once and cached in _addMoreCommand; each run inserts a new
                // row at index 0 of CollectCylinders.
                return _addMoreCommand ?? (_addMoreCommand = new Command(() =>
                    {
                        var cyl = new ExchangeCylinderModel(true)
                        {
                            CylinderGroupList = _cylinderGroups,
                            ProductList = _products,                            
                        };

                        CollectCylinders.Insert( 0, cyl);

                        // These assignments run after the row is in the collection and dereference
                        // the row's CylinderGroup and SelectedProduct, so the
                        // ExchangeCylinderModel constructor must leave both non-null.
                        cyl.CylinderGroup.CylinderNumber = "";
                        cyl.SelectedProduct.ProductName = "";
                    }

                ));
            }
        }

        public ICommand DeleteItemCommand
        {
            get
            {
                // Removing a row that is not in the collection has no effect, because
                // ObservableCollection.Remove just returns false.
                return _deleteCommand ?? (_deleteCommand = new Command<ExchangeCylinderModel>(
                     itemToRemove =>
                     {
                         CollectCylinders.Remove(itemToRemove);
                     }
                 ));
            }
        }

        public void Unsubscribe()
        {

        }

        /// <summary>
        /// Rows the user is editing; SaveCommand takes each row's CylinderGroup as the collect side
        /// of the matching.
        /// </summary>
        public ObservableCollection<ExchangeCylinderModel> CollectCylinders
        {
            get { return _collectCylinders; }
            set { SetProperty(ref _collectCylinders, value); }
        }

        ICommand _addMoreCommand;
        ICommand _deleteCommand;
        ICommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new Command(async () =>
                    {

                        // Every row is checked through IsValid; a single invalid row ends the save
                        // before IsBusy is set, so nothing is written and no popup appears.
                        if (CollectCylinders.Select(x => x.IsValid()).Contains(false))
                            return;

                        IsBusy = true;

                        // Pairs each drop cylinder with at most one collect row of the same
                        // capacity. The result also holds unmatched drops and unmatched collects,
                        // so it is empty only when both lists are empty; the block is then skipped
                        // and only IsBusy is reset.
                        var items = MatchCylinders(DropCylinders, CollectCylinders.Select(x => x.CylinderGroup).ToList());
                        string collectReference = string.Empty;

                        if (items?.Count() > 0)
                        {
                            try
                            {
                                if (CollectCylinders?.Count() > 0)
                                {
                                    // The popup is created once and reused. Each save attaches a
                                    // handler that copies the typed reference from the
                                    // EnterReferenceViewModel into collectReference, using an
                                    // empty string when it is null.
                                    if (_popUp == null)
                                        _popUp = new EnterReferenceView("Quick Collect", "Enter reference", 50);

                                    _popUp.OnPopupDisappearing += (o, i) =>
                                    {
                                        collectReference = (_popUp.BindingContext as EnterReferenceViewModel).Reference ?? string.Empty;
                                    };

                                    // A false result from Show abandons the save before any
                                    // transaction is opened, so IsBusy is cleared here because the
                                    // method returns early.
                                    if (await _popUp.Show() == false)
                                    {
                                        IsBusy = false;
                                        return;
                                    }
                                }

                                // All writes for every pair share one transaction; an exception
                                // inside the loop reaches the catch, which rolls back and reports
                                // it through the "OnError" message.
                                GTO.Database.BeginTransaction();
                                foreach (var item in items)
                                {
                                    // Create new CYLINDERS                                  
                                    if (item.Item1 != null)
                                    {
                                        // Drop side. A cylinder unknown to the database gets a new
                                        // cylinder record and a Collected location referencing the
                                        // job's client work order. A known cylinder is read by the
                                        // first guid in its list, and its capacity is saved only
                                        // when it differs from PreviousCapacity.
                                        var input = item.Item1;
                                        VesselStock newCyliner;

                                        if (!input.VesselFound)
                                        {
                                            newCyliner = new VesselStock()
                                            {
                                                LocalGuid = Guid.NewGuid(),
                                                CylinderNumber = input.CylinderNumber,
                                                Capacity = input.Capacity,
                                                VesselTypeKey = (int)VesselTypeKey.Cylinder
                                            };

                                            var newVStockLocation = new VesselStockLocation()
                                            {
                                                LocalGuid = Guid.NewGuid(),
                                                VesselStock_Guid = newCyliner.LocalGuid,
                                                VesselStockLocationTypeKey = Convert.ToInt32(CylinderLocation.VesselStockLocationTypeKey.Collected),
                                                Reference = $"EXNG GEN {Job.Job.ClientWorkOrderNumber ?? string.Empty}"
                                            };

                                            GTO.Database.Save(newCyliner);
                                            GTO.Database.Save(newVStockLocation);
                                        }
                                        else
                                        {
                                            var vesselStockGuid = input.VesselStock_GuidList.First();
                                            newCyliner = GTO.Database.Get<VesselStock>(x => x.LocalGuid.Equals(vesselStockGuid));

                                            if (input.PreviousCapacity != input.Capacity)
                                            {
                                                newCyliner.Capacity = input.Capacity;
                                                GTO.Database.Save(newCyliner);
                                            }
                                        }

                                        // New or existing, the dropped cylinder then gets an
                                        // Exchange location at the job's site carrying the
                                        // drop-off reference, and a JobLinkVessel ties it to the
                                        // job; this dereferences Job.Job and
                                        // Job.Location.Location.
                                        var vStockLocation = new VesselStockLocation()
                                        {
                                            LocalGuid = Guid.NewGuid(),
                                            VesselStock_Guid = newCyliner.LocalGuid,
                                            VesselStockLocationTypeKey = Convert.ToInt32(CylinderLocation.VesselStockLocationTypeKey.Exchange),
                                            Location_Guid = Job.Location.Location.LocalGuid,
                                            EngineerName = string.Empty,
                                            Reference = _dropCylinderReference ?? string.Empty
                                        };

                                        var newLinkVessel = new JobLinkVessel()
                                        {
                                            LocalGuid = Guid.NewGuid(),
                                            VesselStockLocation_Guid = vStockLocation.LocalGuid,
                                            ClientRefrigerantJob_Guid = Job.Job.LocalGuid
                                        };

                                        GTO.Database.Save(vStockLocation);
                                        GTO.Database.Save(newLinkVessel);
                                    }

                                    // Collect CYLINDERS
                                    if (item.Item2 != null)
                                    {
                                        // Collect side, processed after the drop side of the same
                                        // pair, so a matched pair yields both sets of records in
                                        // one iteration.
                                        var input = item.Item2;
                                        VesselStock cylinder;
                                        VesselUsage usage;

                                        if (input.VesselFound)
                                        {
                                            var vesselStockGuid = input.VesselStock_GuidList.First();
                                            cylinder = GTO.Database.Get<VesselStock>(x => x.LocalGuid.Equals(vesselStockGuid));

                                            if (input.PreviousCapacity != input.Capacity)
                                            {
                                                cylinder.Capacity = input.Capacity;
                                                GTO.Database.Save(cylinder);
                                            }

                                            var matchingCyls = input.ContainsProductKeyList;
                                            // Usage rows for a known cylinder are written only
                                            // when the row has product keys and its weight differs
                                            // from PreviousWeight; otherwise it gets only the
                                            // location and job link below.
                                            if (matchingCyls?.Count() > 0 && input.PreviousWeight != input.CurrentWeight)
                                            {
                                                // Each current contents entry of the cylinder is
                                                // posted as a QuickCollect usage. The amount is
                                                // rounded to two places and stored as its absolute
                                                // value, with the sign moved into InOutKey: 3.456
                                                // becomes 3.46 with InOutKey 2, and -1.2 becomes 1.2
                                                // with InOutKey 1.
                                                var content = VesselContentsHelper.CylinderContents(cylinder.LocalGuid, Guid.Empty, null);

                                                for (int ic = 0; ic < content.Count; ic++)
                                                {
                                                    var cnt = content[ic];

                                                    var left = Math.Round((cnt.Amount * 1), 2);
                                                    var pur = cnt.Purity;
                                                    var pkey = cnt.ProductKey;

                                                    usage = new VesselUsage()
                                                    {
                                                        LocalGuid = Guid.NewGuid(),
                                                        VesselStock_Guid = cylinder.LocalGuid,
                                                        VesselUsageTypeKey = (int)VesselUsageTypeKey.QuickCollect,
                                                        ProductKey = pkey,
                                                        Purity = pur,
                                                        Amount = Math.Abs(left),
                                                        WasteConsignmentNotes = collectReference,
                                                        InOutKey = left < 0 ? 1 : 2,
                                                        CylinderNumber = cylinder.CylinderNumber
                                                    };

                                                    GTO.Database.Save(usage);
                                                }

                                                // A positive current weight then adds a
                                                // CollectOnsite usage with InOutKey 1 for the row's
                                                // product and minimum purity; a weight of zero adds
                                                // nothing beyond the contents entries above.
                                                if (input.CurrentWeight > 0)
                                                {
                                                    usage = new VesselUsage()
                                                    {
                                                        LocalGuid = Guid.NewGuid(),
                                                        VesselStock_Guid = cylinder.LocalGuid,
                                                        ProductKey = input.ProductKey,
                                                        Purity = Convert.ToDouble(input.MinPurityNonFormattedValue),
                                                        Amount = input.CurrentWeight,
                                                        WasteConsignmentNotes = collectReference,
                                                        InOutKey = 1,
                                                        VesselUsageTypeKey = (int)VesselUsageTypeKey.CollectOnsite
                                                    };
                                                    GTO.Database.Save(usage);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // An unknown collected cylinder is created with a
                                            // single Collected usage holding its current weight
                                            // under the first product key in its list, or the
                                            // default key when that list is empty.
                                            cylinder = new VesselStock()
                                            {
                                                LocalGuid = Guid.NewGuid(),
                                                CylinderNumber = input.CylinderNumber,
                                                Capacity = input.Capacity,
                                                VesselTypeKey = (int)VesselTypeKey.Cylinder
                                            };

                                            usage = new VesselUsage()
                                            {
                                                LocalGuid = Guid.NewGuid(),
                                                VesselStock_Guid = cylinder.LocalGuid,
                                                ProductKey = input.ContainsProductKeyList.FirstOrDefault(),
                                                Purity = Convert.ToDouble(input.MinPurityNonFormattedValue),
                                                Amount = input.CurrentWeight,
                                                InOutKey = 1,
                                                VesselUsageTypeKey = (int)VesselUsageTypeKey.Collected
                                            };

                                            GTO.Database.Save(cylinder);
                                            GTO.Database.Save(usage);
                                        }

                                        // Every collected cylinder gets a CollectOnsite location
                                        // stamped with the loaded engineer's name and server id
                                        // and the popup reference, plus a job link.
                                        var vStockLocation = new VesselStockLocation()
                                        {
                                            LocalGuid = Guid.NewGuid(),
                                            VesselStock_Guid = cylinder.LocalGuid,
                                            VesselStockLocationTypeKey = Convert.ToInt32(CylinderLocation.VesselStockLocationTypeKey.CollectOnsite),
                                            EngineerName = EngineerData.FullName,
                                            EngineerKey = EngineerData.ServerID,
                                            Reference = collectReference ?? string.Empty
                                        };

                                        var newLinkVessel = new JobLinkVessel()
                                        {
                                            LocalGuid = Guid.NewGuid(),
                                            VesselStockLocation_Guid = vStockLocation.LocalGuid,
                                            ClientRefrigerantJob_Guid = Job.Job.LocalGuid
                                        };

                                        GTO.Database.Save(vStockLocation);
                                        GTO.Database.Save(newLinkVessel);
                                    }
                                }

                                GTO.Database.Commit();

                                // After the commit, the drop-off list page is removed from the
                                // stack if present and the top page is popped; a stack of A,
                                // QuickDropOffListView and the current page therefore ends on A.
                                var page = Navigation.NavigationStack.FirstOrDefault(p => p is QuickDropOffListView);

                                if (page != null)
                                {
                                    Navigation.RemovePage(page);
                                }
                                await Navigation.PopAsync();
                            }
                            catch (Exception ex)
                            {
                                GTO.Database.Rollback();
                                MessagingCenter.Send<object, Exception>(this, "OnError", ex);
                            }
                        }

                        // Reached after a successful save, after an error and when there were no
                        // pairs; only the invalid-row and cancelled-popup paths return earlier.
                        IsBusy = false;
                    }));
            }
        }

        // return collected + matched in sequence, return null collected together 
        List<Tuple<CylinderGroup, CylinderGroup>> MatchCylinders( List<CylinderGroup> dropCylinders,  List<CylinderGroup> collectCylinders)
        {
            // Drops are visited in order, and each takes the first still-unused collect row with
            // equal Capacity; foundWeights records used rows so none is paired twice. For example,
            // drops 10, 20, 10 and collects 10, 30 give (10,10), (20,null) and (10,null), then
            // (null,30) from the second pass.
            var items = new List<Tuple<CylinderGroup, CylinderGroup>>();
            var foundWeights = new HashSet<CylinderGroup>();

            dropCylinders?.ForEach(cyl => {

                var found = collectCylinders?.Where(x => x.Capacity == cyl.Capacity
                    && !foundWeights.Contains(x))
                .FirstOrDefault();

                if(found != null)
                {
                    foundWeights.Add(found);
                    items.Add(new Tuple<CylinderGroup, CylinderGroup>
                        (cyl, found));
                }
                else
                {
                    items.Add(new Tuple<CylinderGroup, CylinderGroup>
                        (cyl, null));
                }
            });

            // The second pass appends unmatched collect rows in their original order with a null
            // drop side. A null drop list sends every collect row here, and a null collect list
            // pairs every drop with null.
            collectCylinders?.ForEach(cyl => {
                if (!foundWeights.Contains(cyl))
                {
                    items.Add(new Tuple<CylinderGroup, CylinderGroup>
                                        (null, cyl));
                }
            });

            return items;
        }
    }
}
