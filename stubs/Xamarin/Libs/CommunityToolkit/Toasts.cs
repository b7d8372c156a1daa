// Stand-in for Xamarin.CommunityToolkit.Extensions (DisplayToastAsync, DisplaySnackBarAsync) and
// Xamarin.CommunityToolkit.UI.Views.Options (ToastOptions, MessageOptions, SnackBarOptions): a toast or a
// snackbar appears on the text screen and stays there until the person answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Libs.Phone;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class MessageOptions
    {
        public string Message { get; set; } = string.Empty;
    }

    public class ToastOptions
    {
        public MessageOptions MessageOptions { get; set; } = new MessageOptions();
        public Color BackgroundColor { get; set; } = Color.Default;
        public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(3000);
    }

    public class SnackBarActionOptions
    {
        public string Text { get; set; }
        public Func<Task> Action { get; set; }
    }

    public class SnackBarOptions : ToastOptions
    {
        public IEnumerable<SnackBarActionOptions> Actions { get; set; } = Array.Empty<SnackBarActionOptions>();
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class VisualElementExtension
    {
        /// <summary>Shows the toast; the task ends when the person has answered it.</summary>
        public static Task DisplayToastAsync(this VisualElement visualElement, string message, int durationMilliseconds = 3000)
            => visualElement.DisplayToastAsync(new ToastOptions
            {
                MessageOptions = new MessageOptions { Message = message },
                Duration = TimeSpan.FromMilliseconds(durationMilliseconds),
            });

        public static async Task DisplayToastAsync(this VisualElement visualElement, ToastOptions toastOptions)
        {
            if (visualElement == null) throw new ArgumentNullException(nameof(visualElement));
            toastOptions ??= new ToastOptions();
            // Duration and BackgroundColor are not used here. In the toolkit, Duration sets how
            // long the toast stays on screen, and BackgroundColor sets its fill.
            await Screen.Ask("toast", null, toastOptions.MessageOptions?.Message, null, "OK");
        }

        /// <summary>Shows the snackbar; true when the person chose its action (which then runs), false when dismissed.</summary>
        public static Task<bool> DisplaySnackBarAsync(this VisualElement visualElement, string message, string actionButtonText, Func<Task> action, TimeSpan? duration = null)
            => visualElement.DisplaySnackBarAsync(new SnackBarOptions
            {
                MessageOptions = new MessageOptions { Message = message },
                Duration = duration ?? TimeSpan.FromMilliseconds(3000),
                Actions = new[] { new SnackBarActionOptions { Text = actionButtonText, Action = action } },
            });

        public static async Task<bool> DisplaySnackBarAsync(this VisualElement visualElement, SnackBarOptions snackBarOptions)
        {
            if (visualElement == null) throw new ArgumentNullException(nameof(visualElement));
            snackBarOptions ??= new SnackBarOptions();
            var actions = (snackBarOptions.Actions ?? Enumerable.Empty<SnackBarActionOptions>()).Where(a => !string.IsNullOrEmpty(a?.Text)).ToList();
            // Duration is ignored here too. The toolkit's snackbar closes by itself when Duration
            // ends and then yields false. Only actions with non-empty Text are offered, and a
            // chosen text matches the first action that carries it.
            var chosen = await Screen.Ask("snackbar", null, snackBarOptions.MessageOptions?.Message, "Dismiss", actions.Select(a => a.Text).ToArray());
            var picked = actions.FirstOrDefault(a => a.Text == chosen);
            if (picked == null) return false;
            if (picked.Action != null) await picked.Action();
            return true;
        }
    }
}
