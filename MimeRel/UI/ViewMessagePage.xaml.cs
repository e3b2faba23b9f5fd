/*
 * Shows a notification message in a popup whose bindings read the message, closing on a background
 * tap or the close handler, and swaps the popup for a modal full-screen image page when the
 * message names a local image.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Data.Model;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewMessagePage : PopupPage
    {
        public ViewMessagePage(VBNotifMessage message)
        {
            InitializeComponent();

            this.BindingContext = message;
            // Tapping outside the popup dismisses it without calling OnClose.
            this.CloseWhenBackgroundIsClicked = true;
        }

        public void OnClose(object sender, EventArgs eventArgs)
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// The picture opens full screen; the popup closes first, since it would stay above it.
        /// </summary>
        public async void OnImageTapped(object sender, EventArgs eventArgs)
        {
            var message = (VBNotifMessage)BindingContext;
            // A null or empty image name ignores the tap and leaves the popup open.
            if (string.IsNullOrEmpty(message.ImageLocalName))
                return;
            await PopupNavigation.Instance.PopAsync();
            var app = (App)Application.Current;
            await app.MainPage.Navigation.PushModalAsync(app.GetNavigationPage(new FullScreenImagePage(message.ImageLocalName)));
        }
    }
}
