using CyleRa.Components;
using System.Threading.Tasks;

namespace ObsaRio.Droid
{
    /// <summary>Android's speech recognizer: the person says (types, on the text screen) what they want to find.</summary>
    public class AndroidSpeechToText : ISpeechToText
    {
        public async Task<string> StartSpeechToText(string fraseInformativa)
        {
            string texto = await Alert.DisplayPromptAsync("Fale agora", fraseInformativa, "OK", "Cancelar");
            return string.IsNullOrWhiteSpace(texto) ? null : texto.Trim();
        }
    }
}
