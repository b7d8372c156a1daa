// Stand-in for Xamarin.Forms.OpenWhatsApp (Chat.Open): WhatsApp is not on the phone stand-in; the text screen
// says which chat the phone was asked to open.
using System;
using Xamarin.Libs.Phone;

namespace Xamarin.Forms.OpenWhatsApp
{
    public static class Chat
    {
        public static void Open(string number, string message)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            Screen.Notice("whatsapp", number + (string.IsNullOrEmpty(message) ? "" : " \"" + message + "\""));
        }
    }
}
