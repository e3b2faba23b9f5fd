// Stand-in for Rg.Plugins.Popup's PopupNavigation (the Rg.Plugins.Popup package is not served here):
// keeps the popups in an in-memory stack and does what the platform layer would do on show/close
// (parents the page to the application, marks it platform-enabled, raises Appearing/Disappearing).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static IPopupNavigation instance = new PopupNavigationImpl();

        public static IPopupNavigation Instance
        {
            get { return instance; }
        }

        /// <summary>Drops every popup without raising events (a fresh start for tests).</summary>
        public static void Reset()
        {
            instance = new PopupNavigationImpl();
        }
    }

    class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly HashSet<PopupPage> parented = new HashSet<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { return stack.AsReadOnly(); }
        }

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        // A wrong call comes back as a faulted task, as from the platform's asynchronous calls;
        // what the pages' own Appearing/Disappearing handlers throw is not hidden in the task.
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                return Task.FromException(new ArgumentNullException(nameof(page)));
            if (stack.Contains(page))
                return Task.FromException(new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again"));

            if (page.Parent == null && Application.Current != null)
            {
                page.Parent = Application.Current;
                parented.Add(page);
            }
            stack.Add(page);
            SetPlatformEnabled(page, true);
            page.SendAppearing();
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.FromResult(true);
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                return Task.FromException(new InvalidOperationException("No Page in PopupStack"));
            return RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                return Task.FromException(new ArgumentNullException(nameof(page)));
            if (!stack.Contains(page))
                return Task.FromException(new InvalidOperationException("The page has not been pushed yet or has been removed already"));

            stack.Remove(page);
            page.SendDisappearing();
            SetPlatformEnabled(page, false);
            if (parented.Remove(page))
                page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.FromResult(true);
        }

        static void SetPlatformEnabled(Element element, bool enabled)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = enabled;
            foreach (Element child in ((IElementController)element).LogicalChildren)
                SetPlatformEnabled(child, enabled);
        }
    }
}
