using System;
using System.Linq;
using System.Threading.Tasks;
using CyleRa.Applications;
using Xamarin.Forms;

namespace CyleRa.Pages
{
    /// <summary>Aberturas das paginas base que nao cabem numa chamada so do Navigation (TipoAberturaEnum).</summary>
    internal static class NavegacaoBasePage
    {
        /// <summary>Fecha os modais abertos, do topo para baixo; para se um deles recusar o fechamento.</summary>
        public static async Task FechaModais()
        {
            INavigation navigation = Application.Current?.MainPage?.Navigation;
            if (navigation == null) return;

            while (navigation.ModalStack.Count > 0)
            {
                int antes = navigation.ModalStack.Count;
                try
                {
                    await navigation.PopModalAsync();
                }
                catch (ArgumentOutOfRangeException)
                {
                }

                if (navigation.ModalStack.Count >= antes) break;
            }
        }

        /// <summary>InsideModal: modal com NavigationPage propria, para empilhar paginas dentro dele.</summary>
        public static async Task PushInsideModal(Page pPage)
        {
            await Application.Current.GetNavigationPage().Navigation.PushModalAsync(new NavigationPage(pPage));
        }

        /// <summary>PopModal: fecha o modal do topo e empilha a pagina na navegacao que estava por baixo.</summary>
        public static async Task PushPopModal(Page pPage)
        {
            INavigation navigation = Application.Current.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
            {
                await navigation.PopModalAsync();
            }

            await Application.Current.GetNavigationPage().Navigation.PushAsync(pPage);
        }

        /// <summary>InNavigationPush: empilha na navegacao da pagina atual.</summary>
        public static async Task PushInNavigation(Page pPage)
        {
            await Application.Current.GetCurrentPage().Navigation.PushAsync(pPage);
        }

        /// <summary>A IBasePage de um modal: a propria pagina ou a raiz da NavigationPage aberta pelo InsideModal.</summary>
        public static IBasePage BasePageDoModal(Page pModal)
        {
            if (pModal is IBasePage basePage) return basePage;
            if (pModal is NavigationPage navigationPage)
                return (navigationPage.RootPage ?? navigationPage.Navigation.NavigationStack.FirstOrDefault()) as IBasePage;
            return null;
        }

        /// <summary>Fecha uma pagina aberta como raiz: ela sai de cena quando outra raiz a substitui.</summary>
        public static void RemoveSeNaoForRaiz(Page pPage)
        {
            var stack = pPage.Navigation?.NavigationStack;
            if (stack != null && stack.Count > 1 && stack.Contains(pPage) && stack[0] != pPage)
            {
                pPage.Navigation.RemovePage(pPage);
            }
        }
    }
}
