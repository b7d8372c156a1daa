using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace JaldaTo.Exceptions.RegistraValmelor {
   /// <summary>
   /// Classe pra registrar os dados de uma exceção e depois enviar ao Valmelor
   /// </summary>
   public class RegistraExceptionService {
      private readonly IColetorExcecaoService ColetorExcecao;


      public RegistraExceptionService(IServiceProvider pServiceProvider) {
         this.ColetorExcecao = pServiceProvider.GetRequiredService<IColetorExcecaoService>();
      }

      /// <summary>
      /// Realiza a coleta das informações e tenta enviar para a Valmelor
      /// </summary>
      /// <param name="ex"></param>
      /// <returns></returns>
      public virtual async Task EnviarExcecaoValmelor(Exception ex) {
         // The wrapper is only used to read Aviso; the original ex is what gets collected.
         var exception = ex as ValmelorException ?? ValmelorException.CreateInstance(ex);
         // Aviso exceptions are neither collected nor sent.
         if (exception.Aviso) {
            return;
         }


         var dadosExcecao = await ColetorExcecao.GetDadosExcecao(ex);
         await EnviarDadosValmelor(dadosExcecao);
      }


      /// <summary>
      /// Virtual so the sending step can be replaced without changing collection.
      /// </summary>
      public virtual async Task EnviarDadosValmelor(DadosExcecao pDadosExcecao) {
         await RegistraExcecao.EnviarValmelor(pDadosExcecao);
      }
   }
}
