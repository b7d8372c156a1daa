// Stand-in for Xamarin.Forms on this machine: what lies over the pages on the text screen (dialogs waiting for
// the person, popup pages, one-off notices such as toasts) and the gesture hooks other stand-ins fill.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    /// <summary>
    /// A dialog on the screen that waits for the person: its answer is one of <see cref="Buttons"/> or, when
    /// <see cref="AcceptsText"/>, the text typed (then the result is that text). `back` answers <see cref="CancelAnswer"/>.
    /// </summary>
    public sealed class ScreenDialog
    {
        readonly TaskCompletionSource<string> _result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        public ScreenDialog(string kind, string title, string message, IEnumerable<string> buttons, bool acceptsText = false, string placeholder = null, string text = null)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = (buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            AcceptsText = acceptsText;
            Placeholder = placeholder;
            Text = text;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public bool AcceptsText { get; }
        public string Placeholder { get; }
        public string Text { get; set; }
        public int MaxLength { get; set; } = -1;
        /// <summary>What `back` answers (the dialog's cancel); also the answer when the person picks that button on a prompt.</summary>
        public string CancelAnswer { get; set; }
        /// <summary>On a prompt, the button that confirms the typed text.</summary>
        public string AcceptButton { get; set; }
        public Task<string> Result => _result.Task;
        public bool IsOpen => !_result.Task.IsCompleted;

        /// <summary>Closes the dialog with this answer (null when dismissed).</summary>
        public void Close(string answer)
        {
            ScreenLayers.Remove(this);
            _result.TrySetResult(answer);
        }

        /// <summary>The person's `answer`: a button (case-insensitive) or, on a prompt, the text to confirm.</summary>
        internal bool Answer(string input)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b, input, StringComparison.OrdinalIgnoreCase));
            if (AcceptsText)
            {
                if (button != null && button == AcceptButton) { Close(Text ?? ""); return true; }
                if (button != null) { Close(CancelAnswer); return true; }
                if (MaxLength >= 0 && input.Length > MaxLength) input = input.Substring(0, MaxLength);
                Close(input);
                return true;
            }
            if (button == null) return false;
            Close(button);
            return true;
        }
    }

    /// <summary>
    /// The layers the text screen prints over the current page. Stand-ins of other libraries use it:
    /// <list type="bullet">
    /// <item><see cref="Show"/> a <see cref="ScreenDialog"/> and await its answer (alerts, snackbars with an action, pickers of their own);</item>
    /// <item><see cref="ShowPopup"/>/<see cref="HidePopup"/> a popup page (Rg.Plugins.Popup): its elements are numbered and usable like a page's;</item>
    /// <item><see cref="Notice"/> a one-off line (a toast, "the phone dialled …"), printed on the next screen;</item>
    /// <item><see cref="AddTapHandler"/>/<see cref="AddLongPressHandler"/>: who else answers a tap or a long press on an element
    /// (the toolkit's TouchEffect commands). A handler gives the action to run for that element, or null when it has none;
    /// the screen also uses it to mark elements that answer.</item>
    /// </list>
    /// </summary>
    public static class ScreenLayers
    {
        static readonly object Gate = new object();
        static readonly List<ScreenDialog> Dialogs = new List<ScreenDialog>();
        static readonly List<(Page Page, Func<bool> Back)> Popups = new List<(Page, Func<bool>)>();
        static readonly List<(string Kind, string Text)> Notices = new List<(string, string)>();
        static readonly List<Func<Element, Action>> TapHandlers = new List<Func<Element, Action>>();
        static readonly List<Func<Element, Action>> LongPressHandlers = new List<Func<Element, Action>>();

        /// <summary>Raised (on any thread) when something is shown or hidden.</summary>
        public static event Action Changed;

        public static Task<string> Show(ScreenDialog dialog)
        {
            lock (Gate) Dialogs.Add(dialog);
            Changed?.Invoke();
            return dialog.Result;
        }

        internal static void Remove(ScreenDialog dialog)
        {
            lock (Gate) Dialogs.Remove(dialog);
            Changed?.Invoke();
        }

        /// <summary>Shows a popup page over the current page; <paramref name="back"/> answers the back key (true when handled).</summary>
        public static void ShowPopup(Page popup, Func<bool> back = null)
        {
            lock (Gate)
            {
                Popups.RemoveAll(p => p.Page == popup);
                Popups.Add((popup, back));
            }
            Changed?.Invoke();
        }

        public static void HidePopup(Page popup)
        {
            lock (Gate) Popups.RemoveAll(p => p.Page == popup);
            Changed?.Invoke();
        }

        public static void Notice(string kind, string text)
        {
            lock (Gate) Notices.Add((kind, text));
            Changed?.Invoke();
        }

        public static void AddTapHandler(Func<Element, Action> handler) { lock (Gate) TapHandlers.Add(handler); }
        public static void AddLongPressHandler(Func<Element, Action> handler) { lock (Gate) LongPressHandlers.Add(handler); }

        internal static IReadOnlyList<ScreenDialog> OpenDialogs { get { lock (Gate) return Dialogs.ToList(); } }
        internal static IReadOnlyList<(Page Page, Func<bool> Back)> OpenPopups { get { lock (Gate) return Popups.ToList(); } }

        internal static IReadOnlyList<(string Kind, string Text)> TakeNotices()
        {
            lock (Gate)
            {
                var list = Notices.ToList();
                Notices.Clear();
                return list;
            }
        }

        internal static IReadOnlyList<(string Kind, string Text)> PeekNotices() { lock (Gate) return Notices.ToList(); }

        internal static Action FindTap(Element e)
        {
            Func<Element, Action>[] hs;
            lock (Gate) hs = TapHandlers.ToArray();
            return hs.Select(h => h(e)).FirstOrDefault(a => a != null);
        }

        internal static Action FindLongPress(Element e)
        {
            Func<Element, Action>[] hs;
            lock (Gate) hs = LongPressHandlers.ToArray();
            return hs.Select(h => h(e)).FirstOrDefault(a => a != null);
        }

        /// <summary>Forgets every layer (a new screen starts).</summary>
        internal static void Reset()
        {
            lock (Gate) { Dialogs.Clear(); Popups.Clear(); Notices.Clear(); }
        }
    }

    /// <summary>Text as a person can read it: icon-font glyphs (private-use characters) become [icon xxxx].</summary>
    public static class ScreenText
    {
        public static string Readable(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder();
            foreach (var ch in s)
            {
                if (ch >= '\uE000' && ch <= '\uF8FF') sb.Append("[icon ").Append(((int)ch).ToString("x4")).Append(']');
                else if (ch == '\n' || ch == '\r') sb.Append(' ');
                else if (char.IsControl(ch)) continue;
                else sb.Append(ch);
            }
            return sb.ToString().Trim();
        }
    }
}
