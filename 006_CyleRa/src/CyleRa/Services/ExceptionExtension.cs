using System;
using System.Threading.Tasks;

namespace CyleRa.Services
{
    public static class ExceptionExtension
    {
        /// <summary>Mesmo tratamento do Error.HandleException, a partir da excecao.</summary>
        public static Task HandleException(this Exception pEx, bool pToast = false, bool pNoShow = false)
        {
            return Error.HandleException(pEx, pToast, pNoShow);
        }
    }
}
