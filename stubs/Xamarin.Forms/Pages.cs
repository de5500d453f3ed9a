// Stands in for Xamarin.Forms: application, pages, a real navigation stack (push, pop, modal) with appearing/disappearing, and dialogs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
    }

    // A page's Navigation: handed out before the page is shown, it reaches the NavigationPage the page is pushed into.
    internal sealed class NavigationProxy : INavigation
    {
        internal INavigation Inner { get; set; }
        INavigation Target => Inner ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => Inner?.NavigationStack ?? new List<Page>();
        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new List<Page>();
        public Task PushAsync(Page page) => Target.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Target.PushAsync(page);
        public Task<Page> PopAsync() => Target.PopAsync();
        public Task<Page> PopAsync(bool animated) => Target.PopAsync();
        public Task PopToRootAsync() => Target.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => Target.PopToRootAsync();
        public Task PushModalAsync(Page page) => Application.Current.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => Application.Current.PushModal(page);
        public Task<Page> PopModalAsync() => Application.Current.PopModal();
        public Task<Page> PopModalAsync(bool animated) => Application.Current.PopModal();
        public void InsertPageBefore(Page page, Page before) => Target.InsertPageBefore(page, before);
        public void RemovePage(Page page) => Target.RemovePage(page);
    }

    public interface IPageController
    {
        void SendAppearing();
        void SendDisappearing();
    }

    public class Page : VisualElement, IPageController
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);

        // The person's answers to the dialogs still to come, in order: a button's text, or the text typed into a prompt.
        // Stand-in only: on the phone the answer is a tap. With none queued, a dialog is cancelled.
        public static readonly ConcurrentQueue<string> QueuedAnswers = new ConcurrentQueue<string>();

        internal bool HasAppeared;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        void IPageController.SendAppearing() => SendAppearing();
        void IPageController.SendDisappearing() => SendDisappearing();

        internal virtual void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        // The phone's back button: the page may handle it, else the navigation goes back.
        public bool SendBackButtonPressed()
        {
            if (OnBackButtonPressed()) return true;
            if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack.Last() == this) { Navigation.PopModalAsync(); return true; }
            if (Navigation.NavigationStack.Count > 1) { Navigation.PopAsync(); return true; }
            return false;
        }

        static string Answer() => QueuedAnswers.TryDequeue(out var answer) ? answer : null;

        /// <summary>
        /// Completes at once after printing in this stub, whereas in Xamarin.Forms the task
        /// completes only when the alert is dismissed.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine($"[alert] {title}: {message} [{cancel}]");
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var answer = Answer();
            Console.WriteLine($"[alert] {title}: {message} [{accept} | {cancel}] -> {answer ?? cancel}");
            return Task.FromResult(answer != null && answer == accept);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var answer = Answer() ?? cancel;
            Console.WriteLine($"[action sheet] {title}: [{string.Join(" | ", new[] { destruction }.Concat(buttons ?? new string[0]).Concat(new[] { cancel }).Where(b => b != null))}] -> {answer}");
            return Task.FromResult(answer);
        }

        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
            int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            var answer = Answer();
            if (answer != null && maxLength >= 0 && answer.Length > maxLength) answer = answer.Substring(0, maxLength);
            Console.WriteLine($"[prompt] {title}: {message} [{accept} | {cancel}] -> {answer ?? cancel}");
            return Task.FromResult(answer);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogicalChild((Element)o); ((Element)b).AddLogicalChild((Element)n); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page, INavigation
    {
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogicalChild((Element)o); ((Element)b).AddLogicalChild((Element)n); });
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage() { NavigationProxy.Inner = this; }

        public NavigationPage(Page root) : this()
        {
            Add(root);
        }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => stack.LastOrDefault();
        public Page RootPage => stack.FirstOrDefault();

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasBackButton(BindableObject page, bool value) => page.SetValue(HasBackButtonProperty, value);

        void Add(Page page)
        {
            stack.Add(page);
            AddLogicalChild(page);
            page.NavigationProxy.Inner = this;
        }

        void Remove(Page page)
        {
            stack.Remove(page);
            RemoveLogicalChild(page);
            page.NavigationProxy.Inner = null;
        }

        internal override void SendAppearing() { base.SendAppearing(); CurrentPage?.SendAppearing(); }
        internal override void SendDisappearing() { CurrentPage?.SendDisappearing(); base.SendDisappearing(); }

        bool Shown => HasAppeared && (Application.Current == null || Application.Current.ModalStack.Count == 0 || Application.Current.ModalStack.Last() == this);

        IReadOnlyList<Page> INavigation.NavigationStack => stack.ToList();
        IReadOnlyList<Page> INavigation.ModalStack => Application.Current?.ModalStack ?? new List<Page>();

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            if (stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            var shown = Shown;
            if (shown) CurrentPage?.SendDisappearing();
            Add(page);
            Console.WriteLine($"[navigation] push {Describe(page)}");
            if (shown) page.SendAppearing();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            var shown = Shown;
            Remove(page);
            if (shown) page.SendDisappearing();
            Console.WriteLine($"[navigation] pop {Describe(page)}");
            if (shown) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (stack.Count <= 1) return Task.CompletedTask;
            var shown = Shown;
            var top = CurrentPage;
            foreach (var page in stack.Skip(1).ToList()) Remove(page);
            if (shown) top.SendDisappearing();
            Console.WriteLine($"[navigation] back to {Describe(CurrentPage)}");
            if (shown) CurrentPage.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PushModalAsync(Page page) => Application.Current.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => Application.Current.PushModal(page);
        public Task<Page> PopModalAsync() => Application.Current.PopModal();
        public Task<Page> PopModalAsync(bool animated) => Application.Current.PopModal();

        public void InsertPageBefore(Page page, Page before)
        {
            var index = stack.IndexOf(before);
            if (index < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            stack.Insert(index, page);
            AddLogicalChild(page);
            page.NavigationProxy.Inner = this;
        }

        public void RemovePage(Page page)
        {
            if (!stack.Contains(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            if (page == CurrentPage) { PopAsync(); return; }
            if (page == RootPage && stack.Count == 1) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            Remove(page);
        }

        internal static string Describe(Page page) => page == null ? "(none)" : $"{page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"")}";
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ElementCollection<T> children;
        T current;

        protected MultiPage() { children = new ElementCollection<T>(this); children.CollectionChanged += (s, e) => { if (current == null) CurrentPage = children.FirstOrDefault(); }; }

        public IList<T> Children => children;

        public T CurrentPage
        {
            get => current;
            set
            {
                if (current == value) return;
                var shown = HasAppeared;
                if (shown) current?.SendDisappearing();
                current = value;
                if (value != null) value.NavigationProxy.Inner = NavigationProxy.Inner;
                OnPropertyChanged(nameof(CurrentPage));
                if (shown) value?.SendAppearing();
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentPageChanged;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            foreach (var child in children) child.NavigationProxy.Inner = NavigationProxy.Inner;
        }

        internal override void SendAppearing()
        {
            foreach (var child in children) child.NavigationProxy.Inner = NavigationProxy.Inner;
            base.SendAppearing();
            current?.SendAppearing();
        }

        internal override void SendDisappearing() { current?.SendDisappearing(); base.SendDisappearing(); }
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }
    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;
        ResourceDictionary resources = new ResourceDictionary();
        Dictionary<string, object> properties;
        readonly List<Page> modalStack = new List<Page>();
        bool started;

        public Application() { current = this; }

        public static Application Current { get => current; set => current = value; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                // A null main page is accepted here, whereas Xamarin.Forms throws
                // ArgumentNullException for it.
                if (mainPage == value) return;
                var old = mainPage;
                if (started && modalStack.Count == 0) old?.SendDisappearing();
                if (old != null) RemoveLogicalChild(old);
                mainPage = value;
                AddLogicalChild(value);
                if (value != null && !(value is NavigationPage)) value.NavigationProxy.Inner = null;
                Console.WriteLine($"[app] main page {NavigationPage.Describe(value is NavigationPage nav ? nav.CurrentPage : value)}");
                if (started && modalStack.Count == 0) value?.SendAppearing();
            }
        }

        public ResourceDictionary Resources
        {
            get => resources;
            set { resources = value; ResourcesChanged(); }
        }

        internal IReadOnlyList<Page> ModalStack => modalStack.ToList();

        internal Task PushModal(Page page)
        {
            var top = modalStack.LastOrDefault() ?? mainPage;
            if (started) top?.SendDisappearing();
            modalStack.Add(page);
            AddLogicalChild(page);
            Console.WriteLine($"[navigation] modal {NavigationPage.Describe(page)}");
            if (started) page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            var page = modalStack.LastOrDefault();
            if (page == null) return Task.FromResult<Page>(null);
            if (started) page.SendDisappearing();
            modalStack.Remove(page);
            RemoveLogicalChild(page);
            Console.WriteLine($"[navigation] modal closed {NavigationPage.Describe(page)}");
            if (started) (modalStack.LastOrDefault() ?? mainPage)?.SendAppearing();
            return Task.FromResult(page);
        }

        static string PropertiesFile
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("GTO_DATA_DIR");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GTO");
                Directory.CreateDirectory(root);
                return Path.Combine(root, "PropertyStore.forms");
            }
        }

        // Kept between starts in a file of the app's data folder, as the phone keeps them.
        public IDictionary<string, object> Properties
        {
            get
            {
                if (properties != null) return properties;
                properties = new Dictionary<string, object>();
                if (File.Exists(PropertiesFile))
                    foreach (var line in File.ReadAllLines(PropertiesFile))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        var type = Type.GetType(parts[1]);
                        properties[Uri.UnescapeDataString(parts[0])] = type == null ? parts[2] : Convert.ChangeType(Uri.UnescapeDataString(parts[2]), type, CultureInfo.InvariantCulture);
                    }
                return properties;
            }
        }

        /// <summary>
        /// Only IConvertible values are written in this stub, one tab-separated line each and
        /// synchronously, whereas Xamarin.Forms serializes the whole dictionary to the app's
        /// isolated storage.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            File.WriteAllLines(PropertiesFile, Properties.Where(p => p.Value is IConvertible)
                .Select(p => $"{Uri.EscapeDataString(p.Key)}\t{p.Value.GetType().FullName}\t{Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))}"));
            return Task.CompletedTask;
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // Called by the platform when the app is shown: starts it and shows its main page.
        internal void SendStart()
        {
            started = true;
            OnStart();
            (modalStack.LastOrDefault() ?? mainPage)?.SendAppearing();
        }

        /// <summary>
        /// Properties are not saved here when the app sleeps, whereas Xamarin.Forms saves them
        /// after OnSleep.
        /// </summary>
        internal void SendSleep() { OnSleep(); }
        internal void SendResume() { OnResume(); }
    }
}
