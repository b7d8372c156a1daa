// Part of the phone stand-in (stubs/Xamarin): how the stand-ins in this project reach the text screen of the
// Xamarin.Forms stand-in (Xamarin.Forms.Internals.ScreenLayers): notices of what the phone was asked to do,
// and questions to the person holding it.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Libs.Phone
{
    internal static class Screen
    {
        const string Ok = "OK";
        const string Cancel = "Cancel";

        /// <summary>One line on the next screen: what the phone was asked to do ("dial: 4199…").</summary>
        public static void Notice(string kind, string text) => ScreenLayers.Notice(kind, text);

        /// <summary>
        /// A dialog with <paramref name="buttons"/> (and <paramref name="cancel"/> last, which `back` answers);
        /// the button the person chose, or null for the cancel.
        /// </summary>
        public static async Task<string> Ask(string kind, string title, string message, string cancel, params string[] buttons)
        {
            var all = new List<string>(buttons ?? new string[0]);
            if (cancel != null) all.Add(cancel);
            var answer = await ScreenLayers.Show(new ScreenDialog(kind, title, message, all) { CancelAnswer = cancel ?? (all.Count == 1 ? all[0] : null) });
            return answer == cancel ? null : answer;
        }

        /// <summary>A dialog that takes text: what the person typed, or null when they cancelled (`back`, Cancel, or the token).</summary>
        public static async Task<string> AskText(string kind, string title, string message, string placeholder, CancellationToken token = default)
        {
            var dialog = new ScreenDialog(kind, title, message, new[] { Ok, Cancel }, acceptsText: true, placeholder: placeholder)
            {
                AcceptButton = Ok,
                CancelAnswer = Cancel,
            };
            string answer;
            using (token.Register(() => dialog.Close(null)))
                answer = await ScreenLayers.Show(dialog);
            return answer == Cancel ? null : answer;
        }
    }
}
