/*
 * Plays a help video in a web view, with a progress indicator shown until it loads. The
 * constructor asks the API for the video URL. On success the URL is cached in App.Database and
 * shown; on failure the cached URL is used, or an alert appears if none is cached. ShowVideo takes
 * the video id out of the URL and builds an embed URL. That URL becomes the only address the web
 * view may navigate to.
 */
using System;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using StackLayout = Xamarin.Forms.StackLayout;
using WebView = Xamarin.Forms.WebView;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        private const string YoutubeLinkRegex = @"(?:.+?)?(?:\/v\/|watch\/|\?v=|\&v=|youtu\.be\/|\/v=|^youtu\.be\/)([a-zA-Z0-9_-]{11})+";
        /// <summary>
        /// Group 1 captures an 11-character id of letters, digits, underscores or hyphens.
        /// </summary>
        private static Regex regexExtractId = new Regex(YoutubeLinkRegex, RegexOptions.Compiled);
        public bool oneTimeBack = false;

        /// <summary>
        /// Only the first press reaches the base handler; returning true afterwards swallows the
        /// rest, because the flag is never reset.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!oneTimeBack)
            {
                oneTimeBack = true;
                return base.OnBackButtonPressed();
            }
            return true;
        }

        public string url = "";

        public HelpPage()
        {
            InitializeComponent();
            LoadVideo();

        }

        void LoadVideo()
        {
            YoutubeWebView.IsVisible = false;
            ProgressIndicator.IsVisible = true;
            

            Data.Api.ApiHelper.Instance.GetYoutubeHelpUrl(result
                => {
                    App.Database.HelpVideoUrl = result;
                    ShowVideo(result);
                }, (() => {
                    if (!string.IsNullOrEmpty(App.Database.HelpVideoUrl))
                        ShowVideo(App.Database.HelpVideoUrl);
                    else {
                        DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.ErrorVideo, Localization.AppResources.Accept);
                    }
                }));
        }


        void ShowVideo(string youtubeUrl)
        {
            // UriBuilder turns the string into an absolute Uri, so ExtractVideoIdFromUri matches
            // the Uri's text form.
            var uri = new UriBuilder(youtubeUrl).Uri;
            var id = ExtractVideoIdFromUri(uri);

            if (id != null)
            {
                LoadVideo(id);
            }
            else
            {
                DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.ErrorVideo, Localization.AppResources.Accept);
            }
        }

        public string ExtractVideoIdFromUri(Uri uri)
        {
            // Any exception, or a failed match, gives null, which ShowVideo reports as a video
            // error.
            try
            {
                Match match = regexExtractId.Match(uri.ToString());
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            catch { }

            return null;
        }


        void LoadVideo(string id)
        {
            var embedUrl = "https://www.youtube.com/embed/" + id + "?autoplay=1&rel=0&playsinline=1&showinfo=0";
            // url is set before Source so that Handle_Navigating lets this initial load through.
            url = embedUrl;

            YoutubeWebView.Source = new UrlWebViewSource()
            {
                Url = embedUrl,
            };
        }

        void Handle_CloseClicked(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // This cancels links or redirects inside the player; until url is set, every
            // navigation other than to an empty URL is cancelled.
            if (e.Url != url)
            {
                e.Cancel = true;
            }
        }

        void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Only the first finished navigation swaps the indicator for the web view.
            if (ProgressIndicator.IsVisible)
            {
                ProgressIndicator.IsVisible = false;
                YoutubeWebView.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((App)Xamarin.Forms.Application.Current).SendInternalMessage("allowLandScapePortrait");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((App)Xamarin.Forms.Application.Current).SendInternalMessage("preventLandScape");
        }
    }
}
