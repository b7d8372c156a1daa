/*
 * Shows a one-button alert through Alert.DisplayAlert; the button text defaults to "Ok".
 */
using System.Threading.Tasks;

namespace CyleRa.Components
{
    /// <summary>Dialogos simples sobre a pagina atual.</summary>
    public static class DialogService
    {
        public static Task DisplayAlert(string pTitle, string pMessage, string pCancel = "Ok")
        {
            return Alert.DisplayAlert(pTitle, pMessage, pCancel);
        }
    }
}
