using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// Keeps every bottom tab label visible; resolved to the platform effect exported as
    /// "NoShiftEffect" in the "MimeRel" resolution group.
    /// </summary>
    public class NoShiftEffect : RoutingEffect
    {
        public NoShiftEffect() : base("MimeRel.NoShiftEffect")
        {
        }
    }
}
