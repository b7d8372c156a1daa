/*
 * Formats an exception into a text block and appends it to a per-day file in the Logs folder under
 * the program path. The block holds a separator, a pt-BR long timestamp, the extra message, the
 * message, the source, the stack, the serialized Data and every inner exception's message and
 * stack. EscreverArquivo writes the block and retries when a write fails.
 */
using System;
using System.Globalization;
using System.IO;
using JaldaTo.Utils;



namespace JaldaTo.Exceptions.Log {
   public class CustomLoggerFile {


      public void Log(Exception exception, string pAdicionalMessage = "") {

         string log = string.Format("------------------------------------------------------\n{0}\n",DateTime.Now.ToString("F",new CultureInfo("pt-BR")));

         if (!string.IsNullOrEmpty(pAdicionalMessage)) {
            log+="\n"+pAdicionalMessage;
         }
         log+="\n"+exception.Message;

         if (exception is ValmelorException exceptionValmelor) {
            // Exceptions flagged Aviso are never written, even though the text was already built.
            if (exceptionValmelor.Aviso) {
               return;
            }
            if (exceptionValmelor.CustomSource is not null) {
               log+="\nPrograma: "+exceptionValmelor.CustomSource;
            }
         }
         log+="\nTrace: "+exception.StackTrace;


         if (exception.Data?.Count>0) {
            log+="\nDados: \n"+exception.Data.JsonSerialize();
         }


         Exception? iExcessao = exception.InnerException;
         while (iExcessao is not null) {
            log+="\n"+iExcessao.Message;
            log+="\n"+iExcessao.StackTrace;

            iExcessao=iExcessao.InnerException;
         }


         EscreverArquivo(log);

      }
      public void EscreverArquivo(string mensagem, int pQtdTentativa=0) {
         string pasta=ProgramUtil.GetPathProgram();
         pasta=Path.Combine(pasta,"Logs");
         if (!Directory.Exists(pasta)) {
            Directory.CreateDirectory(pasta);
         }

         // The file name carries the day as yyyy-MM-dd, so each day starts a new file and writes
         // within a day append to it.
         string caminho = Path.Combine(pasta, "log_{0}.log");
         caminho = string.Format(caminho, DateTime.Now.ToString("yyyy-MM-dd"));

         try {
            using (StreamWriter sw = new StreamWriter(caminho, true)) {
               sw.WriteLine(mensagem);

               sw.Close();
            }

         } catch {
            // Each failure recurses with the count plus one, so at most four attempts (0 to 3) are
            // made, after which the message is dropped silently.
            if (pQtdTentativa < 3) {
               EscreverArquivo(mensagem, pQtdTentativa = pQtdTentativa + 1);
            }
         }
      }
   }
}
