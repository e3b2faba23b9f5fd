// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay (ZXing.Net.Mobile is not served here):
// the layer drawn over the camera view: shaded bands above and below a clear scan area crossed
// by a red guide line.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public ZXingDefaultOverlay()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var shade = Color.Black.MultiplyAlpha(0.7);
            Children.Add(new BoxView { Color = shade, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill }, 0, 0);
            Children.Add(new BoxView { Color = shade, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill }, 0, 2);
            Children.Add(new BoxView { Color = Color.Red, HeightRequest = 3, Opacity = 0.6, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center }, 0, 1);
        }
    }
}
