/*
 * Sets the Android input type of the native search field to match the Forms keyboard chosen on an
 * extended search bar. It does this when the renderer gets its element and again whenever the
 * keyboard property changes. Both paths call the extension below, which maps the built-in
 * keyboards to fixed input-type flags and reads any other keyboard's flags through reflection.
 */
using Android.Content;
using Android.Text;
using System;
using MimeRel.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MimeRel.Droid
{
    public class ExtendedSearchBarRenderer : SearchBarRenderer
    {
        public ExtendedSearchBarRenderer(Context context) : base(context)
        {

        }
        /// <summary>
        /// Hides the base property with a cast, so a search bar that is not an ExtendedSearchBar
        /// makes every read of this property throw an invalid cast.
        /// </summary>
        new public ExtendedSearchBar Element
        {
            get
            {
                return (ExtendedSearchBar)base.Element;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            // The native control can still be null here, so the input type is only set once it
            // exists.
            if (Control != null)
            {
                Control.SetInputType(Element.Keyboard.ToInputType());
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only a change of the keyboard property updates the input type; every other property
            // is left to the base call above.
            if (e.PropertyName == ExtendedSearchBar.KeyboardProperty.PropertyName)
            {
                Control.SetInputType(Element.Keyboard.ToInputType());
            }
        }
    }
    public static class KeyboardExtensions
    {
        /// <summary>
        /// Built-in keyboards are compared in a fixed order and the first match wins; for example
        /// Keyboard.Chat gives ClassText with sentence capitals and suggestions turned off.
        /// </summary>
        public static InputTypes ToInputType(this Keyboard keyboard)
        {
            // Stays Null only when a custom keyboard's flags cannot be read.
            var result = InputTypes.Null;
            if (keyboard == Keyboard.Default)
            {
                result = InputTypes.ClassText;
            }
            else if (keyboard == Keyboard.Chat)
            {
                result = InputTypes.TextFlagNoSuggestions | InputTypes.TextFlagCapSentences | InputTypes.ClassText;
            }
            else if (keyboard == Keyboard.Email)
            {
                result = InputTypes.TextVariationEmailAddress | InputTypes.ClassText;
            }
            else if (keyboard == Keyboard.Numeric)
            {
                result = InputTypes.NumberFlagDecimal | InputTypes.ClassNumber;
            }
            else if (keyboard == Keyboard.Telephone)
            {
                result = InputTypes.ClassPhone;
            }
            else if (keyboard == Keyboard.Text)
            {
                result = InputTypes.TextFlagCapSentences | InputTypes.ClassText;
            }
            else if (keyboard == Keyboard.Url)
            {
                result = InputTypes.TextVariationUri | InputTypes.ClassText;
            }
            else
            {
                try {
                    // Custom keyboards built with Keyboard.Create keep their flags in a public
                    // Flags property, read here by reflection.
                    var flagsList = keyboard.GetType().GetProperty("Flags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    var flags = (KeyboardFlags)flagsList.GetValue(keyboard);

                    // Custom keyboards start as plain text and gain one Android flag per keyboard
                    // flag, so CapitalizeSentence plus Spellcheck gives ClassText |
                    // TextFlagCapSentences | TextFlagAutoCorrect.
                    result = InputTypes.ClassText;
                    if (flags.HasFlag(KeyboardFlags.CapitalizeSentence))
                        result |= InputTypes.TextFlagCapSentences;
                    if (flags.HasFlag(KeyboardFlags.Spellcheck))
                        result |= InputTypes.TextFlagAutoCorrect;
                    if (flags.HasFlag(KeyboardFlags.Suggestions))
                        result |= InputTypes.TextFlagAutoComplete;
                }
                catch
                {
                    // If the type has no public Flags property, the read above throws, and the
                    // result falls back to Null instead of failing the caller.
                    result = InputTypes.Null;
                }
            }
            return result;
        }
    }
}
