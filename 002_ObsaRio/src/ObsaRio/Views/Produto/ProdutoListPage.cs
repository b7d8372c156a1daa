/*
 * Product search screen. Settings read on init fix the decimal places for stock, whether stock is
 * shown and whether the whole list loads at once. Typed, spoken or scanned text goes into
 * TextoPesquisa and through FiltraProduto, which replaces Produtos with a new query sorted by
 * description, and the bound list redraws from it. Each row fetches its own stock line through
 * GetEstoque. A tap either returns the product to the caller or opens its detail page, as
 * FecharAoSelecionar decides.
 */
using JaldaTo;
using TaldaNo.Configuracoes;
using TaldaNo.Produtos;
using CyleRa.Components;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Util;
using CyleRa.DataBase;
using CyleRa.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace ObsaRio.Views.Produto
{
    /// <summary>
    /// Lists and searches the products (description, internal code, id or barcode, typed, spoken or scanned).
    /// A tap opens ProdutoDetailPage; with FecharAoSelecionar the page returns the tapped product instead (order entry).
    /// </summary>
    public class ProdutoListPage : BaseContentPage<ProdutoModel>
    {
        private readonly ProdutoService ProdutoService;
        private readonly ISpeechToText SpeechToText;
        private readonly Scanner Scanner;

        #region Propriedades
        /// <summary>
        /// These setters return early on an equal value, so no-op assignments raise no
        /// OnPropertyChanged and bound views are not refreshed needlessly.
        /// </summary>
        public bool FecharAoSelecionar { get => _FecharAoSelecionar; set { if (_FecharAoSelecionar == value) return; _FecharAoSelecionar = value; OnPropertyChanged(); } } bool _FecharAoSelecionar = false;
        public string TextoPesquisa { get => _TextoPesquisa; set { if (string.Equals(_TextoPesquisa, value, StringComparison.Ordinal)) return; _TextoPesquisa = value; OnPropertyChanged(); } } string _TextoPesquisa = "";
        /// <summary>
        /// Each search replaces the collection whole instead of editing it, and the setter's
        /// notification makes the list rebind.
        /// </summary>
        public ObservableCollection<ProdutoModel> Produtos { get => _Produtos; set { if (Equals(_Produtos, value)) return; _Produtos = value; OnPropertyChanged(); } } ObservableCollection<ProdutoModel> _Produtos = new ObservableCollection<ProdutoModel>();
        public bool OcultarQuantidadesEstoque { get => _OcultarQuantidadesEstoque; set { if (_OcultarQuantidadesEstoque == value) return; _OcultarQuantidadesEstoque = value; OnPropertyChanged(); } } bool _OcultarQuantidadesEstoque = false;
        protected int QuantidadeCasasDecimais { get; set; }
        #endregion

        public ProdutoListPage(ProdutoService pProdutoService, ISpeechToText pSpeechToText, Scanner pScanner, IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
            ProdutoService = pProdutoService;
            SpeechToText = pSpeechToText;
            Scanner = pScanner;
        }

        protected override async Task OnInitAsync()
        {
            // Feeds the N format in GetEstoque: with 2, a quantity of 3.5 shows as 3.50 in a
            // culture that uses the dot.
            QuantidadeCasasDecimais = await ConfigService.Get<int>(Config.PRODUTO_QUANTIDADE_DECIMAIS);
            OcultarQuantidadesEstoque = await ConfigService.Get<bool>(Config.FV_OCULTAR_QUANTIDADES_ESTOQUE);

            // The opening load passes an empty filter with the warning off, so an empty result
            // shows no toast when the page appears.
            if (await ConfigService.Get<bool>(Config.FV_LISTAR_TODOS_PRODUTOS))
                await FiltraProduto("", false);
        }

        /// <summary>
        /// Searches the user starts (entry completion, voice, scan) always warn when nothing is
        /// found.
        /// </summary>
        protected async Task FiltraProduto(string pTexto)
        {
            await FiltraProduto(pTexto, true);
        }

        private async Task FiltraProduto(string pTexto, bool pAvisarVazio)
        {
            // A null text leaves the current list as it is.
            if (pTexto == null)
                return;

            var db = DBContextFactory.NewDBContext();
            Produtos = await db.Produto
                .QueryListaProdutos(pTexto)
                .OrderBy(p => p.Descricao)
                .ToObservableCollectionAsync();

            if (pAvisarVazio && !Produtos.Any())
                Alert.DisplayToast("Nenhum produto foi localizado utilizando este filtro!");
        }

        private async Task Ouvir()
        {
            var texto = await SpeechToText.StartSpeechToText("Deseja localizar qual produto?");
            // Only a non-empty phrase replaces the search text and runs the filter; a cancelled or
            // blank prompt changes nothing.
            if (!texto.IsEmpty())
            {
                TextoPesquisa = texto;
                await FiltraProduto(texto);
            }
        }

        private async Task LerCodigoBarras()
        {
            await Scanner.Scan(async pCodigo =>
            {
                // The scanned code is written into the search field first, so the entry shows what
                // was searched.
                TextoPesquisa = pCodigo;
                await FiltraProduto(pCodigo);
            });
        }

        public async Task OnItemListTapped(ProdutoModel pProduto)
        {
            if (FecharAoSelecionar)
            {
                // Inactive products are refused only in selection mode; plain browsing still opens
                // their detail.
                if (!pProduto.Ativo)
                {
                    await Alert.DisplayAlert("Atenção", "Este produto está inativo!", "OK");
                    return;
                }

                await Close(pProduto);
                return;
            }

            var detalhe = PageFactory.GetPage<ProdutoDetailPage>();
            detalhe.Produto = pProduto;
            await detalhe.Show();
        }

        private async Task<string> GetEstoque(ProdutoModel pProduto)
        {
            var estoque = await DBContextFactory.NewDBContext().EstoqueProduto.GetEstoqueProdutoPadraoFV(pProduto.Id);
            // A product with no stock record shows a quantity of zero.
            decimal quantidade = estoque?.Quantidade ?? 0m;
            return "Estoque: " + quantidade.ToString($"N{QuantidadeCasasDecimais}");
        }

        protected override void InitializeComponent()
        {
            Title = FecharAoSelecionar ? "Selecionar Produto" : "Produtos";

            Content = new StackLayout
            {
                Children =
                {
                    new Frame
                    {
                        Margin = new Thickness(5, 5, 5, 0),
                        Padding = new Thickness(10, 0, 10, 10),
                        Content = new InputGroup(() => new Entry { Placeholder = "Localizar por Descrição, Código Interno ou Código de Barras" }.SetFontSize(14)
                                                        .Bind(this, c => c.TextoPesquisa)
                                                        .OnCompleted(FiltraProduto, true),
                                                 () => new StackLayout
                                                 {
                                                     Orientation = StackOrientation.Horizontal,
                                                     Children =
                                                     {
                                                         new IconButton(MaterialIconsEnum.mic) { IsVisible = Device.RuntimePlatform != Device.iOS }.SetTapCommand(Ouvir),
                                                         new IconButton(MaterialIconsEnum.qr_code_scanner).SetTapCommand(LerCodigoBarras),
                                                     }
                                                 })
                    },
                    new ListTyped<ProdutoModel>()
                        .BindItemsSource(this, c => c.Produtos)
                        .SetItemTemplate(async (ProdutoModel pProduto) => new Frame
                        {
                            Margin = new Thickness(5, 5, 5, 5),
                            Padding = 10,
                            Content = new StackLayout
                            {
                                Children =
                                {
                                    new Label
                                    {
                                        Text = pProduto.Descricao?.Trim() + (string.IsNullOrEmpty(pProduto.Embalagem) ? "" : " " + pProduto.Embalagem.Trim()),
                                        TextColor = pProduto.Ativo ? TemaStyle.TitleTextColor : Color.Gray,
                                        FontAttributes = FontAttributes.Bold
                                    }.SetFontSize(17),
                                    new Label { Text = "Código Interno: " + pProduto.CodigoInterno + (string.IsNullOrEmpty(pProduto.CodigoBarras) ? "" : "  SKU: " + pProduto.CodigoBarras) }.SetFontSize(14),
                                    new Label { Text = "Unidade: " + pProduto.Unidade, IsVisible = !string.IsNullOrEmpty(pProduto.Unidade) }.SetFontSize(14),
                                    new Label { IsVisible = !OcultarQuantidadesEstoque }.SetValueAsync(() => GetEstoque(pProduto)).SetFontSize(14),
                                }
                            }
                        }.SetTapCommand(() => OnItemListTapped(pProduto), false))
            }
            };
        }
    }
}
