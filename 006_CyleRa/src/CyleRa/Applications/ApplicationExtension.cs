/*
 * Walks the Xamarin.Forms page tree of the running application to find the visible page or the
 * NavigationPage that should receive pushes. The topmost modal is preferred over the main page. It
 * also reads theme colours from the application resources, searching merged dictionaries
 * recursively.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace CyleRa.Applications
{
    public static class ApplicationExtension
    {
        /// <summary>
        /// Pagina visivel: a do modal do topo, senao a da MainPage; dentro de uma NavigationPage, a atual dela;
        /// num FlyoutPage, a do Detail.
        /// </summary>
        public static Page GetCurrentPage(this Application pApplication)
        {
            Page main = pApplication?.MainPage;
            if (main == null)
                throw new InvalidOperationException("A aplicação ainda não possui uma página aberta.");

            // ModalStack runs from bottom to top, so the last entry is the modal now shown; with
            // no modal, the walk starts from the main page.
            Page modal = main.Navigation.ModalStack.LastOrDefault();
            return PaginaAtual(modal ?? main);
        }

        /// <summary>
        /// NavigationPage onde as paginas sao empilhadas: a do modal do topo, quando ele tem navegacao propria;
        /// senao a da MainPage (ou a do Detail do menu lateral).
        /// </summary>
        public static NavigationPage GetNavigationPage(this Application pApplication)
        {
            Page main = pApplication?.MainPage;

            Page modal = main?.Navigation.ModalStack.LastOrDefault();
            // A top modal without navigation, such as a bare ContentPage, yields null, so the main
            // page's navigation is used instead.
            NavigationPage navigationPage = Navegacao(modal) ?? Navegacao(main);

            return navigationPage ?? throw new InvalidOperationException("A aplicação não possui uma página de navegação aberta.");
        }

        /// <summary>Cor de um recurso (tema) da aplicacao, procurada tambem nos dicionarios mesclados.</summary>
        public static Color GetColorResource(this Application pApplication, string pKey, Color pDefault)
        {
            ResourceDictionary resources = pApplication?.Resources;
            if (resources == null) return pDefault;

            if (ProcuraRecurso(resources, pKey, out object valor))
            {
                // Accepts a Xamarin Color, a System.Drawing.Color converted channel by channel, or
                // a non-blank hex string; any other type, a null value or a missing key returns
                // pDefault.
                switch (valor)
                {
                    case Color color:
                        return color;
                    case System.Drawing.Color drawingColor:
                        return Color.FromRgba(drawingColor.R, drawingColor.G, drawingColor.B, drawingColor.A);
                    case string hex when !string.IsNullOrWhiteSpace(hex):
                        return Color.FromHex(hex);
                }
            }

            return pDefault;
        }

        private static bool ProcuraRecurso(ResourceDictionary pResources, string pKey, out object pValor)
        {
            if (pResources.ContainsKey(pKey))
            {
                pValor = pResources[pKey];
                return true;
            }

            // Merged dictionaries are searched last-first, so one merged later wins over an
            // earlier one with the same key; the dictionary's own keys beat all merged ones.
            foreach (ResourceDictionary merged in pResources.MergedDictionaries.Reverse())
            {
                if (ProcuraRecurso(merged, pKey, out pValor))
                    return true;
            }

            pValor = null;
            return false;
        }

        private static Page PaginaAtual(Page pPage)
        {
            switch (pPage)
            {
                case NavigationPage navigationPage:
                    // Recursion resolves nested containers, such as a NavigationPage in a
                    // FlyoutPage's Detail, to the innermost page; an empty container returns
                    // itself.
                    return navigationPage.CurrentPage != null ? PaginaAtual(navigationPage.CurrentPage) : navigationPage;
                case FlyoutPage flyoutPage:
                    return flyoutPage.Detail != null ? PaginaAtual(flyoutPage.Detail) : flyoutPage;
                default:
                    return pPage;
            }
        }

        private static NavigationPage Navegacao(Page pPage)
        {
            switch (pPage)
            {
                case NavigationPage navigationPage:
                    return navigationPage;
                case FlyoutPage flyoutPage:
                    return Navegacao(flyoutPage.Detail);
                // Only the selected tab is examined, so a NavigationPage in another tab is not
                // found.
                case TabbedPage tabbedPage:
                    return Navegacao(tabbedPage.CurrentPage);
                default:
                    return null;
            }
        }
    }
}
