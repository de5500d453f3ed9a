// Stands in for Rg.Plugins.Popup: a popup page is a page shown over the current one, kept on a real popup stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    public interface IPopupAnimation { }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public Animations.IPopupAnimation Animation { get; set; }

        // A tap on the dimmed background around the popup.
        public void SendBackgroundClick()
        {
            // Unlike the real PopupPage, no BackgroundClicked event is raised and no
            // OnBackgroundClicked override is consulted here, so only this property decides
            // whether the page closes.
            if (CloseWhenBackgroundIsClicked) PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new Stack();

        sealed class Stack : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToList(); } }

            /// <summary>
            /// Here animate is ignored and the returned task is already complete, whereas the real
            /// plugin draws the page on the platform and plays its Animation before the task
            /// finishes.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (stack)
                {
                    if (stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                    stack.Add(page);
                }
                page.Parent = Application.Current;
                Console.WriteLine($"[popup] {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"")}");
                ((IPageController)page).SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage top;
                lock (stack) top = stack.LastOrDefault();
                if (top == null) throw new IndexOutOfRangeException("No Page in PopupStack");
                return RemovePageAsync(top, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                foreach (var page in PopupStack.Reverse()) await RemovePageAsync(page, animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                // A page that is not on the stack is passed over quietly here, whereas the real
                // plugin throws InvalidOperationException for it.
                lock (stack) if (!stack.Remove(page)) return Task.CompletedTask;
                Console.WriteLine($"[popup] closed {page.GetType().Name}");
                ((IPageController)page).SendDisappearing();
                page.Parent = null;
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAllAsync(animate);
        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.RemovePageAsync(page, animate);
    }
}
