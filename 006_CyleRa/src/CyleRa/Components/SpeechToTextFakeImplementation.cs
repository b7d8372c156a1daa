/*
 * Satisfies ISpeechToText without recognising speech: StartSpeechToText ignores its phrase and
 * always completes with null.
 */
using System.Threading.Tasks;
using JaldaTo.Utils.DI;

namespace CyleRa.Components
{
    [InjectableAttribute]
    class SpeechToTextFakeImplementation : ISpeechToText
    {
        public async Task<string> StartSpeechToText(string fraseInformativa)
        {
            return null;
        }
    }
}
