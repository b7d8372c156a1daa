/*
 * Builds the side menu as a list of SideMenuItem entries. Each entry pairs an icon and a label
 * with the page type to open. The only exception is the final "Sair" entry, which has no Page and
 * sets FinalizarApp instead. The entries come back in the order written, from the home page
 * through to Debug and the exit entry.
 */
using CyleRa.Components;
using CyleRa.Pages;
using ObsaRio.Views;
using ObsaRio.Views.Cliente;
using ObsaRio.Views.Indicadores;
using ObsaRio.Views.Pedido;
using ObsaRio.Views.Produto;
using System.Collections.Generic;

namespace ObsaRio.Configuration
{
    /// <summary>
    /// Implements ISideMenuList so the shared menu component can ask this app for its entries.
    /// </summary>
    public class SideMenuList : ISideMenuList
    {
        /// <summary>
        /// Creates a fresh list on each call, so callers may change the result without affecting
        /// later calls.
        /// </summary>
        public List<SideMenuItem> GetListMenus()
        {
            // Eleven entries, ten of them tied to a page type. The nested page types come from
            // several view namespaces, so renaming a page breaks only this file's typeof
            // references.
            return new List<SideMenuItem>
            {
                new SideMenuItem
                {
                    // The web icon is used twice, here and on "Recursos Diversos", so those two
                    // items are told apart only by their labels.
                    Icon = MaterialIconsEnum.web,
                    Text = "Página Inicial",
                    Page = typeof(MainPage),
                },
                new SideMenuItem
                {
                        Icon = MaterialIconsEnum.badge,
                    Text = "Pedidos",
                    Page = typeof(PedidoList),
                },
                new SideMenuItem
                {
                    Icon = MaterialIconsEnum.person,
                    Text = "Clientes",
                    Page = typeof(ClienteListPage),
                },

                new SideMenuItem
                {
                    Icon = MaterialIconsEnum.local_mall,
                    Text = "Produtos",
                    Page = typeof(ProdutoListPage),
                },

                new SideMenuItem
                {
                    Icon = MaterialIconsEnum.refresh,
                    Text = "Sincronização",
                    Page = typeof(SincronizacaoPage),
                },

                new SideMenuItem
                {
                    Icon = MaterialIconsEnum.trending_up,
                    Text = "Saldo Flex",
                    Page = typeof(FlexPage),
                },

                new SideMenuItem
                {
                    Icon = MaterialIconsEnum.bar_chart,
                    Text = "Indicadores",
                    Page = typeof(IndicadoresPage),
                },

                new SideMenuItem
                {
                    Icon = MaterialIconsEnum.web,
                    Text = "Recursos Diversos",
                    Page = typeof(ObsaRio.Views.RecursosDiversos.RecursosDiversosPage),
                },

                new SideMenuItem
                {
                    Icon = MaterialIconsEnum.settings,
                    Text = "Configurações",
                    Page = typeof(ConfigPage),
                },

                new SideMenuItem
                {
                    Icon = MaterialIconsEnum.add,
                    Text = "Debug",
                    Page = typeof(ObsaRio.Views.Debugs.FVDebugPage),
                },

                new SideMenuItem
                {
                        Icon = MaterialIconsEnum.logout,
                    Text = "Sair",
                    FinalizarApp = true,
                },
            };
        }
    }
}
