using System;
using System.Threading.Tasks;
using JaldaTo.UI;
using CyleRa.Applications;
using CyleRa.Services;

namespace CyleRa.Components
{
    public static class EntryExtension
    {
        /// <summary>
        /// Corpo comum dos callbacks de texto (Completed, Unfocused, TextChanged de Entry e Editor):
        /// cultura da thread, tela travada quando pedido e tratamento de erros.
        /// </summary>
        public static async Task InternalLostFocus(string pTexto, Func<string, Task> pFunc, bool pTravarTela)
        {
            try
            {
                await ApplicationService.ConfigureThreadEvents();

                if (pTravarTela)
                {
                    await using (await AppUi.TravarTela())
                    {
                        await pFunc(pTexto ?? "");
                    }
                }
                else
                {
                    await pFunc(pTexto ?? "");
                }
            }
            catch (Exception ex)
            {
                await Error.HandleException(ex);
            }
        }
    }
}
