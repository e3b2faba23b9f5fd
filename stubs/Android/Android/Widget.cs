// Stand-in for Android.Widget: the native controls the head's renderers create and configure.
using Android.Content;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>The id of the drawable last set with SetImageResource (0: none).</summary>
        public int ImageResourceId { get; private set; }

        public ScaleType CurrentScaleType { get; private set; } = ScaleType.FitCenter;

        public void SetImageResource(int resId)
        {
            ImageResourceId = resId;
        }

        public void SetScaleType(ScaleType scaleType)
        {
            CurrentScaleType = scaleType;
        }

        /// <summary>How the image is fitted into the view.</summary>
        public sealed class ScaleType
        {
            readonly string name;

            ScaleType(string name)
            {
                this.name = name;
            }

            public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");

            public override string ToString() => name;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class SearchView : View
    {
        public SearchView(Context context) : base(context)
        {
        }

        public InputTypes InputType { get; private set; } = InputTypes.ClassText;

        public void SetInputType(InputTypes inputType)
        {
            InputType = inputType;
        }
    }

    /// <summary>A scrolling list; its children are the row views its adapter made.</summary>
    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }
}
