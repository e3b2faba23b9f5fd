// Stand-in for Android.Graphics, Android.Text, Android.Net, and the namespaces the head imports
// without using anything from them (Android.Util, Android.Animation).
namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public override string ToString() => "#" + ((uint)ToArgb()).ToString("X8");
    }
}

namespace Android.Text
{
    /// <summary>The input type bits of a text field (android.text.InputType).</summary>
    [System.Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x1,
        ClassNumber = 0x2,
        ClassPhone = 0x3,
        TextVariationUri = 0x10,
        TextVariationEmailAddress = 0x20,
        NumberFlagDecimal = 0x2000,
        TextFlagCapSentences = 0x4000,
        TextFlagAutoCorrect = 0x8000,
        TextFlagAutoComplete = 0x10000,
        TextFlagNoSuggestions = 0x80000,
    }
}

namespace Android.Net
{
    /// <summary>A parsed URI reference (android.net.Uri).</summary>
    public sealed class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>The part before the first ':', or null for a relative reference.</summary>
        public string Scheme
        {
            get
            {
                var colon = text.IndexOf(':');
                return colon > 0 ? text.Substring(0, colon) : null;
            }
        }

        public override string ToString() => text;
    }
}

namespace Android.Util
{
    /// <summary>Placeholder: the head imports Android.Util but uses none of it.</summary>
    public static class Log
    {
    }
}

namespace Android.Animation
{
    /// <summary>Placeholder: the head imports Android.Animation but uses none of it.</summary>
    public class Animator
    {
    }
}
