// Stands in for the phone's launcher and touch screen: starts the app from its MainLauncher
// activity, shows the visible page as text and carries out what a finger does on it
// (type, tap, row, pick, toggle, answer, tab, back, refresh, scan, push, wait, quit).
// Public so that tests drive the app through the same commands as a person at the keyboard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace MimeRel.Phone
{
    /// <summary>A command the screen cannot carry out (no such element, a dialog in the way...).</summary>
    public class ScreenException : Exception
    {
        public ScreenException(string message) : base(message) { }
    }

    /// <summary>
    /// The phone's screen. <see cref="Start"/> launches the app; <see cref="Run"/> carries out one
    /// command line and returns the screen afterwards; <see cref="Show"/> returns the screen.
    /// Commands that cannot be carried out throw <see cref="ScreenException"/>; exceptions from the
    /// app itself come out of PhoneHost as they are.
    /// </summary>
    public class Screen
    {
        public const string Commands =
            "type NAME TEXT | tap NAME-or-TEXT | row LIST N | pick NAME N | toggle NAME | answer BUTTON | tab N | back | "
            + "refresh LIST | scan FORMAT TEXT | push TITLE|BODY[|IMAGEURL] | wait SECONDS | quit";

        Thread loopThread;
        VisualElement focused;

        /// <summary>True once a "quit" command ran.</summary>
        public bool Quit { get; private set; }

        /// <summary>Notes from the last command (e.g. a scan the camera view did not take).</summary>
        public IReadOnlyList<string> Notes => notes;
        readonly List<string> notes = new List<string>();

        /// <summary>
        /// Taps the app's icon: the launcher starts the head's MainLauncher activity. Permission
        /// requests from then on show the system's "Allow ...?" dialog on this screen.
        /// </summary>
        public static Screen Start()
        {
            CrossPermissions.RequestHandler = AskPermission;
            PhoneHost.Launch(typeof(MimeRel.Droid.SplashActivity).Assembly);
            return new Screen();
        }

        /// <summary>A screen on the app that PhoneHost already runs.</summary>
        public Screen()
        {
        }

        // ---- the system's permission dialog ----

        static async Task<PermissionStatus> AskPermission(Permission permission)
        {
            string answer = await PhoneHost.ShowDialog(null, "Allow MimeRel to use the " + permission.ToString().ToLowerInvariant() + "?", "Deny", "Allow");
            return answer == "Allow" ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        // ---- showing ----

        /// <summary>The screen as text: the visible page, then any open dialog.</summary>
        public string Show()
        {
            string text = null;
            OnLoopQuietly(() => text = Render());
            return text;
        }

        /// <summary>The screen as text; call it on the main loop (e.g. from PhoneHost.Changed).</summary>
        public string Render()
        {
            var sb = new StringBuilder();
            Uri other = OtherApp();
            if (other != null)
            {
                sb.AppendLine("=== another app: " + other + " ===");
                sb.AppendLine("(back returns to MimeRel)");
                return sb.ToString();
            }
            if (AtHome())
            {
                sb.AppendLine("=== home screen ===");
                sb.AppendLine("[MimeRel]");
                return sb.ToString();
            }
            var page = PhoneHost.VisiblePage;
            if (page == null)
                sb.AppendLine("=== (nothing on screen) ===");
            else
                foreach (var line in new Snapshot(page).Lines)
                    sb.AppendLine(line);
            foreach (var dialog in PhoneHost.Dialogs)
            {
                sb.AppendLine("--- dialog" + (string.IsNullOrEmpty(dialog.Title) ? "" : ": " + dialog.Title) + " ---");
                if (!string.IsNullOrEmpty(dialog.Message))
                    sb.AppendLine(dialog.Message.Trim());
                sb.AppendLine(string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
            if (PhoneHost.SoftKeyboardVisible)
                sb.AppendLine("(keyboard)");
            return sb.ToString();
        }

        /// <summary>The element shown under NAME (x:Name, then text), or null.</summary>
        public Element Find(string name)
        {
            Element found = null;
            OnLoopQuietly(() =>
            {
                var page = PhoneHost.VisiblePage;
                if (page != null)
                    found = Match(new Snapshot(page), name, s => true)?.Element;
            });
            return found;
        }

        // PhoneHost keeps the app in front of MimeRel in a private field; without it, the last URI opened.
        static readonly FieldInfo otherAppField = typeof(PhoneHost).GetField("otherApp", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The URI of the other app in front of MimeRel, or null.</summary>
        static Uri OtherApp()
        {
            if (Application.Current == null || PhoneHost.IsAppInFocus)
                return null;
            if (otherAppField != null)
                return otherAppField.GetValue(null) as Uri;
            return PhoneHost.OpenedUris.LastOrDefault();
        }

        /// <summary>MimeRel went to the background (Back on its first page): the home screen shows.</summary>
        static bool AtHome() => Application.Current != null && !PhoneHost.IsAppInFocus && OtherApp() == null;

        // ---- running commands ----

        /// <summary>Carries out one command line and returns the screen afterwards.</summary>
        public string Run(string commandLine)
        {
            notes.Clear();
            string line = (commandLine ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return Show();
            string verb = Word(ref line).ToLowerInvariant();
            switch (verb)
            {
                case "type": TypeText(line); break;
                case "tap": Tap(line); break;
                case "row": Row(line); break;
                case "pick": Pick(line); break;
                case "toggle": Toggle(line); break;
                case "answer": Answer(line); break;
                case "tab": Tab(line); break;
                case "back": PhoneHost.Back(); PhoneHost.PumpUntilIdle(); break;
                case "refresh": Refresh(line); break;
                case "scan": Scan(line); break;
                case "push": Push(line); break;
                case "wait": Wait(line); break;
                case "quit": Quit = true; return "";
                default: throw new ScreenException("unknown command \"" + verb + "\"; commands: " + Commands);
            }
            string screen = Show();
            return notes.Count == 0 ? screen : string.Join(Environment.NewLine, notes) + Environment.NewLine + screen;
        }

        // Everything that touches the UI runs on the main loop; PhoneHost pumps until idle after it.
        void OnLoop(Action action)
        {
            PhoneHost.Invoke(() =>
            {
                loopThread = Thread.CurrentThread;
                action();
            });
        }

        // Reading the screen must not run the app's pending work when already on the loop.
        void OnLoopQuietly(Action action)
        {
            if (loopThread == Thread.CurrentThread)
                action();
            else
                OnLoop(action);
        }

        T Take<T>(Func<Snapshot, T> read)
        {
            T result = default(T);
            OnLoopQuietly(() =>
            {
                var page = PhoneHost.VisiblePage ?? throw new ScreenException("nothing on screen");
                result = read(new Snapshot(page));
            });
            return result;
        }

        // A finger reaches the page only when no dialog or other app covers it.
        void Touchable()
        {
            if (OtherApp() is Uri other)
                throw new ScreenException("another app is in front (" + other + "); \"back\" returns to MimeRel");
            if (AtHome())
                throw new ScreenException("MimeRel is in the background; \"tap MimeRel\" brings it back");
            if (PhoneHost.Dialogs.Count > 0)
                throw new ScreenException("a dialog is open; \"answer\" it first");
        }

        // ---- matching names and texts ----

        /// <summary>
        /// The first visible spot called <paramref name="key"/>: x:Name first, then the text it
        /// shows, then text containing it (case-insensitive). "LIST/N/NAME" looks in row N only.
        /// Among equal matches the first that <paramref name="usable"/> accepts wins.
        /// </summary>
        internal static Spot Match(Snapshot snap, string key, Func<Spot, bool> usable)
        {
            key = Unquote(key);
            IEnumerable<Spot> spots = snap.Spots;
            var path = key.Split('/');
            if (path.Length == 3 && int.TryParse(path[1], out int row))
            {
                spots = spots.Where(s => s.Row == row && Same(s.ListName, path[0]));
                key = path[2];
            }
            // Pictures are shown and matched by their name without ".png".
            key = Snapshot.WithoutExtension(key);
            var list = spots.ToList();
            var ranks = new Func<Spot, bool>[]
            {
                s => Same(s.Name, key),
                s => Same(s.Text, key),
                s => s.Text != null && key.Length > 0 && s.Text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0,
            };
            Spot any = null;
            foreach (var rank in ranks)
            {
                foreach (var spot in list.Where(rank))
                {
                    if (usable(spot))
                        return spot;
                    any ??= spot;
                }
            }
            return any;
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        Spot Need(Snapshot snap, string key, Func<Spot, bool> usable, string what)
        {
            if (Unquote(key).Length == 0)
                throw new ScreenException("missing NAME (" + what + ")");
            var spot = Match(snap, key, usable);
            if (spot == null)
                throw new ScreenException("no \"" + Unquote(key) + "\" on the screen");
            if (!usable(spot))
                throw new ScreenException("\"" + Unquote(key) + "\" is not " + what);
            return spot;
        }

        static string Word(ref string rest)
        {
            rest = rest.TrimStart();
            string word;
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                if (end < 0)
                    end = rest.Length;
                word = rest.Substring(1, end - 1);
                rest = end + 1 < rest.Length ? rest.Substring(end + 1) : "";
            }
            else
            {
                int end = rest.IndexOf(' ');
                word = end < 0 ? rest : rest.Substring(0, end);
                rest = end < 0 ? "" : rest.Substring(end + 1);
            }
            return word;
        }

        static string Unquote(string s)
        {
            s = (s ?? "").Trim();
            return s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;
        }

        static bool Enabled(Element e) => !(e is VisualElement v) || v.IsEnabled;

        static string Called(Spot s) => s.Name ?? (string.IsNullOrEmpty(s.Text) ? s.Element.GetType().Name : "\"" + s.Text + "\"");

        // ---- taps ----

        static Type xamEffectsCommands;
        static bool xamEffectsLooked;

        /// <summary>The command a XamEffects Commands.SetTap gave the view, if any.</summary>
        static ICommand XamEffectsTap(Element e)
        {
            if (!xamEffectsLooked)
            {
                xamEffectsLooked = true;
                xamEffectsCommands = Type.GetType("XamEffects.Commands, XamEffects");
            }
            if (xamEffectsCommands == null || !(e is BindableObject b))
                return null;
            var get = xamEffectsCommands.GetMethod("GetTap", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(BindableObject) }, null);
            if (get != null)
                return get.Invoke(null, new object[] { b }) as ICommand;
            if (xamEffectsCommands.GetField("TapProperty", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is BindableProperty property)
                return b.GetValue(property) as ICommand;
            return null;
        }

        internal static bool HasTap(Element e) =>
            e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || XamEffectsTap(e) != null;

        /// <summary>What a tap on the spot does: the element's own action, else its nearest
        /// tappable parent's, else the list row it is in; null if nothing reacts.</summary>
        Action TapAction(Spot spot)
        {
            if (spot.Element is PopupPage popup && spot.Name == "background")
                return () => OnLoop(() => popup.SendBackgroundClick());
            for (Element e = spot.Element; e != null && !(e is Page); e = e.Parent)
            {
                Element target = e;
                switch (e)
                {
                    case ToolbarItem item:
                        return () =>
                        {
                            if (!item.IsEnabled)
                                throw new ScreenException(Called(spot) + " is disabled");
                            OnLoop(((IMenuItemController)item).Activate);
                        };
                    case Button _:
                    case ImageButton _:
                        return () =>
                        {
                            Usable(target, spot);
                            var button = (IButtonController)target;
                            OnLoop(button.SendPressed);
                            OnLoop(() =>
                            {
                                button.SendReleased();
                                button.SendClicked();
                            });
                        };
                    case CheckBox _:
                    case Switch _:
                        return () => Flip(target, spot);
                    case InputView input:
                        return () =>
                        {
                            Usable(target, spot);
                            OnLoop(() => FocusOn(input));
                            // Tapping a search bar here also fires its search, as if the
                            // keyboard's search key were pressed. In Xamarin.Forms a SearchBar
                            // raises SearchButtonPressed only when that key is pressed, so a
                            // finger's tap on the bar just focuses it.
                            if (input is SearchBar search)
                                OnLoop(((ISearchBarController)search).OnSearchButtonPressed);
                        };
                    case Cell cell when spot.Row > 0 && cell == spot.Cell:
                        return () => TapRow(spot);
                }
                if (HasTap(e))
                {
                    return () =>
                    {
                        Usable(target, spot);
                        OnLoop(() =>
                        {
                            // A single tap fires the view's single-tap recognizers (the XamEffects tap
                            // command may be one of them); a bare XamEffects command runs by itself.
                            var taps = target is View view ? view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() : new List<TapGestureRecognizer>();
                            if (taps.Count > 0)
                            {
                                var single = taps.Where(t => t.NumberOfTapsRequired <= 1).ToList();
                                // When the view has only multi-tap recognizers, this one tap fires
                                // them all. In Xamarin.Forms a recognizer whose
                                // NumberOfTapsRequired is 2 or more fires only after that many
                                // taps.
                                foreach (var tap in single.Count > 0 ? single : taps)
                                    tap.SendTapped((View)target);
                                return;
                            }
                            var command = XamEffectsTap(target);
                            if (command != null && command.CanExecute(null))
                                command.Execute(null);
                        });
                    };
                }
            }
            return null;
        }

        static void Usable(Element e, Spot spot)
        {
            if (!Enabled(e))
                throw new ScreenException(Called(spot) + " is disabled");
        }

        void FocusOn(VisualElement element)
        {
            if (!element.IsFocused)
                element.Focus();
            if (!element.IsFocused)
            {
                // No renderer took the focus request: move the focus the way Android's view does.
                if (focused != null && focused != element && focused.IsFocused)
                    ((IElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }
            focused = element;
        }

        void Tap(string key)
        {
            if (AtHome())
            {
                // The app's icon: the launcher brings MimeRel back to the front.
                if (!Same(Unquote(key), "MimeRel"))
                    throw new ScreenException("the home screen only has MimeRel's icon");
                PhoneHost.Launch(typeof(MimeRel.Droid.SplashActivity).Assembly);
                return;
            }
            Touchable();
            Action action = null;
            Take(snap => Need(snap, key, s => (action = TapAction(s)) != null, "something to tap"));
            action();
        }

        // ---- typing ----

        void TypeText(string rest)
        {
            Touchable();
            string key = Word(ref rest);
            string text = rest;
            var spot = Take(snap => Need(snap, key, s => s.Element is InputView, "a text field"));
            var input = (InputView)spot.Element;
            Usable(input, spot);
            if (input.IsReadOnly)
                throw new ScreenException(Called(spot) + " is read-only");
            OnLoop(() =>
            {
                FocusOn(input);
                // The field is emptied before the first key here. An Android keyboard typing into
                // a focused field keeps the text already there and inserts the new keys at the
                // cursor.
                if (!string.IsNullOrEmpty(input.Text))
                    input.Text = "";
            });
            // One key at a time, as the keyboard sends them; the field keeps at most MaxLength.
            foreach (char c in text)
            {
                OnLoop(() =>
                {
                    string current = input.Text ?? "";
                    if (input.MaxLength >= 0 && current.Length >= input.MaxLength)
                        return;
                    input.Text = current + c;
                });
            }
        }

        // ---- lists ----

        Spot ListSpot(Snapshot snap, string key)
        {
            key = Unquote(key);
            if (key.Length == 0)
            {
                var lists = snap.Spots.Where(s => s.Element is ListView).ToList();
                if (lists.Count == 1)
                    return lists[0];
                throw new ScreenException(lists.Count == 0 ? "no list on the screen" : "which list?");
            }
            return Need(snap, key, s => s.Element is ListView, "a list");
        }

        void Row(string rest)
        {
            Touchable();
            var words = rest.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !int.TryParse(words[words.Length - 1], out int number))
                throw new ScreenException("row LIST N");
            string key = string.Join(" ", words.Take(words.Length - 1));
            var row = Take(snap =>
            {
                var list = ListSpot(snap, key);
                return snap.Spots.FirstOrDefault(s => s.Row == number && s.List == list.Element && s.Element == s.Cell)
                    ?? throw new ScreenException("list " + list.ListName + " has no row " + number);
            });
            TapRow(row);
        }

        void TapRow(Spot row)
        {
            var list = row.List;
            if (!list.IsEnabled)
                throw new ScreenException("list " + row.ListName + " is disabled");
            if (!row.Cell.IsEnabled)
                throw new ScreenException("row " + row.Row + " of " + row.ListName + " is disabled");
            var controller = (IListViewController)list;
            if (list.IsGroupingEnabled)
                OnLoop(() => controller.NotifyRowTapped(row.Group, row.Index, row.Cell));
            else
                OnLoop(() => controller.NotifyRowTapped(row.Index, row.Cell));
        }

        void Refresh(string key)
        {
            Touchable();
            var spot = Take(snap => ListSpot(snap, key));
            var list = (ListView)spot.Element;
            if (!list.IsPullToRefreshEnabled || !list.IsEnabled)
                throw new ScreenException("list " + spot.ListName + " cannot be pulled to refresh");
            if (list.IsRefreshing)
                throw new ScreenException("list " + spot.ListName + " is already refreshing");
            OnLoop(((IListViewController)list).SendRefreshing);
        }

        // ---- pickers and toggles ----

        void Pick(string rest)
        {
            Touchable();
            var words = rest.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
                throw new ScreenException("pick NAME N");
            string choice = words[words.Length - 1];
            string key = string.Join(" ", words.Take(words.Length - 1));
            var spot = Take(snap => Need(snap, key, s => s.Element is Picker || s.Element.GetType().Name == "SegmentedControl", "a picker"));
            Usable(spot.Element, spot);
            if (spot.Element is Picker picker)
            {
                var items = picker.Items.ToList();
                int index = int.TryParse(choice, out int n) ? n - 1 : items.FindIndex(i => Same(i, choice));
                if (index < 0 || index >= items.Count)
                    throw new ScreenException(Called(spot) + " has no option " + choice);
                OnLoop(() => picker.SelectedIndex = index);
            }
            else
            {
                if (!int.TryParse(choice, out int n))
                    throw new ScreenException("pick NAME N");
                var property = spot.Element.GetType().GetProperty("SelectedSegment");
                OnLoop(() => property.SetValue(spot.Element, n - 1));
            }
        }

        void Toggle(string key)
        {
            Touchable();
            Action tap = null;
            var spot = Take(snap => Need(snap, key, s => s.Element is Switch || s.Element is CheckBox || HasTap(s.Element) && (tap = TapAction(s)) != null, "a switch or check box"));
            if (spot.Element is Switch || spot.Element is CheckBox)
                Flip(spot.Element, spot);
            else
                tap();
        }

        void Flip(Element e, Spot spot)
        {
            Usable(e, spot);
            if (e is Switch toggle)
                OnLoop(() => toggle.IsToggled = !toggle.IsToggled);
            else if (e is CheckBox check)
                OnLoop(() => check.IsChecked = !check.IsChecked);
        }

        // ---- dialogs, tabs ----

        void Answer(string key)
        {
            key = Unquote(key);
            var dialogs = PhoneHost.Dialogs;
            if (dialogs.Count == 0)
                throw new ScreenException("no dialog is open");
            var dialog = dialogs[dialogs.Count - 1];
            var buttons = dialog.Buttons.ToList();
            string button = buttons.FirstOrDefault(b => Same(b, key))
                ?? (int.TryParse(key, out int n) && n >= 1 && n <= buttons.Count ? buttons[n - 1] : null)
                ?? buttons.FirstOrDefault(b => b != null && key.Length > 0 && b.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ScreenException("the dialog has no button \"" + key + "\"");
            dialog.Answer(button);
        }

        void Tab(string key)
        {
            Touchable();
            key = Unquote(key);
            var (tabs, index) = Take(snap =>
            {
                var tabbed = snap.Tabs ?? throw new ScreenException("no tabs on the screen");
                var pages = tabbed.Children.ToList();
                int i = int.TryParse(key, out int n) ? n - 1 : pages.FindIndex(p => Same(p.Title, key));
                if (i < 0 || i >= pages.Count)
                    throw new ScreenException("no tab " + key);
                return (tabbed, i);
            });
            OnLoop(() => tabs.CurrentPage = tabs.Children[index]);
        }

        // ---- camera, notifications, time ----

        void Scan(string rest)
        {
            string format = Word(ref rest);
            string text = rest;
            if (!Enum.TryParse(format, true, out ZXing.BarcodeFormat barcode))
                throw new ScreenException("unknown code format \"" + format + "\"; e.g. QR_CODE, PDF_417, DATA_MATRIX, CODE_128");
            if (OtherApp() is Uri other)
                throw new ScreenException("another app is in front (" + other + ")");
            var spot = Take(snap => snap.Spots.FirstOrDefault(s => s.Element is ZXing.Net.Mobile.Forms.ZXingScannerView))
                ?? throw new ScreenException("no camera view on the screen");
            var camera = (ZXing.Net.Mobile.Forms.ZXingScannerView)spot.Element;
            bool taken = false;
            OnLoop(() => taken = camera.RaiseScanResult(new ZXing.Result(text, null, null, barcode)));
            if (!taken)
                notes.Add("(the camera view did not take the " + barcode + " code)");
        }

        void Push(string rest)
        {
            var parts = rest.Split(new[] { '|' }, 3);
            if (parts.Length < 2)
                throw new ScreenException("push TITLE|BODY[|IMAGEURL]");
            string picture = parts.Length > 2 && parts[2].Trim().Length > 0 ? parts[2].Trim() : null;
            PhoneHost.Push(parts[0].Trim(), parts[1].Trim(), picture);
            PhoneHost.PumpUntilIdle();
        }

        void Wait(string rest)
        {
            if (!double.TryParse(rest.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
                throw new ScreenException("wait SECONDS");
            PhoneHost.Wait(TimeSpan.FromSeconds(seconds));
        }
    }
}
