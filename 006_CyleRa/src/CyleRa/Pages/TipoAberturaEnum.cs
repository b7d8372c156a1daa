namespace CyleRa.Pages
{
    /// <summary>Como uma IBasePage e aberta pelo Show; o ShowInternal e o CloseInternal das paginas base tratam cada valor.</summary>
    public enum TipoAberturaEnum
    {
        /// <summary>Ainda nao aberta pelo Show (abrir pelo Navigation e um erro).</summary>
        Nenhum = 0,
        /// <summary>Empilha na navegacao do topo (a do modal com navegacao, se houver). Fecha com PopAsync.</summary>
        Normal,
        /// <summary>Abre como modal, sem navegacao propria. Fecha com PopModalAsync.</summary>
        Modal,
        /// <summary>Vira a raiz: do Detail do menu lateral, ou a MainPage quando ainda nao ha menu.</summary>
        Root,
        /// <summary>Vira o menu lateral (Flyout) de um novo FlyoutPage.</summary>
        Flyout,
        /// <summary>Fecha todos os modais e vira a raiz (como Root).</summary>
        Reset,
        /// <summary>Abre como modal dentro de uma NavigationPage propria, para empilhar paginas dentro do modal. Fecha com PopModalAsync.</summary>
        InsideModal,
        /// <summary>Fecha o modal do topo e empilha na navegacao que estava por baixo. Fecha com PopAsync.</summary>
        PopModal,
        /// <summary>Empilha na navegacao da pagina atual. Fecha com PopAsync.</summary>
        InNavigationPush,
    }
}
