// Stand-in for Google.Android.Material: the floating action button, the bottom navigation bar a tabbed
// page shows its tabs on, and Material.Internal, which the head imports without using anything from it.
using System.Collections.Generic;
using global::Android.Content;
using global::Android.Views;

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : global::Android.Widget.ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public bool UseCompatPadding { get; set; }

        /// <summary>0: normal, 1: mini, -1: auto.</summary>
        public int Size { get; set; } = -1;
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public static class LabelVisibilityMode
    {
        public const int LabelVisibilityAuto = -1;
        public const int LabelVisibilitySelected = 0;
        public const int LabelVisibilityLabeled = 1;
        public const int LabelVisibilityUnlabeled = 2;
    }

    /// <summary>The bar of tabs at the bottom of a tabbed page; child 0 is its menu view.</summary>
    public class BottomNavigationView : ViewGroup
    {
        public BottomNavigationView(Context context) : base(context)
        {
            AddView(new BottomNavigationMenuView(context));
        }

        /// <summary>Which tab labels show; with Auto, more than 3 tabs show only the selected one's.</summary>
        public int LabelVisibilityMode { get; set; } = BottomNavigation.LabelVisibilityMode.LabelVisibilityAuto;

        internal BottomNavigationMenuView Menu => (BottomNavigationMenuView)GetChildAt(0);

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    /// <summary>Holds one item view per tab.</summary>
    public class BottomNavigationMenuView : ViewGroup
    {
        public BottomNavigationMenuView(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    /// <summary>One tab of the bar.</summary>
    public class BottomNavigationItemView : View
    {
        public BottomNavigationItemView(Context context) : base(context)
        {
        }

        public string Title { get; internal set; }

        public bool Checked { get; internal set; }

        /// <summary>Whether the label is drawn, from the bar's LabelVisibilityMode.</summary>
        public bool IsLabelVisible
        {
            get
            {
                var menu = ParentGroup;
                var bar = menu?.ParentGroup as BottomNavigationView;
                var mode = bar?.LabelVisibilityMode ?? LabelVisibilityMode.LabelVisibilityAuto;
                switch (mode)
                {
                    case LabelVisibilityMode.LabelVisibilityLabeled:
                        return true;
                    case LabelVisibilityMode.LabelVisibilityUnlabeled:
                        return false;
                    case LabelVisibilityMode.LabelVisibilitySelected:
                        return Checked;
                    default:
                        return menu.ChildCount <= 3 || Checked;
                }
            }
        }
    }
}

namespace Google.Android.Material.Internal
{
    /// <summary>Placeholder: the head imports Google.Android.Material.Internal but uses none of it.</summary>
    public static class ViewUtils
    {
    }
}
