// Stand-in for Android.Views (View, ViewGroup, Window) and Android.Views.InputMethods: the view tree
// the head's renderers and effect build and walk, focus and the soft keyboard.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        internal ViewGroup ParentGroup { get; set; }

        /// <summary>The token of the window this view is attached to (its activity's).</summary>
        public IBinder WindowToken => (Context as Android.App.Activity)?.Window.Token;

        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }

        public event EventHandler Click;

        /// <summary>A tap on the view: raises Click; true when a listener handled it.</summary>
        public bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        /// <summary>Moves the view above its siblings.</summary>
        public void BringToFront()
        {
            ParentGroup?.MoveToTop(this);
        }

        /// <summary>Gives up focus if this view has it.</summary>
        public virtual void ClearFocus()
        {
            PhoneHost.ClearFocus(this);
        }

        public void Layout(int l, int t, int r, int b)
        {
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            child.ParentGroup?.RemoveView(child);
            children.Add(child);
            child.ParentGroup = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.ParentGroup = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children)
                child.ParentGroup = null;
            children.Clear();
        }

        internal void MoveToTop(View child)
        {
            if (children.Remove(child))
                children.Add(child);
        }

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);
    }

    public sealed class Window
    {
        internal Window(Context context)
        {
            DecorView = new DecorView(context);
        }

        internal IBinder Token { get; } = new Binder();

        /// <summary>The top view of the window; clearing its focus clears the focused view's.</summary>
        public View DecorView { get; }
    }

    sealed class DecorView : ViewGroup
    {
        internal DecorView(Context context) : base(context)
        {
        }

        public override void ClearFocus()
        {
            PhoneHost.ClearFocus(null);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    /// <summary>The soft keyboard service (Context.GetSystemService(Context.InputMethodService)).</summary>
    public sealed class InputMethodManager
    {
        internal InputMethodManager()
        {
        }

        /// <summary>Hides the soft keyboard if it is shown for the window windowToken names; false
        /// otherwise (a null token names no window).</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return PhoneHost.HideSoftKeyboard(windowToken);
        }
    }
}
