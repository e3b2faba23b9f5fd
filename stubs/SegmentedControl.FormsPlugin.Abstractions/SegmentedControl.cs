// Stand-in for the SegmentedControl.FormsPlugin control (the package is not served here): a row of
// options of which one, SelectedSegment (index into Children), is selected; a platform draws it
// in TintColor and changes SelectedSegment when the user taps an option (while IsEnabled).
using System.Collections.Generic;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    public class SegmentedControl : View
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Blue);

        public static readonly BindableProperty SelectedSegmentProperty =
            BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0);

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }

        public int SelectedSegment
        {
            get { return (int)GetValue(SelectedSegmentProperty); }
            set { SetValue(SelectedSegmentProperty, value); }
        }

        public IList<SegmentedControlOption> Children { get; } = new List<SegmentedControlOption>();
    }
}
