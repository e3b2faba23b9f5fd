// Stand-in for Rg.Plugins.Popup's PopupPage (the Rg.Plugins.Popup package is not served here):
// a ContentPage shown above the app by PopupNavigation instead of by the navigation stacks.
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        /// <summary>
        /// When true, a tap on the translucent area around the content closes the popup.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        /// <summary>
        /// Called by the platform (the phone) when the user taps outside the content. Closes the
        /// popup if CloseWhenBackgroundIsClicked; returns whether it did.
        /// </summary>
        public bool SendBackgroundClick()
        {
            if (!CloseWhenBackgroundIsClicked || !PopupNavigation.Instance.PopupStack.Contains(this))
                return false;
            PopupNavigation.Instance.RemovePageAsync(this);
            return true;
        }

        /// <summary>
        /// Not handled unless a popup overrides it, so the platform closes the popup on back
        /// (Page's own handling would pop a modal page of the app instead).
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
