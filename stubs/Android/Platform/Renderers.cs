// Stands in for Xamarin.Forms' Android renderers: the export attributes a head registers renderers and
// cells with, the renderer base classes its renderers derive from, platform effects and colour
// conversion. PhoneHost creates the registered renderer for each custom element a shown page holds.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    internal interface IElementRenderer
    {
        void SetElement(VisualElement element);

        void Detach();
    }

    /// <summary>The native view of an element; it follows the element's property changes and hosts its effects.</summary>
    public abstract class VisualElementRenderer<TElement> : AViewGroup, IElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        void IElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        // The element left the screen: the renderer stops following it.
        void IElementRenderer.Detach()
        {
            if (Element != null)
                Element.PropertyChanged -= OnElementPropertyChanged;
        }

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                ((IElementController)element).EffectControlProvider = this;
            }
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Lays out nothing in this stub, so child views keep no size or position, unlike
        /// Xamarin.Forms, whose renderer lays out its children here.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        internal virtual AView EffectControl => null;

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(EffectControl);
            }
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView EffectControl => Control;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Widget.SearchView>
    {
        public SearchBarRenderer(AContext context) : base(context)
        {
        }

        /// <summary>
        /// Only creates the native SearchView in this stub; the element's text, placeholder and
        /// search command are never copied to it, unlike Xamarin.Forms, which keeps them in step.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.SearchView(Context));
        }
    }

    /// <summary>Shows each row of the list (groups' header rows too) through its cell's registered renderer.</summary>
    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                ((ITemplatedItemsView<Cell>)e.OldElement).TemplatedItems.CollectionChanged -= OnItemsChanged;
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new global::Android.Widget.ListView(Context));
                ((ITemplatedItemsView<Cell>)e.NewElement).TemplatedItems.CollectionChanged += OnItemsChanged;
                UpdateRows();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName || e.PropertyName == ListView.IsGroupingEnabledProperty.PropertyName)
                UpdateRows();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateRows();

        /// <summary>
        /// Rebuilds every row as a child view of the list on each change in this stub, where
        /// Xamarin.Forms fills the native list through an adapter that makes rows as they scroll
        /// into view.
        /// </summary>
        void UpdateRows()
        {
            var list = Control;
            if (list == null || Element == null)
                return;
            list.RemoveAllViews();
            var items = ((ITemplatedItemsView<Cell>)Element).TemplatedItems;
            if (Element.IsGroupingEnabled)
            {
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    if (group.HeaderContent != null)
                        list.AddView(PhoneHost.GetCellView(group.HeaderContent, list));
                    foreach (var cell in group)
                        list.AddView(PhoneHost.GetCellView(cell, list));
                }
            }
            else
            {
                foreach (var cell in items)
                    list.AddView(PhoneHost.GetCellView(cell, list));
            }
        }
    }

    /// <summary>Makes the native row view of a cell.</summary>
    public class CellRenderer
    {
        public Cell Cell { get; private set; }

        public AView GetCell(Cell item, AView convertView, AViewGroup parent, AContext context)
        {
            Cell = item;
            return GetCellCore(item, convertView, parent, context);
        }

        /// <summary>
        /// Gives back the recycled view or an empty container in this stub, unlike Xamarin.Forms,
        /// whose base cell renderer builds a view showing the cell's text and detail.
        /// </summary>
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context)
        {
            return convertView ?? new LayoutView(context);
        }
    }

    /// <summary>
    /// Inherits the empty container from CellRenderer in this stub, so a ViewCell's View is never
    /// shown, unlike Xamarin.Forms, which renders the cell's View as the row.
    /// </summary>
    public class ViewCellRenderer : CellRenderer
    {
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color(Byte(self.R), Byte(self.G), Byte(self.B), Byte(self.A));
        }

        static byte Byte(double component) => (byte)(int)Math.Round(255 * component);
    }

    /// <summary>A plain container view.</summary>
    internal sealed class LayoutView : AViewGroup
    {
        internal LayoutView(AContext context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    /// <summary>A tabbed page: child 0 is its layout, whose child 0 shows the current page and child 1 is
    /// the bottom navigation bar, one item per tab.</summary>
    internal sealed class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        global::Google.Android.Material.BottomNavigation.BottomNavigationView bar;

        internal TabbedPageRenderer(AContext context) : base(context)
        {
        }

        internal global::Google.Android.Material.BottomNavigation.BottomNavigationView BottomNavigationView => bar;

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                e.OldElement.CurrentPageChanged -= OnTabsChanged;
                e.OldElement.PagesChanged -= OnTabsChanged;
            }
            if (e.NewElement == null)
                return;
            if (bar == null)
            {
                var layout = new LayoutView(Context);
                layout.AddView(new LayoutView(Context));
                bar = new global::Google.Android.Material.BottomNavigation.BottomNavigationView(Context);
                layout.AddView(bar);
                AddView(layout);
            }
            e.NewElement.CurrentPageChanged += OnTabsChanged;
            e.NewElement.PagesChanged += OnTabsChanged;
            UpdateTabs();
        }

        void OnTabsChanged(object sender, EventArgs e) => UpdateTabs();

        void UpdateTabs()
        {
            var menu = bar.Menu;
            menu.RemoveAllViews();
            foreach (var page in Element.Children)
            {
                menu.AddView(new global::Google.Android.Material.BottomNavigation.BottomNavigationItemView(Context)
                {
                    Title = page.Title,
                    Checked = page == Element.CurrentPage,
                });
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public abstract class ViewRenderer<TView, TControl> : Xamarin.Forms.Platform.Android.ViewRenderer<TView, TControl> where TView : View where TControl : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }
    }
}
