using System;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Resources;
using Galdevio.Mobile.GTO.Theme;
using Xamarin.Forms;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.UI
{
    // A plain application holding the app's resources as the app merges them: the theme first, then the app-wide styles.
    sealed class TestApp : Application
    {
        public TestApp()
        {
            // Theme keys such as PrimaryColor, read by the converter tests, come from this
            // dictionary.
            Resources.MergedDictionaries.Add(new GaldevioTheme());
            Resources.MergedDictionaries.Add(new AppStyles());
        }

        // Runs a test's steps on the app's main thread, where the app's bindings and awaits run.
        public static Task OnMainThread(Func<Task> steps)
        {
            // Carries the outcome back to xUnit. Without the catch, a failed assertion would end
            // on the main thread and this task would never complete.
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The result is set only after the last awaited step, so the test waits for all of
                // them.
                try { await steps(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }
    }

    // The UI tests share Application.Current, so they run one after another.
    [CollectionDefinition("UI")]
    public sealed class UICollection { }
}
