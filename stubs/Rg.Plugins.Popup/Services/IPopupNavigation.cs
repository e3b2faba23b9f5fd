// Stand-in for Rg.Plugins.Popup's IPopupNavigation (the Rg.Plugins.Popup package is not served here).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        /// <summary>Popups on screen, bottom first; the last one is the one the user sees.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        /// <summary>Raised after a popup was shown.</summary>
        event EventHandler<PopupNavigationEventArgs> Pushed;

        /// <summary>Raised after a popup was closed.</summary>
        event EventHandler<PopupNavigationEventArgs> Popped;

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}
