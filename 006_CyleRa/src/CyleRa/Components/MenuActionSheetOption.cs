/*
 * Immutable option for MenuActionSheet. Show matches the chosen text against Text, so when two
 * options share the same Text, only the first one ever runs.
 */
using System;
using System.Threading.Tasks;

namespace CyleRa.Components
{
    /// <summary>Opcao de um MenuActionSheet.</summary>
    public class MenuActionSheetOption
    {
        public string Text { get; }
        public Func<Task> Action { get; }
        public string Icon { get; }

        public MenuActionSheetOption(string pText, Func<Task> pAction, string pIcon = null)
        {
            Text = pText;
            Action = pAction;
            Icon = pIcon;
        }
    }
}
