// Stand-in for Xamarin.Forms on this machine: the text screen. It prints what the phone shows (page title,
// toolbar, numbered elements, list rows, popups, the open dialog) and carries out the person's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// The phone's screen as text. Commands, one a line: show, tap N|text, hold N|text, type N|placeholder text,
    /// pick N|title item, toggle N, date N dd/MM/yyyy, answer button-or-text, back, menu, wait text, quit.
    /// </summary>
    public sealed class TextScreen
    {
        public const string Help = "commands: show | tap N|text | hold N|text | type N|placeholder text | pick N|title item | toggle N | date N dd/MM/yyyy | answer button-or-text | back | menu | wait text | quit";

        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        static readonly TimeSpan Settle = TimeSpan.FromSeconds(10);
        static readonly TimeSpan UiTimeout = TimeSpan.FromSeconds(20);
        static readonly TimeSpan WaitLimit = TimeSpan.FromSeconds(60);

        readonly TextWriter _out;
        List<Target> _targets = new List<Target>();

        public TextScreen(TextWriter output)
        {
            _out = output ?? Console.Out;
            UiLoop.UnhandledException += e =>
            {
                Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                ScreenLayers.Notice("error", e.GetType().Name + ": " + e.Message);
            };
        }

        /// <summary>True after `quit`.</summary>
        public bool Ended { get; private set; }

        /// <summary>Runs the phone: creates the app on the UI thread, prints the screen, then one command a line until quit or end of input.</summary>
        public static int Run(Func<Application> createApp, TextReader input, TextWriter output)
        {
            var screen = new TextScreen(output);
            screen.Start(createApp);
            string line;
            while (!screen.Ended && (line = input.ReadLine()) != null)
                screen.Execute(line);
            return 0;
        }

        /// <summary>Creates and starts the app on the UI thread, waits for it to settle and prints the first screen.</summary>
        public string Start(Func<Application> createApp)
        {
            if (!Forms.IsInitialized) Forms.Init();
            ScreenLayers.Reset();
            UiLoop.Invoke(() =>
            {
                createApp().Load();
            });
            SettleScreen();
            return Print();
        }

        /// <summary>Carries out one command and prints the screen after it; returns what was printed.</summary>
        public string Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0) return "";
            _out.WriteLine("> " + line);
            int sp = line.IndexOf(' ');
            var cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            var arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            string note;
            try
            {
                switch (cmd)
                {
                    case "show": note = null; break;
                    case "tap": note = LookAgain(() => OnUi(() => Tap(arg)), arg); break;
                    case "hold": note = LookAgain(() => OnUi(() => Hold(arg)), arg); break;
                    case "type": note = OnUi(() => TypeText(arg)); break;
                    case "pick": note = OnUi(() => Pick(arg)); break;
                    case "toggle": note = OnUi(() => Toggle(arg)); break;
                    case "date": note = OnUi(() => PickDate(arg)); break;
                    case "answer": note = OnUi(() => Answer(arg)); break;
                    case "back": note = OnUi(Back); break;
                    case "menu": note = OnUi(Menu); break;
                    case "wait": return Wait(arg);
                    case "quit":
                    case "exit":
                        Ended = true;
                        return "";
                    default: note = "unknown command. " + Help; break;
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                note = "error: " + e.Message;
            }
            if (note != null) _out.WriteLine("(" + note + ")");
            SettleScreen();
            return Print();
        }

        /// <summary>Waits for the UI thread to go quiet and, as a person does, for a spinning popup (a loading screen) to close.</summary>
        static void SettleScreen()
        {
            var end = DateTime.UtcNow + Settle;
            UiLoop.WaitIdle(Quiet, Settle);
            while (DateTime.UtcNow < end && Spinning())
            {
                Thread.Sleep(100);
                UiLoop.WaitIdle(Quiet, Settle);
            }
        }

        /// <summary>What is not on the screen yet, a person looks for a moment (10 s at most): when the text shows, the screen is printed and the command tried again.</summary>
        string LookAgain(Func<string> command, string text)
        {
            string note = command();
            if (note == null || !note.StartsWith("nothing matches") || int.TryParse(text, out _) || !Shows(text, Settle)) return note;
            SettleScreen();
            Print();
            return command();
        }

        static bool Spinning()
        {
            try { return ScreenLayers.OpenDialogs.Count == 0 && ScreenLayers.OpenPopups.Any(p => p.Page.Descendants().OfType<ActivityIndicator>().Any(a => a.IsRunning)); }
            catch (InvalidOperationException) { return true; } // the tree changed while it was read
        }

        string OnUi(Func<string> action)
        {
            string result = null;
            bool done = false;
            var worker = new Thread(() => { result = UiLoop.Invoke(action); done = true; }) { IsBackground = true };
            worker.Start();
            if (!worker.Join(UiTimeout) || !done) return result ?? "the UI thread did not answer";
            return result;
        }

        /// <summary>Prints the current screen and returns it.</summary>
        public string Print()
        {
            var text = Render(takeNotices: true);
            _out.Write(text);
            _out.Flush();
            return text;
        }

        string Wait(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return Print();
            if (Shows(text, WaitLimit))
            {
                SettleScreen();
                return Print();
            }
            _out.WriteLine($"(not on the screen after {WaitLimit.TotalSeconds:0} s: {text})");
            return Print();
        }

        /// <summary>True as soon as the screen shows the text; false when it has not within the limit (or the screen ended).</summary>
        bool Shows(string text, TimeSpan limit)
        {
            var end = DateTime.UtcNow + limit;
            while (DateTime.UtcNow < end && !Ended)
            {
                if (Render(takeNotices: false).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) return true;
                Thread.Sleep(200);
            }
            return false;
        }

        // ---------------------------------------------------------------- rendering

        enum TargetKind { Element, Row, Toolbar, Tab }

        sealed class Target
        {
            public TargetKind Kind;
            public Element Element;
            public Element Owner;
            public int RowIndex;
            public string Label;
            public bool Interactive;
        }

        string Render(bool takeNotices)
        {
            string text = null;
            var worker = new Thread(() => text = UiLoop.Invoke(() =>
            {
                // Work off the UI thread may change the tree while it is read: read it again then.
                for (int i = 0; ; i++)
                {
                    try { return BuildScreen(takeNotices); }
                    catch (InvalidOperationException) when (i < 3) { }
                }
            })) { IsBackground = true };
            worker.Start();
            if (!worker.Join(UiTimeout)) return "(the UI thread is busy; the screen could not be read)\n";
            return text;
        }

        string BuildScreen(bool takeNotices)
        {
            var targets = new List<Target>();
            var sb = new StringBuilder();
            var app = Application.Current;
            var top = app?.TopVisiblePage();
            if (top == null) sb.AppendLine("== (no page) ==");
            else
            {
                bool modal = app.ModalStack.Count > 0;
                var chain = PageChain(top).ToList();
                var leaf = chain.Last();
                var titled = chain.Where((p, i) => !string.IsNullOrWhiteSpace(p.Title) && (p is TabbedPage || i == chain.Count - 1))
                    .Select(p => p.Title).Distinct().ToList();
                if (titled.Count == 0) titled = chain.Select(p => p.Title).Where(t => !string.IsNullOrWhiteSpace(t)).TakeLast(1).ToList();
                var title = titled.Count > 0 ? string.Join(" / ", titled) : leaf.GetType().Name;
                var flyout = chain.OfType<FlyoutPage>().FirstOrDefault();
                sb.Append("== ").Append(ScreenText.Readable(title));
                if (modal) sb.Append(" (modal)");
                if (flyout != null && flyout.IsPresented) sb.Append(" [menu open]");
                sb.AppendLine(" ==");

                var toolbar = chain.SelectMany(p => p.ToolbarItems).ToList();
                if (toolbar.Count > 0)
                {
                    sb.Append("toolbar:");
                    foreach (var t in toolbar)
                    {
                        var label = ScreenText.Readable(t.Text) is string s && s.Length > 0 ? s : t.IconImageSource?.Describe() ?? "item";
                        targets.Add(new Target { Kind = TargetKind.Toolbar, Element = t, Label = label, Interactive = true });
                        sb.Append($" [{targets.Count}] {label}{(t.IsEnabled ? "" : " (disabled)")}");
                    }
                    sb.AppendLine();
                }

                foreach (var tabbed in chain.OfType<TabbedPage>())
                {
                    sb.Append("tabs:");
                    foreach (var child in tabbed.Children)
                    {
                        var label = ScreenText.Readable(child.Title) ?? "tab";
                        targets.Add(new Target { Kind = TargetKind.Tab, Element = child, Owner = tabbed, Label = label, Interactive = true });
                        sb.Append($" [{targets.Count}] {label}{(child == tabbed.CurrentPage ? "*" : "")}");
                    }
                    sb.AppendLine();
                }

                WalkPageContent(leaf, 0, sb, targets);
            }

            foreach (var (popup, _) in ScreenLayers.OpenPopups)
            {
                sb.Append("-- popup");
                if (!string.IsNullOrWhiteSpace(popup.Title)) sb.Append(": ").Append(ScreenText.Readable(popup.Title));
                sb.AppendLine(" --");
                WalkPageContent(popup, 0, sb, targets);
            }

            var dialogs = ScreenLayers.OpenDialogs;
            if (dialogs.Count > 0)
            {
                var d = dialogs.Last();
                sb.Append("-- ").Append(d.Kind);
                if (!string.IsNullOrWhiteSpace(d.Title)) sb.Append(": ").Append(ScreenText.Readable(d.Title));
                sb.AppendLine(" --");
                if (!string.IsNullOrWhiteSpace(d.Message)) sb.Append("   ").AppendLine(ScreenText.Readable(d.Message));
                if (d.AcceptsText) sb.AppendLine($"   text{(d.Placeholder != null ? " \"" + d.Placeholder + "\"" : "")}: {d.Text}");
                sb.Append("   buttons:");
                foreach (var b in d.Buttons) sb.Append(" [").Append(ScreenText.Readable(b)).Append(']');
                sb.AppendLine();
            }

            var notices = takeNotices ? ScreenLayers.TakeNotices() : ScreenLayers.PeekNotices();
            foreach (var (kind, text) in notices) sb.Append(kind).Append(": ").AppendLine(ScreenText.Readable(text));

            if (takeNotices) _targets = targets;
            return sb.ToString();
        }

        /// <summary>The pages shown, from the outer one to the one whose content is on screen.</summary>
        static IEnumerable<Page> PageChain(Page page)
        {
            while (page != null)
            {
                yield return page;
                switch (page)
                {
                    case NavigationPage n: page = n.CurrentPage; break;
                    case FlyoutPage f: page = f.IsPresented ? f.Flyout : f.Detail; break;
                    case TabbedPage t: page = t.CurrentPage; break;
                    default: page = null; break;
                }
            }
        }

        void WalkPageContent(Page page, int indent, StringBuilder sb, List<Target> targets)
        {
            foreach (var child in page.LogicalChildren) Walk(child, indent, sb, targets);
        }

        static IEnumerable<Element> Children(Element e) => e is Layout l ? l.VisibleOrder : e.LogicalChildren;

        static bool Hidden(Element e) => e is VisualElement v && !v.IsVisible;

        void Line(StringBuilder sb, int indent, List<Target> targets, Target t, string text)
        {
            targets.Add(t);
            sb.Append(new string(' ', indent * 4)).Append('[').Append(targets.Count).Append("] ").AppendLine(text);
        }

        void Walk(Element e, int indent, StringBuilder sb, List<Target> targets)
        {
            if (e == null || Hidden(e) || e is Page) return;
            switch (e)
            {
                case ListView lv:
                    WalkList(lv, lv.Rows, indent, sb, targets);
                    return;
                case ItemsView iv:
                    WalkList(iv, iv.Rows, indent, sb, targets);
                    return;
            }
            var desc = Describe(e, out var label, out bool interactive);
            var hold = ScreenLayers.FindLongPress(e) != null;
            if (desc != null)
            {
                Line(sb, indent, targets, new Target { Kind = TargetKind.Element, Element = e, Label = label, Interactive = interactive },
                    desc + (hold ? " (hold)" : ""));
                if (!(e is Layout) && !(e is Cell)) return;
                indent++;
            }
            foreach (var c in Children(e)) Walk(c, indent, sb, targets);
        }

        void WalkList(Element list, ItemRows rows, int indent, StringBuilder sb, List<Target> targets)
        {
            var summary = $"list ({rows.Rows.Count} row{(rows.Rows.Count == 1 ? "" : "s")})";
            if (list is CarouselView cv) summary = $"carousel ({rows.Rows.Count} items, showing {cv.Position + 1})";
            Line(sb, indent, targets, new Target { Kind = TargetKind.Element, Element = list, Label = summary }, summary);
            var rowSet = new HashSet<Element>(rows.Rows.Select(r => r.Row));
            for (int i = 0; i < rows.Rows.Count; i++)
            {
                var row = rows.Rows[i].Row;
                if (Hidden(row)) continue;
                var texts = Texts(row).Where(t => t.Length > 0).ToList();
                var label = string.Join(" | ", texts);
                bool selected = IsSelected(list, rows.Rows[i].Item);
                Line(sb, indent + 1, targets, new Target { Kind = TargetKind.Row, Element = row, Owner = list, RowIndex = i, Label = label, Interactive = true },
                    "row" + (selected ? "*" : "") + ": " + label + (FindInSubtree(row, ScreenLayers.FindLongPress) != null ? " (hold)" : ""));
                WalkRowInside(row, indent + 2, sb, targets, isRoot: true);
            }
            foreach (var c in list.LogicalChildren)
                if (!rowSet.Contains(c)) Walk(c, indent + 1, sb, targets);
        }

        static bool IsSelected(Element list, object item)
        {
            switch (list)
            {
                case ListView lv: return item != null && Equals(lv.SelectedItem, item);
                case CarouselView cv: return item != null && Equals(cv.CurrentItem, item);
                case SelectableItemsView sv: return item != null && Equals(sv.SelectedItem, item);
                default: return false;
            }
        }

        /// <summary>Inside a row only what can be used gets a number; its texts are in the row line.</summary>
        void WalkRowInside(Element e, int indent, StringBuilder sb, List<Target> targets, bool isRoot)
        {
            if (e == null || Hidden(e)) return;
            if (e is ListView || e is ItemsView) { Walk(e, indent, sb, targets); return; }
            if (!isRoot && IsInteractive(e))
            {
                var desc = Describe(e, out var label, out _);
                if (desc == null) desc = "tappable " + Kind(e) + ": " + string.Join(" | ", Texts(e).Where(t => t.Length > 0));
                Line(sb, indent, targets, new Target { Kind = TargetKind.Element, Element = e, Label = label ?? string.Join(" | ", Texts(e)), Interactive = true },
                    desc + (ScreenLayers.FindLongPress(e) != null ? " (hold)" : ""));
                if (!(e is Layout)) return;
                indent++;
            }
            foreach (var c in Children(e)) WalkRowInside(c, indent, sb, targets, false);
        }

        static bool IsInteractive(Element e)
            => e is Button || e is InputView || e is Switch || e is CheckBox || e is Picker || e is DatePicker || HasTap(e);

        static bool HasTap(Element e)
            => ScreenLayers.FindTap(e) != null;

        static IEnumerable<string> Texts(Element e)
        {
            if (e == null || Hidden(e)) yield break;
            switch (e)
            {
                case Label l: yield return LabelText(l); yield break;
                case TextCell tc:
                    yield return ScreenText.Readable(tc.Text) ?? "";
                    yield return ScreenText.Readable(tc.Detail) ?? "";
                    yield break;
                case Button _:
                case InputView _:
                case Picker _:
                case DatePicker _:
                    yield break;
            }
            foreach (var c in Children(e))
                foreach (var t in Texts(c)) yield return t;
        }

        static string LabelText(Label l)
            => ScreenText.Readable(l.Text) ?? "";

        static string Kind(Element e)
        {
            switch (e)
            {
                case Editor _: return "editor";
                case Entry _: return "entry";
                case InputView _: return "field";
                case Button _: return "button";
                case Label _: return "label";
                case Switch _: return "switch";
                case CheckBox _: return "checkbox";
                case Picker _: return "picker";
                case DatePicker _: return "date";
                case Image _: return "image";
                case ProgressBar _: return "progress";
                case ActivityIndicator _: return "busy";
                case WebView _: return "web";
                case Frame _: return "frame";
                case StackLayout _: return "stack";
                case Grid _: return "grid";
                default: return e.GetType().Name.ToLowerInvariant();
            }
        }

        /// <summary>The line for an element, or null when it shows nothing of its own (plain containers).</summary>
        static string Describe(Element e, out string label, out bool interactive)
        {
            label = null;
            interactive = IsInteractive(e);
            string off = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Label l:
                    label = LabelText(l);
                    if (label.Length == 0 && !interactive) return null;
                    return (interactive ? "tappable label: " : "label: ") + label;
                case InputView iv:
                {
                    label = ScreenText.Readable(iv.Placeholder);
                    var value = iv.Text ?? "";
                    if (iv is Entry en && en.IsPassword) value = new string('*', value.Length);
                    var ro = iv.IsReadOnly ? " (read-only)" : "";
                    return $"{Kind(e)}{(label != null ? " \"" + label + "\"" : "")}: {ScreenText.Readable(value)}{ro}{off}";
                }
                case Button b:
                    label = ScreenText.Readable(b.Text);
                    if (string.IsNullOrEmpty(label)) label = b.ImageSource?.Describe() ?? "button";
                    return "button: " + label + off;
                case Switch s:
                    return "switch: " + (s.IsToggled ? "on" : "off") + off;
                case CheckBox c:
                    return "checkbox: " + (c.IsChecked ? "[x]" : "[ ]") + off;
                case Picker p:
                {
                    label = ScreenText.Readable(p.Title);
                    var sel = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? ScreenText.Readable(p.Items[p.SelectedIndex]) : "";
                    var opts = p.Items.Take(12).Select(ScreenText.Readable).ToList();
                    var more = p.Items.Count > 12 ? $" … ({p.Items.Count} items)" : "";
                    return $"picker{(label != null ? " \"" + label + "\"" : "")}: {(sel.Length > 0 ? sel : "(none)")}{off}  <{string.Join(" | ", opts)}{more}>";
                }
                case DatePicker d:
                    return "date: " + d.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + off;
                case Image img:
                    if (img.Source == null && !interactive) return null;
                    label = img.Source?.Describe() ?? "image";
                    return (interactive ? "tappable image: " : "image: ") + label;
                case ActivityIndicator a:
                    return a.IsRunning ? "busy…" : null;
                case ProgressBar pb:
                    return $"progress: {pb.Progress * 100:0}%";
                case WebView w:
                {
                    var src = w.Source is UrlWebViewSource u ? u.Url : w.Source is HtmlWebViewSource h ? h.Describe() : null;
                    if (src != null && src.Length > 400) src = src.Substring(0, 400) + "…";
                    return "web: " + src;
                }
                case BoxView _:
                    return null;
                default:
                    if (interactive)
                    {
                        label = string.Join(" | ", Texts(e).Where(t => t.Length > 0));
                        return $"tappable {Kind(e)}: {label}{off}";
                    }
                    return null;
            }
        }

        // ---------------------------------------------------------------- commands

        Target Resolve(string arg, Func<Target, bool> fits, out string rest)
        {
            rest = "";
            var targets = _targets;
            var parts = arg.Split(new[] { ' ' }, 2);
            if (parts.Length > 0 && int.TryParse(parts[0], out int n))
            {
                rest = parts.Length > 1 ? parts[1] : "";
                return n >= 1 && n <= targets.Count ? targets[n - 1] : null;
            }
            return null;
        }

        Target FindByText(string text, Func<Target, bool> fits = null)
        {
            var cands = _targets.Where(t => fits == null || fits(t)).ToList();
            bool Exact(Target t) => string.Equals(t.Label?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);
            bool Contains(Target t) => t.Label != null && t.Label.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
            return cands.FirstOrDefault(t => t.Interactive && Exact(t)) ?? cands.FirstOrDefault(Exact)
                ?? cands.FirstOrDefault(t => t.Interactive && Contains(t)) ?? cands.FirstOrDefault(Contains);
        }

        /// <summary>"N rest" or "label rest": the element by number, or the longest label that starts the argument.</summary>
        Target ResolveLabeled(string arg, Func<Target, bool> fits, out string rest)
        {
            var t = Resolve(arg, fits, out rest);
            if (t != null) return t;
            Target best = null;
            foreach (var c in _targets.Where(fits))
            {
                var label = c.Label;
                if (string.IsNullOrEmpty(label) || !arg.StartsWith(label, StringComparison.OrdinalIgnoreCase)) continue;
                if (arg.Length > label.Length && arg[label.Length] != ' ') continue;
                if (best == null || label.Length > best.Label.Length) best = c;
            }
            if (best != null) rest = arg.Substring(best.Label.Length).Trim();
            return best;
        }

        bool Alive(Target t)
        {
            // A target from the last printed screen must still be on the page tree (or a popup/toolbar/tab).
            for (Element e = t.Element; e != null; e = e.Parent)
                if (e is Application) return true;
            return ScreenLayers.OpenPopups.Any(p => IsUnder(t.Element, p.Page));
        }

        static bool IsUnder(Element e, Element root)
        {
            for (; e != null; e = e.Parent) if (e == root) return true;
            return false;
        }

        string Tap(string arg)
        {
            var t = Resolve(arg, _ => true, out _) ?? FindByText(arg);
            if (t == null) return "nothing matches: " + arg;
            if (!Alive(t)) return "that element is no longer on the screen: show to see the screen again";
            switch (t.Kind)
            {
                case TargetKind.Toolbar:
                    ((ToolbarItem)t.Element).Activate();
                    return null;
                case TargetKind.Tab:
                    ((TabbedPage)t.Owner).CurrentPage = (Page)t.Element;
                    return null;
                case TargetKind.Row:
                    return TapRow(t);
            }
            return TapElement(t.Element);
        }

        string TapRow(Target t)
        {
            var act = FindInSubtree(t.Element, e => IsInputControl(e) ? null : TapAction(e, ownOnly: true));
            if (act != null) { act(); return null; }
            return NotifyRow(t.Owner, t.RowIndex);
        }

        static string NotifyRow(Element list, int index)
        {
            switch (list)
            {
                case ListView lv: lv.NotifyRowTapped(index); return null;
                case ItemsView iv: iv.NotifyRowTapped(index); return null;
            }
            return "nothing happened";
        }

        static bool IsInputControl(Element e) => e is Button || e is InputView || e is Switch || e is CheckBox || e is Picker || e is DatePicker;

        /// <summary>Pre-order search of a subtree (outermost first) for an element that answers.</summary>
        static Action FindInSubtree(Element root, Func<Element, Action> find)
        {
            if (root == null || Hidden(root)) return null;
            var a = find(root);
            if (a != null) return a;
            foreach (var c in Children(root))
            {
                a = FindInSubtree(c, find);
                if (a != null) return a;
            }
            return null;
        }

        static Action TapAction(Element e, bool ownOnly)
        {
            if (e is VisualElement ve && (!ve.IsEnabled || ve.InputTransparent)) return null;
            switch (e)
            {
                case Button b: return b.SendClicked;
                case Switch s: return () => s.IsToggled = !s.IsToggled;
                case CheckBox c: return () => c.IsChecked = !c.IsChecked;
                case InputView iv: return () => iv.Focus();
                case Picker p: return () => p.Focus();
                case DatePicker d: return () => d.Focus();
            }
            return ScreenLayers.FindTap(e);
        }

        string TapElement(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                var act = TapAction(e, false);
                if (act != null) { act(); return null; }
                if (e.Parent is ListView lv) return NotifyRow(lv, lv.Rows.IndexOfRow(e));
                if (e.Parent is ItemsView iv && iv.Rows.IndexOfRow(e) >= 0) return NotifyRow(iv, iv.Rows.IndexOfRow(e));
                if (e is VisualElement ve && !ve.IsEnabled) return "it is disabled";
            }
            return "nothing happened";
        }

        string Hold(string arg)
        {
            var t = Resolve(arg, _ => true, out _) ?? FindByText(arg);
            if (t == null) return "nothing matches: " + arg;
            if (!Alive(t)) return "that element is no longer on the screen: show to see the screen again";
            Action act = t.Kind == TargetKind.Row ? FindInSubtree(t.Element, ScreenLayers.FindLongPress) : null;
            for (var e = t.Element; act == null && e != null && !(e is Page); e = e.Parent)
                act = ScreenLayers.FindLongPress(e);
            if (act == null) return "nothing answers a long press there";
            act();
            return null;
        }

        string TypeText(string arg)
        {
            var t = ResolveLabeled(arg, x => x.Element is InputView, out var rest);
            if (t == null || !(t.Element is InputView iv)) return "no field matches: " + arg;
            if (!Alive(t)) return "that field is no longer on the screen";
            if (!iv.IsEnabled || iv.IsReadOnly) return "the field does not take text";
            iv.SendTyped(rest);
            return null;
        }

        string Pick(string arg)
        {
            var t = ResolveLabeled(arg, x => x.Element is Picker, out var rest);
            if (t == null || !(t.Element is Picker p)) return "no picker matches: " + arg;
            if (!Alive(t)) return "that picker is no longer on the screen";
            if (!p.IsEnabled) return "the picker is disabled";
            var items = p.Items.Select(ScreenText.Readable).ToList();
            int i = items.FindIndex(x => string.Equals(x, rest, StringComparison.OrdinalIgnoreCase));
            if (i < 0) i = items.FindIndex(x => x.StartsWith(rest, StringComparison.OrdinalIgnoreCase));
            if (i < 0) i = items.FindIndex(x => x.IndexOf(rest, StringComparison.OrdinalIgnoreCase) >= 0);
            if (i < 0) return $"no item \"{rest}\" in the picker";
            p.Focus();
            p.SelectedIndex = i;
            p.Unfocus();
            return null;
        }

        string Toggle(string arg)
        {
            var t = Resolve(arg, x => x.Element is Switch || x.Element is CheckBox, out _)
                    ?? FindByText(arg, x => x.Element is Switch || x.Element is CheckBox);
            switch (t?.Element)
            {
                case Switch s when s.IsEnabled: s.IsToggled = !s.IsToggled; return null;
                case CheckBox c when c.IsEnabled: c.IsChecked = !c.IsChecked; return null;
                case null: return "nothing matches: " + arg;
                default: return "not a switch or checkbox that can be used";
            }
        }

        string PickDate(string arg)
        {
            var t = Resolve(arg, x => x.Element is DatePicker, out var rest);
            if (!(t?.Element is DatePicker d)) return "no date field matches: " + arg;
            if (!d.IsEnabled) return "the date field is disabled";
            if (!DateTime.TryParseExact(rest, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return "the date must be dd/MM/yyyy";
            d.Focus();
            d.Date = date;
            d.Unfocus();
            return null;
        }

        string Answer(string arg)
        {
            var d = ScreenLayers.OpenDialogs.LastOrDefault();
            if (d == null) return "no dialog is open";
            return d.Answer(arg) ? null : $"the dialog has no button \"{arg}\"";
        }

        string Back()
        {
            var d = ScreenLayers.OpenDialogs.LastOrDefault();
            if (d != null) { d.Close(d.CancelAnswer); return null; }
            var popup = ScreenLayers.OpenPopups.LastOrDefault();
            if (popup.Page != null)
            {
                if (popup.Back == null || !popup.Back()) return "the popup stays";
                return null;
            }
            var app = Application.Current;
            var top = app?.TopVisiblePage();
            if (top == null) return "no page";
            if (!top.SendBackButtonPressed())
                if (top != app.MainPage) { _ = app.PopModal(true); return null; } // Android: an unhandled back closes the top modal
                else return "back left the app (it went to the background)";
            return null;
        }

        string Menu()
        {
            var app = Application.Current;
            var flyout = PageChain(app?.MainPage).OfType<FlyoutPage>().FirstOrDefault();
            if (flyout == null) return "this screen has no menu";
            flyout.IsPresented = !flyout.IsPresented;
            return null;
        }
    }
}
