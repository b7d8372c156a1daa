using System;
using System.Threading.Tasks;
using JaldaTo.Applications;
using Xamarin.Forms;

namespace CyleRa.Pages
{
    /// <summary>
    /// Pagina do framework (BaseContentPage, BaseTabbedPage): aberta pelo Show, avisada pelo
    /// SharedNavigationRenderer quando a navegacao a empilha ou desempilha.
    /// </summary>
    public interface IBasePage
    {
        /// <summary>True quando a pagina tem escopo de DI proprio (PageFactory).</summary>
        bool InNewScope { get; set; }

        VisualElement FistFocusComponente { get; set; }

        IServiceProvider ServiceProvider { get; }

        TemaStyle TemaStyle { get; }

        Task Show(TipoAberturaEnum pTipoAbertura = TipoAberturaEnum.Normal);

        Task<bool> PushRequestedAsync();

        Task<bool> PopRequestedAsync();

        Task<bool> PopToRootRequestedAsync();

        bool PopModalRequested();

        void PushModalRequested();
    }
}
