using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Droid;
using GtoBackEnd;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galdevio.Mobile.GTO.Tests.App
{
    /// <summary>
    /// Tests in this collection run one at a time because they share state: the static answer
    /// queue, the popup stack, Console.Out, the static running server and its fixed port.
    /// </summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>
    /// Starts the app as the phone does (the head's MainActivity) against the back-end stand-in on the Local endpoint's
    /// address, with fresh data folders, and drives it as a person would.
    /// </summary>
    public sealed class AppDriver : IDisposable
    {
        /// <summary>
        /// Collects everything written to the console while this driver is active.
        /// </summary>
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Kept so that Dispose can give the console back its own writer.
        /// </summary>
        readonly TextWriter console = Console.Out;

        /// <summary>
        /// Each driver gets its own folder. The "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "gto-test-" + Guid.NewGuid().ToString("N"));
        public GtoServer Server { get; private set; }
        public MainActivity Head { get; private set; }

        public AppDriver(bool withServer = true)
        {
            Directory.CreateDirectory(DataDir);
            // The variable is process-wide, so each driver points it at its own app folder before
            // the app starts.
            Environment.SetEnvironmentVariable("GTO_DATA_DIR", Path.Combine(DataDir, "app"));
            // The queue is static. Answers an earlier test queued and never used would otherwise
            // answer this test's dialogs.
            while (Page.QueuedAnswers.TryDequeue(out _)) { }
            PopupNavigation.Instance.PopAllAsync().Wait();
            // Synchronized because the app may print from several threads, and a StringWriter on
            // its own is not safe for that.
            Console.SetOut(TextWriter.Synchronized(output));
            if (withServer) StartServer();
        }

        /// <summary>A server a failed test left running is stopped first, so that one failure does not fail every test after it.</summary>
        public void StartServer()
        {
            // running is static, so it outlives the driver that started it.
            running?.Stop();
            // The server has a fixed loopback port, so only one can listen at a time.
            Server = running = GtoServer.Start("http://127.0.0.1:5080/", Path.Combine(DataDir, "server"));
        }

        /// <summary>
        /// Set only by StartServer. StopServer clears Server but leaves this field set.
        /// </summary>
        static GtoServer running;

        public void StopServer() { Server?.Stop(); Server = null; }

        /// <summary>Starts the app on its main thread, as the phone does.</summary>
        public void Start() => Ui(() =>
        {
            // Calling Start again makes a new MainActivity in the same process and data folder,
            // which acts as a restart of the app.
            Head = new MainActivity();
            Head.OnCreate();
        });

        /// <summary>Does what a person does, on the app's main thread.</summary>
        public static void Ui(Action action) => Device.InvokeOnMainThreadAsync(action).GetAwaiter().GetResult();

        public static T Ui<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func).GetAwaiter().GetResult();

        /// <summary>What the app printed: its dialogs, navigation and outside calls.</summary>
        public string Output => output.ToString();

        public NavigationPage Navigation => (NavigationPage)Head.Application.MainPage;

        public Page CurrentPage => Ui(() => Navigation.CurrentPage);

        /// <summary>
        /// The cast throws if the named element is of another type.
        /// </summary>
        public T Find<T>(string name) where T : Element => Ui(() => (T)Navigation.CurrentPage.FindByName(name));

        /// <summary>
        /// Depth first: each child comes before its own children. The enumeration is lazy, so
        /// callers consume it inside Ui.
        /// </summary>
        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        /// <summary>The page's elements and its title bar's.</summary>
        public static IEnumerable<Element> All(Page page)
        {
            var title = NavigationPage.GetTitleView(page);
            var own = Descendants(page);
            // The title view is walked separately, after the page's own elements.
            return title == null ? own : own.Concat(new[] { title }).Concat(Descendants(title));
        }

        /// <summary>A tap on the view, as a finger: its tap gestures, or its click.</summary>
        public static void Tap(View view)
        {
            // The recognizers are copied first, so a handler that changes them does not break the
            // loop.
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
            // A button that also has tap gestures gets both the taps and the click.
            if (view is Button button) button.SendClicked();
        }

        /// <summary>Taps the view (title-bar icon or frame) whose tap runs this command.</summary>
        public static void TapCommand(Page page, System.Windows.Input.ICommand command) => Ui(() =>
            Tap(All(page).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == command))));

        /// <summary>The reference popup: typed, then OK; done when it has closed.</summary>
        public static async Task Reference(string text)
        {
            // Waits until the popup is on top of the stack, not merely somewhere in it.
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is Views.PopUps.EnterReferenceView);
            Ui(() =>
            {
                var popup = PopupNavigation.Instance.PopupStack.Last();
                popup.FindByName<UserControls.EntryCellView>("entry").Text = text;
                Descendants(popup).OfType<Button>().First(b => b.AutomationId == "AutoID_Popup_Ok_btn").SendClicked();
            });
            // Done only when no reference popup is left anywhere in the stack.
            await Until(() => !PopupNavigation.Instance.PopupStack.OfType<Views.PopUps.EnterReferenceView>().Any());
        }

        public T FindByAutomationId<T>(string automationId) where T : Element
            => Ui(() => Descendants(Navigation.CurrentPage).OfType<T>().First(e => e.AutomationId == automationId));

        public void Answer(params string[] answers)
        {
            // Answers are used in the order given.
            foreach (var answer in answers) Page.QueuedAnswers.Enqueue(answer);
        }

        /// <summary>
        /// The condition runs on the main thread every 50 ms and is always checked at least once.
        /// An exception it throws ends the wait at once instead of being retried.
        /// </summary>
        public static async Task Until(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Ui(condition))
            {
                // The deadline is checked only after a false result, so a condition that turns
                // true late still passes.
                if (DateTime.UtcNow > end) throw new TimeoutException("The app did not get there in time.");
                await Task.Delay(50);
            }
        }

        public async Task<T> WaitFor<T>(int seconds = 60) where T : Page
        {
            await Until(() => CurrentPage is T, seconds);
            return (T)CurrentPage;
        }

        /// <summary>From the logon page: the Local endpoint (seven taps on the logo), user and password, log on.</summary>
        public async Task LogOn(string user = "engineer", string password = "Engineer#1", bool remember = true, params string[] answers)
        {
            var logon = await Type(user, password, remember);
            // Answers are queued just before the tap, after the typing is done.
            Answer(answers);
            Ui(() => logon.FindByName<Button>("logonButton").SendClicked());
        }

        /// <summary>On the logon page: the Local endpoint (seven taps on the logo), user and password typed.</summary>
        public async Task<Views.Logon.Logon> Type(string user, string password, bool remember = true)
        {
            var logon = await WaitFor<Views.Logon.Logon>();
            // Index 1 is selected below, so the list needs at least two items first.
            await Until(() => logon.FindByName<Picker>("endpoint").ItemsSource?.Count > 1);
            // The page reads the logon data twice (when built and when shown); what is typed before the second read
            // ends is undone, so it is typed again until it stays, as a person would.
            var endpoint = logon.FindByName<Picker>("endpoint");
            var username = logon.FindByName<Entry>("username");
            var secret = logon.FindByName<Entry>("password");
            var rememberPassword = logon.FindByName<Switch>("rememberPassword");
            var logo = logon.FindByName<Label>("logo");
            do
            {
                Ui(() =>
                {
                    // The seven taps happen only while the picker is hidden, so later passes of
                    // the loop leave it shown.
                    if (!endpoint.IsVisible) for (var i = 0; i < 7; i++) ((TapGestureRecognizer)logo.GestureRecognizers[0]).SendTapped(logo);
                    endpoint.SelectedIndex = 1;
                    username.Text = user;
                    secret.Text = password;
                    rememberPassword.IsToggled = remember;
                });
                // Gives the page's second read time to happen before the values are checked.
                await Task.Delay(200);
            }
            while (!Ui(() => endpoint.IsVisible && endpoint.SelectedIndex == 1 && username.Text == user && secret.Text == password && rememberPassword.IsToggled == remember));
            return logon;
        }

        /// <summary>Skips the introduction once it has read the logon data (its button then shows its text): read later, it would undo what is typed on the logon page.</summary>
        public async Task SkipIntroduction()
        {
            // A null Text means the introduction has not yet read the logon data.
            await Until(() => FindByAutomationId<Button>("AutoID_SkipBtn").Text != null);
            Ui(() => FindByAutomationId<Button>("AutoID_SkipBtn").SendClicked());
        }

        /// <summary>A started app, logged on through the Logon page and showing the landing page.</summary>
        public static async Task<AppDriver> LoggedOn(string user = "engineer", string password = "Engineer#1")
        {
            var app = new AppDriver();
            try
            {
                app.Start();
                await app.SkipIntroduction();
                await app.LogOn(user, password, answers: "OK");
                await app.WaitFor<Views.Logon.LandingView>();
                return app;
            }
            catch (TimeoutException e)
            {
                var printed = app.Output;
                app.Dispose();
                throw new TimeoutException(e.Message + " It printed:\n" + printed, e);
            }
        }

        /// <summary>Taps the button of that x:Name on the page on top.</summary>
        public void Tap(string name) => Ui(() => ((Button)Navigation.CurrentPage.FindByName(name)).SendClicked());

        /// <summary>Ends the test; an exception that nothing in the app caught fails it, as it would crash the phone's app.</summary>
        /// The data folders stay until the test run ends, as work the app started may still be writing to them.
        public void Dispose()
        {
            // The pause lets work the app has started finish and print. The empty Ui round trip
            // then waits for what was already queued to the main thread.
            Task.Delay(200).Wait();
            Ui(() => { });
            // The console is given back before the output is searched, so nothing more is added to
            // it.
            Console.SetOut(console);
            var crash = Output.IndexOf("[crash]", StringComparison.Ordinal);
            // The server is stopped before a crash is thrown, so that a crash does not leave it
            // running.
            StopServer();
            var dataDir = DataDir;
            // Deleting waits until the process exits. Files still in use only leave the folder
            // behind. Each driver adds one handler.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(dataDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { } };
            // Throwing from Dispose fails the test. The message holds everything from the first
            // "[crash]" to the end.
            if (crash >= 0) throw new InvalidOperationException("The app crashed: " + Output.Substring(crash));
        }
    }
}
