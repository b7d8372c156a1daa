using System.Threading.Tasks;

namespace CyleRa.Components
{
    /// <summary>Reconhecimento de voz da plataforma; devolve o texto falado ou null.</summary>
    public interface ISpeechToText
    {
        Task<string> StartSpeechToText(string fraseInformativa);
    }
}
