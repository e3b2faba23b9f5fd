/*
 * A Xamarin.Forms picker that holds an image name in a string bindable property, stored through
 * ImageProperty and read back by the Image accessor.
 */
using System;
using Xamarin.Forms;

namespace MimeRel.UI
{
    public class CustomPicker : Picker
    {

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set
            {
                // Compares ordinally and case-sensitively, so "a.png" replacing "A.png" is stored,
                // while an identical value returns without storing or raising a change
                // notification.
                if (!string.Equals(Image, value, StringComparison.Ordinal))
                {
                    SetValue(ImageProperty, value);
                    OnPropertyChanged("Image");
                }
            }
        }

        /// <summary>
        /// Starts as an empty string and binds one way.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create("Image", typeof(string),
                                    typeof(CustomPicker), string.Empty, BindingMode.OneWay);

    }
}
