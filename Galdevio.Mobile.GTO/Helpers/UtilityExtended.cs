/*
 * Collects UI helpers: platform-specific value lookup, font family resolution from app resources,
 * expand and collapse handling for grouped lists, and packaging of a database file into zipped
 * crash-report attachments. CollapseUnCollapseHeader either applies an initial GroupCollapseMode
 * or carries each group's expanded state over by key from the previous list and passes the result
 * to ToggleGroups. ToggleGroups rebuilds each group through Toogle. Collapsed groups are new
 * Grouping objects with no items that keep Key, Count and GroupIdentifier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Core;
using Ionic.Zip;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Polly;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Galdevio.Mobile.GTO.Models.Enums;
using Galdevio.Mobile.GTO.UserControls;
namespace Galdevio.Mobile.GTO.Helpers
{
    public class Utility
    {
        /// <summary>
        /// Returns the iOS argument on iOS, the android argument on Android and default(T) on any
        /// other platform.
        /// </summary>
        public static T OnPlatform<T>(T iOS, T android) => Device.RuntimePlatform == Device.iOS ? iOS : Device.RuntimePlatform == Device.Android ? android : default;
        public static object GetResourceValue(string key)
        {
            Application.Current.Resources.TryGetValue(key, out object value);
            return value;
        }
        public static string GetFontFamiliy(string key)
        {
            // The resource must be an OnPlatform<string>. The first entry whose first listed
            // platform equals the running one wins, and null is returned when none matches.
            return ((OnPlatform<string>)GetResourceValue(key)).Platforms
                        .FirstOrDefault(p => p.Platform[0] == Device.RuntimePlatform)?.Value as string;
        }

        public static async Task<ObservableCollection<Grouping<K, T>>> CollapseUnCollapseHeader<K, T>(List<Grouping<K, T>> veselList, GroupCollapseMode groupCollapseMode, Grouping<K, T> comandObj = null,ObservableCollection<Grouping<K, T>> originalList = null)
        {
            try
            {
                // The initial mode applies only without a command object and with a non-empty
                // list; any other mode value falls through to the originalList branch.
                if (comandObj == null && veselList.Any())
                {

                    if (groupCollapseMode == GroupCollapseMode.FirstExpanded)
                    {
                        // FirstExpanded keeps the first group's own instance, items included,
                        // marked expanded, and replaces every later group with an empty collapsed
                        // copy.
                        var modified = veselList.Skip(1).Select(x => new Grouping<K, T>(x.Key, null, x.Count, x.GroupIdentifier)).ToList();
                        var firstGroup = veselList.Take(1).Select(x =>
                        {
                            x.IsExpanded = true;
                            return x;
                        }).FirstOrDefault();

                        modified.Insert(0, firstGroup);
                        return new ObservableCollection<Grouping<K, T>>(modified);

                    }
                    else if (groupCollapseMode == GroupCollapseMode.AllExpanded)
                    {
                        return new ObservableCollection<Grouping<K, T>>(veselList.Select(x => { x.IsExpanded = true; return x; }));
                    }
                    else if (groupCollapseMode == GroupCollapseMode.AllCollapsed)
                    {
                        return new ObservableCollection<Grouping<K, T>>(veselList.Select(x => { return new Grouping<K, T>(x.Key, null, x.Count, x.GroupIdentifier); }));
                    }
                  

                }
                if (originalList!=null && originalList.Any())
                {
                    // Expanded flags are matched by key from the previous list, and a group absent
                    // from it starts collapsed. Both queries are lazy, so the flags are set while
                    // ToggleGroups enumerates.
                    var allGroups = originalList.Select(x => new { isExpanded = x.IsExpanded, Key = x.Key });
                    return ToggleGroups(veselList.Select(x =>
            {

                x.IsExpanded = allGroups.Where(y => y.Key.Equals(x.Key)).FirstOrDefault()?.isExpanded ?? false; return x;
            }), comandObj, groupCollapseMode);
                }
               
            }
            catch (Exception ex)
            {

            }
            // Reached when no branch returned, including after a caught exception; every group
            // comes back collapsed.
            return new ObservableCollection<Grouping<K, T>>(veselList.Select(x => new Grouping<K, T>(x.Key, null, x.Count, x.GroupIdentifier)));
        }
        static ObservableCollection<Grouping<K, T>> ToggleGroups<K, T>(IEnumerable<Grouping<K, T>> veselList, Grouping<K, T> comandObj, GroupCollapseMode groupCollapseMode)
        {
            var items = new List<Grouping<K, T>>();
            Grouping<K, T> modified = null;

            foreach (var group in veselList)
            {
                // The tapped group flips, because its collapse argument is the command object's
                // IsExpanded, so an expanded one collapses. Other groups pass !IsExpanded and keep
                // their state. For example, an expanded group gets collapse false and is rebuilt
                // expanded with its items. Without usable keys, every group keeps its state this
                // way.
                if (comandObj != null && group.Key != null && comandObj.Key != null)
                {
                    if (group.Key.Equals(comandObj.Key))
                    {
                        modified = Toogle(group, comandObj.IsExpanded);
                    }
                    else
                    {

                        modified = Toogle(group, !group.IsExpanded);
                    }
                }
                else
                {

                    modified = Toogle(group, !group.IsExpanded);
                }

                items.Add(modified);
            }

            return new ObservableCollection<Grouping<K, T>>(items);
        }

        private static Grouping<K, T> Toogle<K, T>(Grouping<K, T> exisitngGroup, bool collapse)
        {
            // Expanding copies the items of the group passed in, so a group that arrives empty
            // stays empty when expanded.
            var modified = new Grouping<K, T>(exisitngGroup.Key, null, exisitngGroup.Count, exisitngGroup.GroupIdentifier);

            if (collapse)
                modified.IsExpanded = false;
            else
            {
                modified.IsExpanded = true;
                foreach (var item in exisitngGroup)
                {
                    modified.Add(item);
                }

            }

            return modified;

        }

        public static List<Microsoft.AppCenter.Crashes.ErrorAttachmentLog> GetDBFileAsAttachments(byte[]data, string fileName,IGTO gTO)
        {
            var attachments = new List<Microsoft.AppCenter.Crashes.ErrorAttachmentLog>();
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    ZipEntry e = zip.AddEntry(fileName, data);
                    e.FileName = fileName.Split('/').LastOrDefault() ?? "";

                    // The temp folder is emptied and recreated so that only this zip's output is
                    // attached below. It must hold only files, since the non-recursive delete
                    // fails otherwise and the catch returns no attachments.
                    if (System.IO.Directory.Exists(Path.Combine(FileSystem.AppDataDirectory, "temp")))
                    {
                        foreach (var tempfile in System.IO.Directory.GetFiles(Path.Combine(FileSystem.AppDataDirectory, "temp")))
                        {
                            System.IO.File.Delete(tempfile);
                        }
                        System.IO.Directory.Delete(Path.Combine(FileSystem.AppDataDirectory, "temp"));
                    }
                    System.IO.Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "temp"));
                    zip.TempFileFolder = Path.Combine(FileSystem.AppDataDirectory, "temp");


                    // Output is split into segment files of at most 6 MiB; about 15 MiB of zip
                    // output gives three segments and so three attachments.
                    zip.MaxOutputSegmentSize = 6 * 1024 * 1024;
                    var path = Path.Combine(FileSystem.AppDataDirectory, "temp") + "/" + fileName.Split('/').LastOrDefault() + ".zip";
                    zip.Save(path);
                    var savesegs = zip.NumberOfSegmentsForMostRecentSave;

                    // Every file in the temp folder is read whole and attached under its own file
                    // name.
                    foreach (string file in Directory.GetFiles(Path.Combine(FileSystem.AppDataDirectory, "temp")))
                    {
                        byte[] dbdata = System.IO.File.ReadAllBytes(file);
                        var file1 = new FileInfo(file);
                        attachments.Add(Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithBinary(dbdata, file1.Name, "application/x-7z-compressed"));
                    }
                    return attachments;
                }


            }
            catch (Exception ex)
            {
                // Errors are reported to App Center, and any attachments gathered before the
                // failure are returned.
                Crashes.TrackError(ex);
            }
            return attachments;
         
        }

        public static bool NeedToCompressFile(int length)
        {
            // Bytes are divided by 1024 as an integer, then by 1024d. 8,000,000 bytes gives 7812 /
            // 1024 ≈ 7.63, so true; exactly 7,340,032 bytes gives 7.0, so false.
            var needToCompress = (length / 1024 / 1024d) > 7;
            return needToCompress;
        }
    }
}
