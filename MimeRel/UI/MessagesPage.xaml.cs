/*
 * Shows the stored notification messages in a list, marks each one as opened and saves it back as
 * it loads. While the page is visible, it reloads whenever the app sends "NewNotificationSaved".
 * It subscribes to that message on appearing and unsubscribes on disappearing. Tapping a row opens
 * that message in a popup.
 */
using MimeRel.Data.Model;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagesPage : ContentPage
    {
        public bool oneTimeBack = false;

        protected override bool OnBackButtonPressed()
        {
            // The first back press does the normal back navigation, and later presses return true,
            // so the back button does nothing.
            if (!oneTimeBack)
            {
                oneTimeBack = true;
                return base.OnBackButtonPressed();
            }

            
            return true;
        }

        public MessagesPage()
        {
            InitializeComponent();
            LoadData();

            NavigationPage.SetBackButtonTitle(this, "");
        }

        private void LoadData()
        {
            List<VBNotifMessage> notifs = App.Database.GetNotifMessages();
            foreach(var notif in notifs)
            {
                // Every message counts as read once this page loads.
                notif.Opened = true;
                App.Database.SaveNotification(notif);
            }
            ListMessages.ItemsSource = notifs;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This subscription lasts only while the page is on screen.
            MessagingCenter.Subscribe<App>(this, "NewNotificationSaved", (_) =>
            {
                LoadData();
            });
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App>(this, "NewNotificationSaved");
            base.OnDisappearing();
        }

        private void ListMessages_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (VBNotifMessage)ListMessages.SelectedItem;

            if (item != null)
            {

                Navigation.PushPopupAsync(new ViewMessagePage(item));
            }

            // Clearing the selection lets the same row be tapped again. It fires this handler once
            // more with null, which the check above skips.
            ListMessages.SelectedItem = null;
        }
    }
}
