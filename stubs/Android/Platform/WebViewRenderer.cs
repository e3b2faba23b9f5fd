// Stands in for Xamarin.Forms' Android WebViewRenderer: when the web view gets an address to load, the
// element hears Navigating (its handler may cancel the load) and, once the page is loaded, Navigated, as
// Android's WebViewClient reports them. The phone's screen shows the address, not the page itself.
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AContext = Android.Content.Context;

[assembly: ExportRenderer(typeof(WebView), typeof(WebViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : VisualElementRenderer<WebView>
    {
        public WebViewRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            var element = Element;
            var source = element?.Source as UrlWebViewSource;
            if (string.IsNullOrEmpty(source?.Url))
                return;
            var url = source.Url;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)element).SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            // The page loads after this call returns.
            PhoneHost.Post(() =>
            {
                if (Element == element && element.Source == source)
                    ((IWebViewController)element).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            });
        }
    }
}
