/*
 * A tappable image that shows a three-state answer: unanswered (null), yes or no. The bindable
 * Value property drives the picture through its change callback, which passes the new value to the
 * private one-argument SetValue to pick one of three shared images. Each tap steps Value through
 * the cycle unless IsReadOnly is true.
 */
using Plugin.Badge.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucCheckboxNA : Image
    {
        /// <summary>
        /// Loaded once and shared by every instance of the control.
        /// </summary>
        private static ImageSource NA = MimeRel.Resources.ImageUtils.GetImage("na.png");
        private static ImageSource CHECK = MimeRel.Resources.ImageUtils.GetImage("check.png");
        private static ImageSource UNCHECK = MimeRel.Resources.ImageUtils.GetImage("uncheck.png");

        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(bool?),
            typeof(ucCheckboxNA), default(bool?),
            propertyChanged: (b, o, n) =>
            {
                var control = b as ucCheckboxNA;
                if (control == null) return;
                // Both branches only swap Source through the private overload; they never write
                // ValueProperty again, so no change loop arises.
                if (n == null) {
                    control.SetValue(null);
                } else {
                    control.SetValue(n as bool?);
                }
            });

        public bool? Value
        {
            get => (bool?)GetValue(ValueProperty);
            set
            {
                // An equal value is ignored, so no extra OnPropertyChanged is raised.
                if (Value == value) return;
                SetValue(ValueProperty, value);
                OnPropertyChanged();
            }
        }


        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool),
            typeof(ucCheckboxNA), default(bool));


        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set
            {
                if (IsReadOnly == value) return;
                SetValue(IsReadOnlyProperty, value);
                OnPropertyChanged();
            }
        }

        public ucCheckboxNA()
        {
            InitializeComponent();
            // Matches the default null Value, for which the change callback does not run.
            Source = NA;
        }

        /// <summary>
        /// Shows the image of the value: unanswered (null), yes or no.
        /// </summary>
        private void SetValue(bool? v)
        {
            // null gives NA, true gives CHECK and false gives UNCHECK.
            Source = v == null ? NA : v.Value ? CHECK : UNCHECK;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Each tap moves null to true, true to false and false back to null; a read-only
            // control ignores taps.
            if (!IsReadOnly)
            {
                if (!Value.HasValue)
                    Value = true;
                else if (Value == true)
                    Value = false;
                else if (Value == false)
                    Value = null;
            }
        }
    }
}
