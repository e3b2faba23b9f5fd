// Stands in for the phone's display: what the visible page shows, written as text, and the
// elements on it that a finger can reach (with their x:Name, text and list row).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace MimeRel.Phone
{
    /// <summary>
    /// One element on the screen: the element, the name it has in its page or control (x:Name or
    /// field), the text it shows, and the list row it sits in (Row 0 = not in a list).
    /// </summary>
    public class Spot
    {
        /// <summary>
        /// Every element is recorded by name and text rather than drawn, so nothing shows its
        /// position, size or colour the way the phone's display would.
        /// </summary>
        public Element Element { get; internal set; }
        public string Name { get; internal set; }
        public string Text { get; internal set; }
        public ListView List { get; internal set; }
        public string ListName { get; internal set; }
        public int Row { get; internal set; }
        public int Group { get; internal set; }
        public int Index { get; internal set; }
        public Cell Cell { get; internal set; }
    }

    /// <summary>
    /// The screen at one moment: the chain of pages from the window's root to the visible page,
    /// its toolbar and tabs, every visible element in order, and the text the phone shows.
    /// </summary>
    internal class Snapshot
    {
        public Page Page;
        public List<Page> Chain = new List<Page>();
        public TabbedPage Tabs;
        public List<Spot> Spots = new List<Spot>();
        public List<string> Lines = new List<string>();

        readonly Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        readonly HashSet<object> scanned = new HashSet<object>(ReferenceEqualityComparer.Instance);
        int lists;

        public Snapshot(Page visible)
        {
            Page = visible;
            for (Element e = visible; e is Page p; e = e.Parent)
                Chain.Insert(0, p);
            foreach (var p in Chain)
                CollectNames(p);
            Tabs = Chain.OfType<TabbedPage>().LastOrDefault();

            Lines.Add(Header());
            var toolbar = Toolbar();
            if (toolbar.Count > 0)
                Lines.Add("toolbar: " + string.Join(" ", toolbar));
            if (Tabs != null)
                Lines.Add("tabs: " + string.Join("  ", Tabs.Children.Select((c, i) =>
                    (c == Tabs.CurrentPage ? "*" : "") + (i + 1) + " " + Clean(c.Title))));
            if (visible is ContentPage cp && cp.Content != null)
                Lines.AddRange(Render(cp.Content, null));
            // A popup's translucent surroundings close it when tapped.
            if (visible is PopupPage popup && popup.CloseWhenBackgroundIsClicked)
            {
                Spots.Add(new Spot { Element = popup, Name = "background", Text = "background" });
                Lines.Add("[background]");
            }
        }

        string Header()
        {
            // The navigation bar shows the title of the page the innermost NavigationPage holds.
            var nav = Chain.OfType<NavigationPage>().LastOrDefault();
            Page titled = nav != null ? nav.CurrentPage : Page;
            bool bar = nav != null && titled != null && NavigationPage.GetHasNavigationBar(titled);
            string title = bar ? Clean(titled.Title) : "";
            if (Page is PopupPage)
                title = "popup";
            return "=== " + (title.Length > 0 ? title + " | " : "") + Page.GetType().Name + " ===";
        }

        List<string> Toolbar()
        {
            var shown = new List<string>();
            foreach (var p in Chain)
            {
                foreach (var item in p.ToolbarItems)
                {
                    CollectNames(item);
                    string text = Clean(item.Text);
                    if (text.Length == 0)
                        text = SourceName(item.IconImageSource) ?? "";
                    string name = NameOf(item);
                    Spots.Add(new Spot { Element = item, Name = name, Text = text });
                    shown.Add("[" + Label(name, text) + (item.IsEnabled ? "" : " (disabled)") + "]");
                }
            }
            return shown;
        }

        // ---- names ----

        static FieldInfo scopeNames;

        void CollectNames(object o)
        {
            if (o == null || !scanned.Add(o))
                return;
            if (o is BindableObject b && NameScope.GetNameScope(b) is NameScope scope)
            {
                scopeNames ??= typeof(NameScope).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .FirstOrDefault(f => typeof(IDictionary<string, object>).IsAssignableFrom(f.FieldType));
                if (scopeNames?.GetValue(scope) is IDictionary<string, object> entries)
                    foreach (var entry in entries)
                        if (entry.Value != null && !names.ContainsKey(entry.Value))
                            names[entry.Value] = entry.Key;
            }
            // Pages and controls built in code keep their elements in fields.
            for (var t = o.GetType(); t != null && !IsForms(t.Assembly); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Element).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(object))
                        continue;
                    if (f.GetValue(o) is Element value && value != o && !names.ContainsKey(value))
                    {
                        string name = f.Name;
                        if (name.StartsWith("<"))
                        {
                            int end = name.IndexOf('>');
                            if (end < 2 || !name.EndsWith("k__BackingField"))
                                continue;
                            name = name.Substring(1, end - 1);
                        }
                        names[value] = name;
                    }
                }
            }
        }

        static bool IsForms(Assembly a) => a.GetName().Name.StartsWith("Xamarin.Forms");

        public string NameOf(object o) => o != null && names.TryGetValue(o, out var n) ? n : null;

        // ---- rendering ----

        class RowContext
        {
            public ListView List;
            public string ListName;
            public int Row, Group, Index;
            public Cell Cell;
        }

        Spot Add(Element e, string name, string text, RowContext row)
        {
            var spot = new Spot { Element = e, Name = name, Text = text };
            if (row != null)
            {
                spot.List = row.List;
                spot.ListName = row.ListName;
                spot.Row = row.Row;
                spot.Group = row.Group;
                spot.Index = row.Index;
                spot.Cell = row.Cell;
            }
            Spots.Add(spot);
            return spot;
        }

        List<string> Render(Element e, RowContext row)
        {
            var lines = new List<string>();
            if (e == null || e is VisualElement ve && !ve.IsVisible)
                return lines;
            CollectNames(e);
            string name = NameOf(e);
            string off = e is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            bool tappable = Screen.HasTap(e);

            switch (e)
            {
                case ListView list:
                    lines.AddRange(RenderList(list, name));
                    return lines;
                case Label label:
                {
                    string text = LabelText(label);
                    Add(e, name, text, row);
                    if (tappable)
                        lines.Add("[" + Label(name, text) + off + "]");
                    else if (text.Length > 0)
                        lines.Add(text);
                    return lines;
                }
                case InputView input when e is Entry || e is Editor || e is SearchBar:
                {
                    string kind = e is Entry ? "entry" : e is Editor ? "editor" : "search";
                    string placeholder = Clean(e is Entry en ? en.Placeholder : e is Editor ed ? ed.Placeholder : ((SearchBar)e).Placeholder);
                    string text = Clean(input.Text);
                    if (e is Entry pw && pw.IsPassword)
                        text = new string('*', text.Length);
                    Add(e, name, placeholder, row);
                    string label = name != null && placeholder.Length > 0 ? name + " \"" + placeholder + "\"" : name ?? "\"" + placeholder + "\"";
                    lines.Add("[" + kind + " " + label + ": " + text + "]" + off + (input.IsReadOnly ? " (read-only)" : ""));
                    return lines;
                }
                case Button button:
                {
                    string text = Clean(button.Text);
                    if (text.Length == 0)
                        text = SourceName(button.ImageSource) ?? "";
                    Add(e, name, text, row);
                    lines.Add("[" + Label(name, text) + off + "]");
                    return lines;
                }
                case ImageButton imageButton:
                {
                    string text = SourceName(imageButton.Source) ?? "";
                    Add(e, name, text, row);
                    lines.Add("[" + Label(name, text) + off + "]");
                    return lines;
                }
                case CheckBox check:
                    Add(e, name, null, row);
                    lines.Add((check.IsChecked ? "[x]" : "[ ]") + (name != null ? " " + name : "") + off);
                    return lines;
                case Switch toggle:
                    Add(e, name, null, row);
                    lines.Add("[switch" + (name != null ? " " + name : "") + ": " + (toggle.IsToggled ? "on" : "off") + "]" + off);
                    return lines;
                // The options are printed on the picker's own line and numbered from 1. On the
                // phone, they appear only in the dialog that opens when the picker is tapped.
                case Picker picker:
                {
                    string title = Clean(picker.Title);
                    Add(e, name, title, row);
                    var items = picker.Items.ToList();
                    string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? Clean(items[picker.SelectedIndex]) : "";
                    lines.Add("[picker " + (name ?? "\"" + title + "\"") + ": " + selected + "]" + off
                        + "  options: " + string.Join(" | ", items.Select((it, i) => (i + 1) + " " + Clean(it))));
                    return lines;
                }
                case ActivityIndicator busy:
                    Add(e, name, null, row);
                    if (busy.IsRunning)
                        lines.Add("(busy" + (name != null ? " " + name : "") + ")");
                    return lines;
                // The line shows the scanner's state and the code formats it reads, where the
                // phone would show the camera preview. When no formats are set, it reads "any
                // code".
                case ZXing.Net.Mobile.Forms.ZXingScannerView camera:
                {
                    Add(e, name, null, row);
                    var formats = camera.Options?.PossibleFormats;
                    string reads = formats == null || formats.Count == 0 ? "any code" : string.Join(", ", formats);
                    lines.Add("[camera" + (name != null ? " " + name : "") + ": " + (camera.IsScanning && camera.IsAnalyzing ? "scanning " + reads : "paused") + "]");
                    return lines;
                }
                // The line shows the web view's address, or "html" for an HTML source, and never
                // the rendered page.
                case WebView web:
                {
                    string url = web.Source is UrlWebViewSource u ? u.Url : web.Source is HtmlWebViewSource ? "html" : "";
                    Add(e, name, url, row);
                    lines.Add("[web " + (name != null ? name + ": " : "") + url + "]");
                    return lines;
                }
                // An image is named by its picture file or glyph instead of being drawn. An image
                // with no such name shows nothing unless it can be tapped.
                case Image image:
                {
                    string text = SourceName(image.Source);
                    Add(e, name, text, row);
                    if (tappable)
                        lines.Add("[" + Label(name, text ?? "image") + off + "]");
                    else if (text != null)
                        lines.Add("<" + text + ">");
                    return lines;
                }
                // A box view draws nothing here, although on the phone it paints a coloured
                // rectangle.
                case BoxView _:
                    return lines;
            }

            if (e.GetType().Name == "SegmentedControl")
            {
                Add(e, name, null, row);
                lines.Add(RenderSegments(e, name) + off);
                return lines;
            }

            // Layouts, frames, scroll views and the project's own controls: their children.
            Add(e, name, null, row);
            var children = new List<string>();
            foreach (var child in ((IElementController)e).LogicalChildren)
                children.AddRange(Render(child, row));
            if (tappable)
                lines.Add("[" + (name != null ? name + ": " : "") + string.Join("  ", children) + off + "]");
            else if (e is StackLayout stack && stack.Orientation == StackOrientation.Horizontal && children.Count > 1)
                lines.Add(string.Join("  ", children));
            else
                lines.AddRange(children);
            return lines;
        }

        IEnumerable<string> RenderList(ListView list, string name)
        {
            lists++;
            string listName = name ?? "list" + lists;
            var lines = new List<string>();
            var spot = Add(list, listName, null, null);
            spot.ListName = listName;
            CollectNames(list);
            string state = (list.IsRefreshing ? " (refreshing)" : "") + (list.IsEnabled ? "" : " (disabled)");

            if (list.Header is View header)
                lines.AddRange(Render(header, null));

            ITemplatedItemsList<Cell> templated = list.TemplatedItems;
            int row = 0;
            var rows = new List<string>();
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var head = group.HeaderContent;
                    string heading = head != null ? string.Join("  ", RenderCell(head, null)) : "";
                    rows.Add("  -- " + heading + " --");
                    for (int i = 0; i < group.Count; i++)
                        rows.Add(RowLine(list, listName, ++row, g, i, group[i]));
                }
            }
            else
            {
                for (int i = 0; i < templated.Count; i++)
                    rows.Add(RowLine(list, listName, ++row, 0, i, templated[i]));
            }
            lines.Add("list " + listName + (row == 0 ? ": (empty)" : ":") + state);
            lines.AddRange(rows);

            if (list.Footer is View footer)
                lines.AddRange(Render(footer, null));
            return lines;
        }

        string RowLine(ListView list, string listName, int number, int group, int index, Cell cell)
        {
            var context = new RowContext { List = list, ListName = listName, Row = number, Group = group, Index = index, Cell = cell };
            Add(cell, NameOf(cell), null, context);
            bool selected = list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext);
            return (selected ? " >" : "  ") + number + ". " + string.Join(" | ", RenderCell(cell, context)) + (cell.IsEnabled ? "" : " (disabled)");
        }

        IEnumerable<string> RenderCell(Cell cell, RowContext row)
        {
            CollectNames(cell);
            switch (cell)
            {
                case ViewCell viewCell:
                    return Render(viewCell.View, row);
                case SwitchCell switchCell:
                    return new[] { "[switch " + Clean(switchCell.Text) + ": " + (switchCell.On ? "on" : "off") + "]" };
                case EntryCell entryCell:
                    return new[] { "[entry " + Clean(entryCell.Label) + ": " + Clean(entryCell.Text) + "]" };
                case TextCell textCell:
                    return new[] { Clean(textCell.Text), Clean(textCell.Detail) }.Where(s => s.Length > 0);
            }
            return new string[0];
        }

        static string RenderSegments(Element e, string name)
        {
            int selected = e.GetType().GetProperty("SelectedSegment")?.GetValue(e) is int s ? s : -1;
            var options = new List<string>();
            if (e.GetType().GetProperty("Children")?.GetValue(e) is IEnumerable children)
                foreach (var option in children)
                    options.Add(Clean(option?.GetType().GetProperty("Text")?.GetValue(option) as string));
            return "[segments" + (name != null ? " " + name : "") + ": "
                + string.Join(" | ", options.Select((o, i) => (i == selected ? "*" : "") + (i + 1) + " " + o)) + "]";
        }

        // ---- texts ----

        internal static string Label(string name, string text)
        {
            text = text ?? "";
            if (name == null)
                return text;
            if (text.Length == 0 || string.Equals(name, text, StringComparison.OrdinalIgnoreCase))
                return name;
            return name + ": " + text;
        }

        internal static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return Clean(string.Concat(label.FormattedText.Spans.Select(s => s.Text)));
            return Clean(label.Text);
        }

        /// <summary>
        /// Text that spans several lines is joined into one line with " / " between the lines. On
        /// the phone it would wrap onto separate lines.
        /// </summary>
        internal static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            return text.Replace("\r\n", "\n").Replace("\r", "\n").Trim().Replace("\n", " / ");
        }

        /// <summary>The name of the picture an image shows (a drawable, a file or an embedded
        /// resource), without its extension: "icon_phone" for icon_phone.png.</summary>
        internal static string SourceName(ImageSource source)
        {
            string file = null;
            switch (source)
            {
                case FileImageSource image:
                    file = image.File;
                    break;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return font.Glyph;
                case StreamImageSource stream:
                    // "Assembly.Folder.icon_name.png" -> "icon_name.png"
                    file = ResourceName(stream.Stream, 0);
                    var parts = file?.Split('.');
                    if (parts != null && parts.Length >= 2)
                        file = parts[parts.Length - 2] + "." + parts[parts.Length - 1];
                    break;
            }
            if (string.IsNullOrEmpty(file))
                return null;
            return WithoutExtension(System.IO.Path.GetFileName(file));
        }

        internal static string WithoutExtension(string name)
        {
            foreach (var extension in new[] { ".png", ".jpg", ".jpeg", ".gif", ".webp", ".svg" })
                if (name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    return name.Substring(0, name.Length - extension.Length);
            return name;
        }

        // ImageSource.FromResource keeps the resource's name in the closure that opens it.
        static string ResourceName(Delegate d, int depth)
        {
            if (d?.Target == null || depth > 3)
                return null;
            foreach (var f in d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = f.GetValue(d.Target);
                if (value is string s && s.Length > 0)
                    return s;
                if (value is Delegate inner && ResourceName(inner, depth + 1) is string found)
                    return found;
            }
            return null;
        }
    }
}
