// Stands in for Xamarin.Forms: commands, MessagingCenter, DependencyService, Device (main thread, timers, platform), animations, OnPlatform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        /// <summary>
        /// A null canExecute is accepted here and makes CanExecute always true; Xamarin.Forms
        /// throws ArgumentNullException for it.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { this.canExecute = canExecute; }
        public Command(Action execute, Func<bool> canExecute) : this(execute) { this.canExecute = o => canExecute(); }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        /// <summary>
        /// A parameter of another type is converted here, whereas Xamarin.Forms Command&lt;T&gt;
        /// skips Execute for it and reports CanExecute as false.
        /// </summary>
        static T Cast(object o) => o == null ? default : (T)TypeConversion.To(o, typeof(T));
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            internal object Subscriber, Source;
            internal string Message;
            internal Type SenderType, ArgsType;
            internal Action<object, object> Callback;
        }

        /// <summary>
        /// Subscribers are held by strong references here, so they stay alive until unsubscribed;
        /// Xamarin.Forms holds them weakly.
        /// </summary>
        static readonly List<Subscription> subscriptions = new List<Subscription>();

        static void Add(object subscriber, string message, Type sender, Type args, Action<object, object> callback, object source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (subscriptions) subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, SenderType = sender, ArgsType = args, Callback = callback, Source = source });
        }

        /// <summary>
        /// A null sender is delivered here; Xamarin.Forms Send throws ArgumentNullException for it.
        /// </summary>
        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            List<Subscription> targets;
            lock (subscriptions)
                targets = subscriptions.Where(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType && (s.Source == null || s.Source == sender)).ToList();
            foreach (var s in targets)
            {
                bool live;
                lock (subscriptions) live = subscriptions.Contains(s);
                if (live) s.Callback(sender, args);
            }
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.SenderType == sender && s.ArgsType == args);
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, (s, a) => callback((TSender)s), source);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), (s, a) => callback((TSender)s, (TArgs)a), source);

        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Deliver(sender, message, typeof(TSender), null, null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), null);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (instances) { implementations[typeof(T)] = typeof(TImpl); instances.Remove(typeof(T)); }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (instances) { implementations[typeof(T)] = instance.GetType(); instances[typeof(T)] = instance; }
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (instances)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && instances.TryGetValue(typeof(T), out var instance)) return (T)instance;
                if (!implementations.TryGetValue(typeof(T), out var type))
                {
                    type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                        .Select(d => d.Implementor).FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                    if (type == null) return null;
                    implementations[typeof(T)] = type;
                }
                var created = (T)Activator.CreateInstance(type);
                if (fetchTarget == DependencyFetchTarget.GlobalInstance) instances[typeof(T)] = created;
                return created;
            }
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        /// <summary>
        /// Settable and Android unless changed here; in Xamarin.Forms it is read-only and reports
        /// the running platform.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;

        // The app's main (UI) thread: one thread with its own synchronization context, so an await that starts on it
        // continues on it, as on the phone. From the main thread the action runs at once; from another it is queued.
        public static void BeginInvokeOnMainThread(Action action)
        {
            // On Android, Xamarin.Forms posts the action to the main looper even when called from
            // the main thread, so it never runs inline as it can here.
            if (MainThread.Instance.IsCurrent) action();
            else MainThread.Instance.Post(_ => action(), null);
        }

        public static bool IsInvokeRequired => !MainThread.Instance.IsCurrent;

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (MainThread.Instance.IsCurrent) { action(); return Task.CompletedTask; }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainThread.Instance.Post(_ =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync<Task>(funcTask).Unwrap();

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var result = default(T);
            return InvokeOnMainThreadAsync(() => { result = func(); }).ContinueWith(t => { t.GetAwaiter().GetResult(); return result; });
        }

        // A real timer: the callback runs on the main thread every interval until it returns false.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                bool again;
                // An exception from the callback stops the timer silently here; Xamarin.Forms on
                // Android does not catch it.
                try { again = callback(); }
                catch (Exception) { again = false; }
                if (again) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: return 16;
                case NamedSize.Large: case NamedSize.Subtitle: return 22;
                case NamedSize.Title: case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
    }

    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            // The value is set at once and length and easing are ignored; the result true means
            // canceled in Xamarin.Forms, where a finished animation gives false.
            view.Opacity = opacity;
            return Task.FromResult(true);
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            view.Rotation = rotation;
            return Task.FromResult(true);
        }

        public static Task<bool> RelRotateTo(this VisualElement view, double drotation, uint length = 250, Easing easing = null)
            => view.RotateTo(view.Rotation + drotation, length, easing);
    }

    // The single UI thread and its message loop. An exception nothing catches is printed, as the phone's crash log
    // would show it, and the loop goes on.
    internal sealed class MainThread : SynchronizationContext
    {
        internal static readonly MainThread Instance = new MainThread();
        readonly System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback, object)> queue = new System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;

        MainThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "Main thread" };
            thread.Start();
        }

        internal bool IsCurrent => Thread.CurrentThread == thread;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception ex) { Console.WriteLine($"[crash] {ex}"); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else Device.InvokeOnMainThreadAsync(() => d(state)).Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }
        public T iOS { get => Get(Device.iOS); set => Set(Device.iOS, value); }
        public T Android { get => Get(Device.Android); set => Set(Device.Android, value); }
        public T WinPhone { get => Get("WinPhone"); set => Set("WinPhone", value); }

        T Get(string platform)
        {
            var on = Platforms.FirstOrDefault(p => p.Platform.Contains(platform));
            return on == null ? Default : (T)TypeConversion.To(on.Value, typeof(T));
        }

        void Set(string platform, T value) => Platforms.Add(new On { Platform = { platform }, Value = value });

        public static implicit operator T(OnPlatform<T> onPlatform) => onPlatform.Get(Device.RuntimePlatform);
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Arguments are ignored here; on Android, Xamarin.Forms Init takes the activity and bundle
        /// and sets up platform services.
        /// </summary>
        public static void Init(params object[] platformArguments) { IsInitialized = true; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    // The phone head's activity: it loads the app, starts it and shows its main page.
    public class FormsAppCompatActivity
    {
        public Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init() before LoadApplication.");
            Application = application;
            Application.Current = application;
            application.SendStart();
        }

        protected void OnPause() => Application?.SendSleep();
        protected void OnResume() => Application?.SendResume();
    }
}
