using System.Diagnostics;
using JaldaTo.Exceptions.Log;

namespace JaldaTo
{
    /// <summary>Writes lines and exceptions to the program's daily log file (Logs/log_yyyy-MM-dd.log) and to the debug output.</summary>
    public static class Logs
    {
        private static readonly CustomLoggerFile File = new();

        public static void Log(string pMensagem)
        {
            Debug.WriteLine(pMensagem);
            try
            {
                File.EscreverArquivo($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {pMensagem}");
            }
            catch
            {
                // a log must never break the caller
            }
        }

        public static void Log(Exception pException, string pMensagem = "")
        {
            Debug.WriteLine(pMensagem.StrCat("\n", pException.ToString()));
            try
            {
                File.Log(pException, pMensagem);
            }
            catch
            {
                // a log must never break the caller
            }
        }
    }
}
