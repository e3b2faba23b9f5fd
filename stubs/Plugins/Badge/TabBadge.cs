// Stand-in for Plugin.Badge.Abstractions (Xam.Plugins.Forms.Badge is not served here). The app
// only imports the namespace and uses none of its members, so this single empty placeholder type
// is all there is: it lets `using Plugin.Badge.Abstractions;` compile.
namespace Plugin.Badge.Abstractions
{
    public static class TabBadge
    {
    }
}
