/*
 * Lists useful phone numbers fetched through the API and lets the user dial one by tapping it.
 * Loading runs on construction and on pull-to-refresh: on success the results are saved to the
 * local database and shown sorted by name, and on failure the previously saved list is shown. A
 * tapped entry whose number holds several parts separated by " - " opens a picker before dialing.
 */
using System;
using MimeRel.Data.Api;
using System.Threading.Tasks;
using System.Linq;
using MimeRel.Localization;
using Xamarin.Forms;

namespace MimeRel.UI
{
    public partial class PhonesPage : ContentPage
    {
        /// <summary>
        /// Set by the first back press; every later press returns true, so the page ignores it.
        /// </summary>
        public bool oneTimeBack = false;

        protected override bool OnBackButtonPressed()
        {
            if (oneTimeBack == false)
            {
                oneTimeBack = true;
                return base.OnBackButtonPressed();
            } else
            {
                return true;
            }                      
        }

        public PhonesPage()
        {
            InitializeComponent();
            LoadPhones();
        }

        void LoadPhones()
        {
            ListPhones.IsRefreshing = true;
            MimeRel.Data.Api.ApiHelper.Instance.GetPhones(result =>
            {
                ListPhones.IsRefreshing = false;
                App.Database.SavePhones(result);
                // Sorting affects only the displayed list; the database receives the result in its
                // original order.
                ListPhones.ItemsSource = result.OrderBy(arg => arg.Name).ToList();
            }, () =>
            {
                ListPhones.IsRefreshing = false;
                ListPhones.ItemsSource = App.Database.GetPhones();
            });
        }

        void Handle_Refreshing(object sender, System.EventArgs e)
        {
            LoadPhones();
        }

        void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (ListPhones.SelectedItem != null)
            {
                var item = (MimeRel.Data.Model.UsefulPhone) ListPhones.SelectedItem;
                // Clearing the selection lets the same row be tapped again; the resulting second
                // ItemSelected event is skipped by the null check above.
                ListPhones.SelectedItem = null;
                var numbers = item.Number.Split(new[] {" - "}, StringSplitOptions.RemoveEmptyEntries);
                if (numbers.Length == 1)
                {
                    Device.OpenUri(new Uri("tel:" + item.Number));
                }
                else
                {
                    PickPhoneNumberAsync(numbers);
                }
            }
        }

        private async Task PickPhoneNumberAsync(string[] numbers)
        {
            string action = await DisplayActionSheet(AppResources.Llamar, AppResources.Cancelar, null, numbers).ConfigureAwait(true);
            // The sheet returns the cancel text or null when dismissed, so only a chosen number is
            // dialed.
            if (!string.IsNullOrEmpty(action) && action != AppResources.Cancelar)
            {
                DialPhoneNumber(action);
            }
        }

        private void DialPhoneNumber(string number)
        {
            Device.OpenUri(new Uri("tel:" + number));
        }
    }
}
