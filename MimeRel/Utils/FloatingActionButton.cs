using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// A round floating button; the platform renderer draws Image (a drawable name) on a
    /// ButtonColor background and raises Clicked.
    /// </summary>
    public class FloatingActionButton : Button
    {
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(Color),
            typeof(FloatingActionButton), Color.Accent);

        public Color ButtonColor
        {
            get { return (Color)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }
    }
}
