/*
 * Builds a drop-down from three views stacked in one layout: a label showing the current choice, a
 * search bar and a list. The search bar and list are visible only while the list is open. Tapping
 * the label opens or closes the list. Typing in the search bar, and any change of the items or of
 * ItemDisplayBinding, rebuild the list's contents through Filter, which matches each item's
 * displayed text. Picking a row closes the list, clears the search text and passes the item to
 * ItemSelectedCommand. Each row can be swiped to flip its favourite flag, which is stored for the
 * current engineer through the logon database.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.OtherTables;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.UserControls
{
    /// <summary>
    /// A drop-down over SuggestionItemSource: shows DisplayText (or PlaceHolder); tapping it opens a list of the items,
    /// each shown by its ItemDisplayBinding property, with a search bar when IsSearchAvailable. Choosing an item runs
    /// ItemSelectedCommand with it and closes the list. A swipe on a static-table item (product, equipment type, ...) marks
    /// it a favourite or no longer one, kept for the engineer in the logon database; the pages list favourites first.
    /// </summary>
    public class SearchableDropDown : ContentView
    {
        /// <summary>
        /// A change of items re-runs Filter with the current search text, so an open, filtered list
        /// stays filtered.
        /// </summary>
        public static readonly BindableProperty SuggestionItemSourceProperty =
            BindableProperty.Create(nameof(SuggestionItemSource), typeof(IEnumerable), typeof(SearchableDropDown), null, BindingMode.OneWay, null, OnItemsChanged);

        public static readonly BindableProperty ItemSelectedCommandProperty =
            BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(SearchableDropDown), null);

        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(SearchableDropDown), string.Empty, BindingMode.OneWay, null, OnDisplayChanged);

        public static readonly BindableProperty DisplayTextProperty =
            BindableProperty.Create(nameof(DisplayText), typeof(string), typeof(SearchableDropDown), string.Empty, BindingMode.OneWay, null, OnDisplayChanged);

        public static readonly BindableProperty DisplayTextColorProperty =
            BindableProperty.Create(nameof(DisplayTextColor), typeof(Color), typeof(SearchableDropDown), Color.Black, BindingMode.OneWay, null, OnDisplayChanged);

        /// <summary>
        /// Read by each new row cell and by DisplayOf; a change refilters the list. Null or empty
        /// means each item's own text is shown and matched.
        /// </summary>
        public static readonly BindableProperty ItemDisplayBindingProperty =
            BindableProperty.Create(nameof(ItemDisplayBinding), typeof(string), typeof(SearchableDropDown), null, BindingMode.OneWay, null, OnItemsChanged);

        public static readonly BindableProperty IsSearchAvailableProperty =
            BindableProperty.Create(nameof(IsSearchAvailable), typeof(bool), typeof(SearchableDropDown), true);

        /// <summary>
        /// The controls are built once in the constructor and never replaced, so the rest of the
        /// class can rely on them being set.
        /// </summary>
        private readonly Label _display;
        private readonly SearchBar _search;
        private readonly ListView _list;

        public SearchableDropDown()
        {
            _display = new Label { VerticalTextAlignment = TextAlignment.Center, Padding = Theming.Padding_Min };
            // Tapping the label flips IsOpen, so the same tap opens and closes the list.
            _display.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsOpen = !IsOpen) });

            _search = new SearchBar { IsVisible = false };
            // Every keystroke filters from the full SuggestionItemSource again, not from the rows
            // already shown.
            _search.TextChanged += (s, e) => Filter(e.NewTextValue);

            _list = new ListView { IsVisible = false, ItemTemplate = new DataTemplate(CreateItemCell) };
            _list.ItemSelected += OnItemSelected;

            Content = new StackLayout { Spacing = 0, Children = { _display, _search, _list } };
            // Property-changed callbacks don't run for default values, so the label is filled here
            // once to show the initial placeholder.
            UpdateDisplay();
        }

        public IEnumerable SuggestionItemSource
        {
            get { return (IEnumerable)GetValue(SuggestionItemSourceProperty); }
            set { SetValue(SuggestionItemSourceProperty, value); }
        }

        public ICommand ItemSelectedCommand
        {
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public Color DisplayTextColor
        {
            get { return (Color)GetValue(DisplayTextColorProperty); }
            set { SetValue(DisplayTextColorProperty, value); }
        }

        public string ItemDisplayBinding
        {
            get { return (string)GetValue(ItemDisplayBindingProperty); }
            set { SetValue(ItemDisplayBindingProperty, value); }
        }

        public bool IsSearchAvailable
        {
            get { return (bool)GetValue(IsSearchAvailableProperty); }
            set { SetValue(IsSearchAvailableProperty, value); }
        }

        /// <summary>
        /// The open state has no field of its own: it is the list's visibility. Closing clears any
        /// search text, which raises TextChanged and so refills the list with every item for the
        /// next opening.
        /// </summary>
        private bool IsOpen
        {
            get { return _list.IsVisible; }
            set
            {
                _list.IsVisible = value;
                _search.IsVisible = value && IsSearchAvailable;
                if (!value)
                    _search.Text = string.Empty;
            }
        }

        private object CreateItemCell()
        {
            var label = new Label { Padding = Theming.Padding_Min, HorizontalOptions = LayoutOptions.FillAndExpand };
            // "." binds to the item itself, so plain strings or items with a useful ToString show
            // without a property name.
            label.SetBinding(Label.TextProperty, string.IsNullOrEmpty(ItemDisplayBinding) ? "." : ItemDisplayBinding);

            var star = new Label { Text = "\uf005", VerticalTextAlignment = TextAlignment.Center, Padding = Theming.Padding_Min };
            star.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeSolid");
            star.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            // For items without an IsFavourite property the binding can't resolve and falls back
            // to false, so the star label stays hidden for them.
            star.SetBinding(IsVisibleProperty, new Binding(nameof(BaseStaticTable.IsFavourite)) { FallbackValue = false });

            // The swipe action gets the row's own item as its parameter (bound below) and is
            // enabled only when that item is not null.
            var favourite = new SwipeItemView
            {
                Content = new Label { Text = "\uf005", VerticalTextAlignment = TextAlignment.Center, Padding = Theming.Padding_Min },
                Command = new Command<BaseStaticTable>(async item => await ToggleFavourite(item), item => item != null)
            };
            favourite.SetBinding(SwipeItemView.CommandParameterProperty, ".");

            return new ViewCell
            {
                View = new SwipeView
                {
                    RightItems = new SwipeItems { favourite },
                    Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { label, star } }
                }
            };
        }

        /// <summary>
        /// Marks the item a favourite (or no longer one) and keeps the engineer's favourites of its type, as a comma-separated
        /// list of ServerIDs, in the logon database.
        /// </summary>
        private static async Task ToggleFavourite(BaseStaticTable item)
        {
            var gto = ServiceLocator.Current.GetInstance<IGTO>();
            var type = item.GetType();
            // Favourites are stored per item type, under the runtime type's name, so each static
            // table keeps its own list.
            var saved = await gto.LogonDatabase.GetFavoriteItems(type, gto);
            // RemoveEmptyEntries turns a missing or empty saved list into an empty list rather
            // than one empty key, so the join below never starts with a comma.
            var keys = (saved?.FavouriteItems ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Remove reports whether the ServerID was present: a present key is dropped and the
            // item stops being a favourite, an absent one makes it a favourite and is appended.
            // E.g. saved "12,40": toggling 40 saves "12"; toggling 7 saves "12,40,7".
            item.IsFavourite = !keys.Remove(item.ServerID.ToString());
            if (item.IsFavourite)
                keys.Add(item.ServerID.ToString());
            // The list is saved against the ServerID of the EngineerData row the local database
            // returns for a not-deleted engineer.
            var engineer = gto.Database.Get<EngineerData>(x => !x.Deleted);
            await gto.LogonDatabase.UpdateFavoriteItems(new FavouriteData { FavouriteType = type.Name, FavouriteItems = string.Join(",", keys) }, engineer.ServerID);
        }

        private string DisplayOf(object item)
        {
            // Without a display property the item's own ToString is what gets matched.
            if (item == null || string.IsNullOrEmpty(ItemDisplayBinding))
                return item?.ToString();
            // Looks up a public property with exactly that name by reflection. A missing property
            // or a null value gives null, and such items never match a non-empty search.
            return item.GetType().GetProperty(ItemDisplayBinding)?.GetValue(item)?.ToString();
        }

        private void Filter(string text)
        {
            var items = SuggestionItemSource?.Cast<object>();
            // Blank or whitespace text shows every item. Otherwise the text is trimmed and found
            // anywhere in the display text, ignoring case: " ab " matches "Cabin".
            if (items != null && !string.IsNullOrWhiteSpace(text))
                items = items.Where(i => DisplayOf(i)?.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            // ToList takes a snapshot so the list doesn't re-run the filter each time it
            // enumerates. A null source leaves the list with no items.
            _list.ItemsSource = items?.ToList();
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises ItemSelected again with null; this return ends
            // that second call.
            if (e.SelectedItem == null)
                return;
            var item = e.SelectedItem;
            // Clearing the selection lets the same item be picked again later, since the event
            // fires only when the selection changes.
            _list.SelectedItem = null;
            IsOpen = false;
            // The command is skipped when absent or when CanExecute refuses the item, but the list
            // is closed either way.
            if (ItemSelectedCommand != null && ItemSelectedCommand.CanExecute(item))
                ItemSelectedCommand.Execute(item);
        }

        private void UpdateDisplay()
        {
            var hasText = !string.IsNullOrEmpty(DisplayText);
            _display.Text = hasText ? DisplayText : PlaceHolder;
            // Gray marks the placeholder; a real value uses DisplayTextColor.
            _display.TextColor = hasText ? DisplayTextColor : Color.Gray;
        }

        private static void OnDisplayChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SearchableDropDown)bindable).UpdateDisplay();
        }

        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var dropDown = (SearchableDropDown)bindable;
            dropDown.Filter(dropDown._search.Text);
        }
    }
}
