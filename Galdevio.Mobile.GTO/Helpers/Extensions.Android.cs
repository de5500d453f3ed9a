/*
 * Extension methods for collections, strings, streams, tasks, colors and a few app models, each a
 * stand-alone helper with no shared state. The only internal call is the two-argument ExceptAll
 * passing a null comparer to the three-argument overload, which falls back to the default
 * equality. The two IsFavourite overloads read the same comma-separated list of server IDs, one
 * from a list of favourite records and one from a single record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using System.Text.RegularExpressions;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Data.Models;
using System.Collections;
using Galdevio.Mobile.Locale;
using System.Collections.ObjectModel;

namespace Galdevio.Mobile.GTO.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Task.WhenAll starts every call before any is awaited, so all run at once; results keep
        /// source order, and if any task fails the await rethrows its exception.
        /// </summary>
        public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> method)
        {
            return await Task.WhenAll(from s in source select method(s));
        }

        public static void ReplaceItem<T>(this Collection<T> col, Func<T, bool> match, T newItem)
        {
            // If nothing matches, IndexOf usually gives -1 and the indexer throws
            // ArgumentOutOfRangeException; only the first match is replaced.
            var item = col.FirstOrDefault(i => match(i));
            var index = col.IndexOf(item);
            col[index] = newItem;
        }

        public static IEnumerable<TSource> ExceptAll<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            return first.ExceptAll(second, null);
        }

        /// <summary>
        /// Multiset difference: each item in second cancels one equal item in first. For first
        /// [a,a,a] and second [a], the result is [a,a]. Because this is an iterator, the null
        /// checks run only when enumeration starts.
        /// </summary>
        public static IEnumerable<TSource> ExceptAll<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");

            var counts = new Dictionary<TSource, int>(comparer ?? EqualityComparer<TSource>.Default);
            // Nulls are counted separately because a Dictionary cannot hold a null key.
            int nullCount = 0;

            foreach (var item in second)
            {
                if (item == null)
                    nullCount++;
                else
                {
                    int c;
                    if (counts.TryGetValue(item, out c))
                        counts[item] = c + 1;
                    else
                        counts.Add(item, 1);
                }
            }

            foreach (var item in first)
            {
                if (item == null)
                {
                    // Each null in first uses up one null from second; once the count goes
                    // negative, further nulls are yielded.
                    if (--nullCount >= 0)
                        continue;

                    yield return item;
                }
                else
                {
                    int c;
                    if (counts.TryGetValue(item, out c))
                    {
                        // A count of zero means every cancelling copy has been used; removing the
                        // key sends later copies to the else branch, so they are yielded too.
                        if (c == 0)
                        {
                            counts.Remove(item);
                            yield return item;
                        }
                        else
                        {
                            counts[item] = c - 1;
                        }
                    }
                    else
                    {
                        yield return item;
                    }
                }
            }
        }

        

        /// <summary>
        /// Components run from 0 to 1 and are truncated, so 0.5 gives 127, written "7F"; alpha is
        /// dropped.
        /// </summary>
        public static string GetHexString(this Color color)
        {
            var r = (int)(color.R * 255);
            var g = (int)(color.G * 255);
            var b = (int)(color.B * 255);
            return $"#{r:X2}{g:X2}{b:X2}";
        }

        public static string PadNumbers(this string input, int maxLength)
        {
            // Each run of digits is left-padded to maxLength, so "a7b12" with 3 gives "a007b012";
            // longer runs stay as they are.
            return Regex.Replace(input, "[0-9]+", match => match.Value.PadLeft(maxLength, '0'));
        }

        public static string MakeValidFileName(this string name)
        {
            string invalidChars = System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()));
            // The first alternative catches trailing dots, with any invalid characters before
            // them; the second catches any run of invalid characters. Each match becomes a single
            // underscore, so "a:b." becomes "a_b_" before lower-casing.
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
            return System.Text.RegularExpressions.Regex.Replace(name, invalidRegStr, "_").ToLower();
        }

        public static string RemoveSpecialCharactersForSQL(this string result)
        {
            // Null and empty input both give an empty string, never null.
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }

            StringBuilder sbChars = new StringBuilder(result);

            // Only newlines, single quotes and forward slashes are removed; every other character
            // passes through.
            sbChars.Replace("\n", string.Empty);
            sbChars.Replace(@"'", string.Empty);
            sbChars.Replace(@"/", string.Empty);

            return sbChars.ToString();
        }

        public static string ToBase64String(this Stream stream)
        {
            if (stream != null)
            {
                // The stream must support Length and Position, since the buffer is sized from
                // Length and reading restarts at the beginning.
                Byte[] b = new Byte[stream.Length];
                stream.Position = 0;
                int total = 0, read;
                // Read may return fewer bytes than asked for, so the loop continues until the
                // buffer is full or the stream returns 0; the position is left at the end.
                while (total < b.Length && (read = stream.Read(b, total, b.Length - total)) > 0)
                    total += read;

                return Convert.ToBase64String(b);
            }
            else
                return string.Empty;
        }

        public static async Task<string> ToBase64StringAsync(this Stream stream)
        {
            if (stream != null)
            {
                Byte[] b = new Byte[stream.Length];

                // Same whole-stream read as ToBase64String, using ReadAsync for each chunk.
                stream.Position = 0;
                int total = 0, read;
                while (total < b.Length && (read = await stream.ReadAsync(b, total, b.Length - total)) > 0)
                    total += read;
                
                return Convert.ToBase64String(b);

            }
            else
                return string.Empty;
        }

        public static async void SafeFireAndForget(this Task task, bool returnToCallingContext = false, Action<Exception> onException = null)
        {
            try
            {
                // With the default false, code after the await, including onException, runs
                // without the captured context, for example off the UI thread.
                await task.ConfigureAwait(returnToCallingContext);
            }
            catch (Exception e) when (!(onException is null))
            {
                onException(e);
            }
        }

        /// <summary>
        /// Runs the action at once over every item, unlike lazy LINQ operators.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static ICollection<T> AddRange<T>(this ICollection<T> list, ICollection<T> listToAdd)
        {
            //insert items to source list
            if (list != null)
            {
                foreach (T item in listToAdd)
                {
                    list.Add(item);
                }

            }
            
            return list;
        }
        
        public static bool IsCylinderReadyForPickup(this CylinderGroup cylinder) {

            if (cylinder.CurrentVesselStockLocationTypeKey == (int)CylinderLocation.VesselStockLocationTypeKey.ReadyForPickup)
                return true;
            else
                return false;
        }

        public static bool IsValidProduct(this Product product) 
        {
            // Needs a non-blank name, a non-zero ServerID and an upper-cased name different from
            // the picker's localized placeholder text.
            if (product != null && !string.IsNullOrWhiteSpace(product.ProductName) && product.ServerID != 0 && !(product.ProductName.ToUpper().Equals(AppResources.UserControls_Picker_Select)))
                return true;
            else
                return false;
        }

        public static bool IsFavourite(this BaseStaticTable obj , List<FavouriteData> favouriteDatas)
        {
            
            if (favouriteDatas == null || favouriteDatas.Any() == false)
            {
                return false;
            }
            
                // Records are matched by the runtime type name of obj, so a subclass needs its own
                // record.
                var favourite = favouriteDatas.Where(x => x.FavouriteType.Equals(obj.GetType().Name)).FirstOrDefault();


                if (favourite != null && !string.IsNullOrWhiteSpace(favourite.FavouriteItems))
                {
                    // Tokens must equal the ID exactly: "12,123" contains 12, but "1, 2" does not
                    // contain 2 because that token is " 2".
                    return favourite.FavouriteItems.Split(',').Contains(obj.ServerID.ToString());
                }
            
            return false;
        }

        public static bool IsFavourite(this BaseStaticTable obj, FavouriteData favouriteData)
        {

            if (favouriteData != null && !string.IsNullOrWhiteSpace(favouriteData.FavouriteItems))
            {
                return favouriteData.FavouriteItems.Split(',').Contains(obj.ServerID.ToString());
            }

            return false;
        }

        /// <summary>
        /// True when any Guid of second is in first; an empty second gives false.
        /// </summary>
        public static bool IsIn(this IEnumerable<Guid> first, IEnumerable<Guid> second)
        {
            bool v = false;

            foreach(Guid item in second)
            {
                v = first.Contains(item);

                if (v)
                    break;
            }

            return v;
        }
        public static bool IsValid(this IEnumerable enumerableList)
        {
            try {
            //Null  - returns false
            //Empty - returns false
            if (enumerableList == null)
                return false;

            
            // OfType skips null elements, so a list holding only nulls also counts as empty; the
            // whole sequence is enumerated to count.
            if (enumerableList.OfType<object>().Count() == 0)
                return false;
            
            return true;
            } catch (Exception)
            {
                return false;
            }
        }

        public static bool IsValidPhoneNumber(this string phoneNumber)
        {
            // Ten digits in 3-3-4 groups, with optional parentheses around the first group and one
            // optional separator ("-", "." or space); "(555) 123-4567" and "5551234567" both
            // match.
            return Regex.IsMatch(phoneNumber,@"^\(?([0-9]{3})\)?[-. ]?([0-9]{3})[-. ]?([0-9]{4})$");
        }

        public static bool IsValidEmail(this string email)
        {
            // Case-insensitive: a dot-separated local part, "@", then one or more dot-terminated
            // domain labels and a final label, with no leading or trailing hyphen in any label.
            return Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
        }
    }
}
