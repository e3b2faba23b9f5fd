using Xamarin.Forms;

// The head's renderers, cell, effect and services, registered with Xamarin.Forms.
[assembly: ExportRenderer(typeof(MimeRel.Utils.FloatingActionButton), typeof(MimeRel.Droid.UI.FloatingActionButtonRenderer))]
[assembly: ExportRenderer(typeof(MimeRel.Utils.ExtendedSearchBar), typeof(MimeRel.Droid.ExtendedSearchBarRenderer))]
[assembly: ExportRenderer(typeof(MimeRel.Utils.VBListView), typeof(MimeRel.Droid.UI.VBListViewRenderer))]
[assembly: ExportCell(typeof(MimeRel.Utils.VBViewCell), typeof(MimeRel.Droid.UI.VBViewCellRenderer))]

// Resolves the shared RoutingEffect "MimeRel.NoShiftEffect".
[assembly: ResolutionGroupName("MimeRel")]
[assembly: ExportEffect(typeof(MimeRel.Droid.UI.NoShiftEffect), "NoShiftEffect")]

[assembly: Dependency(typeof(MimeRel.Droid.ExternalActions))]
[assembly: Dependency(typeof(MimeRel.Droid.Localize))]
[assembly: Dependency(typeof(MimeRel.Droid.UI.DroidKeyboardHelper))]
