namespace MimeRel.Utils.SFListView
{
    /// <summary>
    /// The list types live in MimeRel.Utils (VBListView, VBViewCell); the platform renderers
    /// also import this namespace, which holds nothing else.
    /// </summary>
    internal static class SFListViewNamespace
    {
    }
}
