/*
 * Shows a client's past orders grouped by order date, with each ordered item's quantity, unit
 * prices, discount or surcharge, IPI, ST and net total, and lets the user narrow the items by
 * typed text, voice or a scanned barcode. On init, CarregarPagina reads the decimal-place setting,
 * loads the price-table rows allowed by IdTabelasPrecoLiberadas, and then calls
 * SelecionarProdutoPorData. That method queries the client's orders within a configured day window
 * and replaces ProdutoPorData with one group per order. The list binds to ProdutoPorData and
 * builds each group's card through FrameProduto. UsarPelaAbaPedido decides whether rows get a
 * checkbox bound to Selecionado or call the handler given to SetOnClickProduto when tapped, and
 * whether an empty result closes the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CyleRa.Pages;
using Xamarin.Forms;
using ObsaRio.Views.Produto.List.Models;
using NordaNor;
using JaldaTo;
using TaldaNo.Pedidos;
using TaldaNo.Pedidos.Enums;
using TaldaNo.Produtos;
using CyleRa.Components;
using CyleRa.Entidades;
using CyleRa.Services;
using CyleRa.Util;
using TaldaNo.Configuracoes;
using Microsoft.EntityFrameworkCore;
using Xamarin.CommunityToolkit.Markup;

namespace ObsaRio.Views.Produto
{
    /// <summary>
    /// Page whose data comes from its bindable properties: IdCliente and IdTabelasPrecoLiberadas
    /// are read while loading, so values set after a load only apply on the next call to
    /// CarregarPagina or FiltraProduto.
    /// </summary>
    public class ProdutoListVendaAgrupadaDataPage : BaseContentPage
    {
        #region Injection

        private readonly ProdutoService ProdutoService;
        /// <summary>
        /// Used only by Ouvir to turn speech into the search text.
        /// </summary>
        private ISpeechToText SpeechToText;
        /// <summary>
        /// Used only by LerCodigoBarras; its callback gets the value that was read.
        /// </summary>
        private readonly Scanner Scanner;

        private readonly CyleRa.Entidades.RepresentanteService RepresentanteService;
        #endregion

        /// <summary>
        /// Stores the injected services; the service provider is passed on to the base page.
        /// </summary>
        public ProdutoListVendaAgrupadaDataPage(ProdutoService pProdutoService, ISpeechToText pSpeechToText, Scanner pScanner,
            IServiceProvider pServiceProvider, RepresentanteService representanteService) : base(pServiceProvider)
        {
            RepresentanteService = representanteService;
            this.ProdutoService = pProdutoService;
            this.SpeechToText = pSpeechToText;
            this.Scanner = pScanner;
        }

        #region Binding

        /// <summary>
        /// Price-table rows whose table id is in IdTabelasPrecoLiberadas; SelecionarProdutoPorData
        /// marks an item active only if its product appears here. It is left unchanged when
        /// IdTabelasPrecoLiberadas is null.
        /// </summary>
        private List<TabelaPrecoProdutoModel> produtosQueConstamTabelaPreco
        {
            get => _produtosQueConstamTabelaPreco;
            set
            {
                // Each setter in this region returns early on an equal value, so PropertyChanged
                // fires only on a real change and bound views do not refresh for nothing.
                if (object.Equals(_produtosQueConstamTabelaPreco, value)) return;
                _produtosQueConstamTabelaPreco = value;
                OnPropertyChanged(nameof(produtosQueConstamTabelaPreco));
            }
        }       

        /// <summary>
        /// Replaced as a whole by SelecionarProdutoPorData, so the list refreshes through this
        /// property's PropertyChanged rather than through item-by-item collection events.
        /// </summary>
        public ObservableCollection<ProdutoPorDataPedido> ProdutoPorData
        {
            get => this._ProdutoPorData;
            set
            {
                if (object.Equals(this._ProdutoPorData, value)) return;
                this._ProdutoPorData = value;
                this.OnPropertyChanged(nameof(this.ProdutoPorData));
            }
        }

        public bool FecharAoSelecionar
        {
            get => this._FecharAoSelecionar;
            set
            {
                if (this._FecharAoSelecionar == value) return;
                this._FecharAoSelecionar = value;
                this.OnPropertyChanged(nameof(this.FecharAoSelecionar));
            }
        }

        /// <summary>
        /// Orders are matched by exact equality with this id; it starts as an empty string.
        /// </summary>
        public string IdCliente
        {
            get => this._IdCliente;
            set
            {
                if (string.Equals(this._IdCliente, value, StringComparison.Ordinal)) return;
                this._IdCliente = value;
                this.OnPropertyChanged(nameof(this.IdCliente));
            }
        }

        /// <summary>
        /// Bound to the search Entry; Ouvir and LerCodigoBarras write to it so the entry shows the
        /// text they filter by. The ordinal check treats a change of letter case as a real change.
        /// </summary>
        public string TextoPesquisa
        {
            get => this._TextoPesquisa;
            set
            {
                if (string.Equals(this._TextoPesquisa, value, StringComparison.Ordinal)) return;
                this._TextoPesquisa = value;
                this.OnPropertyChanged(nameof(this.TextoPesquisa));
            }
        }

        public ObservableCollection<ProdutoModel> Produtos
        {
            get => this._Produtos;
            set
            {
                if (object.Equals(this._Produtos, value)) return;
                this._Produtos = value;
                this.OnPropertyChanged(nameof(this.Produtos));
            }
        }

        /// <summary>
        /// Ids of the price tables whose products count as active; an empty collection makes every
        /// item inactive.
        /// </summary>
        public ObservableCollection<string> IdTabelasPrecoLiberadas
        {
            get => _IdTabelasPrecoLiberadas;
            set
            {
                if (object.Equals(_IdTabelasPrecoLiberadas, value)) return;
                _IdTabelasPrecoLiberadas = value;
                OnPropertyChanged(nameof(IdTabelasPrecoLiberadas));
            }
        }

        /// <summary>
        /// Decimal places used for quantities, e.g. 3 gives the format "F3", so 12.5 shows as
        /// "12.500" with the current culture's separator.
        /// </summary>
        protected int QuantidadeCasasDecimaisProduto
        {
            get => _QuantidadeCasasDecimaisProduto;
            set
            {
                if (_QuantidadeCasasDecimaisProduto == value) return;
                _QuantidadeCasasDecimaisProduto = value;
                OnPropertyChanged(nameof(QuantidadeCasasDecimaisProduto));
            }
        }

        public bool OcultarQuantidadesEstoque
        {
            get => _OcultarQuantidadesEstoque;
            set
            {
                if (_OcultarQuantidadesEstoque == value) return;
                _OcultarQuantidadesEstoque = value;
                OnPropertyChanged(nameof(OcultarQuantidadesEstoque));
            }
        }

        public SelecaoProdutoPorDataEnum selecaoProdutoEnum
        {
            get => _selecaoProdutoEnum;
            set
            {
                if (_selecaoProdutoEnum == value) return;
                _selecaoProdutoEnum = value;
                OnPropertyChanged(nameof(selecaoProdutoEnum));
            }
        }

        /// <summary>
        /// When true, rows get no checkbox and every row is tappable, and an empty result only
        /// shows a toast instead of closing the page.
        /// </summary>
        public bool UsarPelaAbaPedido
        {
            get => _UsarPelaAbaPedido;
            set
            {
                if (_UsarPelaAbaPedido == value) return;
                _UsarPelaAbaPedido = value;
                OnPropertyChanged(nameof(UsarPelaAbaPedido));
            }
        }

        /// <summary>
        /// Controls the visibility of the ActivityIndicator in GetView; CarregarPagina sets it
        /// around the load.
        /// </summary>
        public bool IsLoading
        {
            get => _IsLoading;
            set
            {
                if (_IsLoading == value) return;
                _IsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        #endregion

        #region Field

        /// <summary>
        /// Created non-null so the Clear at the start of CarregarPagina works on the very first
        /// load.
        /// </summary>
        private ObservableCollection<ProdutoPorDataPedido> _ProdutoPorData = new ObservableCollection<ProdutoPorDataPedido>();

        private string _IdCliente = "";
        
        private string _TextoPesquisa = "";

        private ObservableCollection<ProdutoModel> _Produtos = new ObservableCollection<ProdutoModel>();

        //Função disparada ao ser clicado em um produto da lista
        private Func<ProdutoPorDataPedidoItem, Task> AddPedidoProdutoEvent = pItem => Task.CompletedTask;

        private List<TabelaPrecoProdutoModel> _produtosQueConstamTabelaPreco;
        private bool _FecharAoSelecionar;
        private ObservableCollection<string> _IdTabelasPrecoLiberadas;
        private int _QuantidadeCasasDecimaisProduto;
        private bool _OcultarQuantidadesEstoque;
        private SelecaoProdutoPorDataEnum _selecaoProdutoEnum;
        private bool _UsarPelaAbaPedido;
        private bool _IsLoading;
        #endregion

        #region Inicialização

        /// <summary>
        /// The page's data is loaded once here; later refreshes go through FiltraProduto.
        /// </summary>
        protected override async Task OnInitAsync()
        {
            await CarregarPagina();
        }

        /// <summary>
        /// Runs the empty-result check again once the page has first appeared.
        /// </summary>
        protected override async Task OnAfterFirstAppearingAsync()
        {
            await AlertarNenhumProdutoEncontrado();
        }

        /// <summary>
        /// ProdutoPorData is empty when no order in the window has an item left after filtering; a
        /// null collection skips the check.
        /// </summary>
        private async Task AlertarNenhumProdutoEncontrado()
        {
            //com aviso que o pedido não foi encontrado
            if (ProdutoPorData != null && ProdutoPorData.Count == 0)
            {
                Alert.DisplayToast("Nenhum pedido foi localizado para este cliente.", 3000);
                // Outside the order tab, an empty result closes the page, passing false to Close.
                if(!UsarPelaAbaPedido)
                    await this.Close(false);
            }
        }

        /// <summary>
        /// Order matters: the decimal setting must be loaded before FrameProduto formats
        /// quantities, and the price-table list must be ready before SelecionarProdutoPorData
        /// computes Ativo. Clearing first hides the previous groups while the load runs.
        /// </summary>
        public async Task CarregarPagina()
        {
            ProdutoPorData.Clear();
            IsLoading = true;

            try
            {
                // Read on each load, so a changed setting applies on the next call.
                QuantidadeCasasDecimaisProduto = await ConfigService.Get<int>(Config.PRODUTO_QUANTIDADE_DECIMAIS);
                OcultarQuantidadesEstoque = await ConfigService.Get<bool>(Config.FV_OCULTAR_QUANTIDADES_ESTOQUE);
                // Fills produtosQueConstamTabelaPreco, which the next line reads for every item.
                await ProdutosQueConstamTabelaPreco();
                // An empty filter keeps every item of every order in the window.
                await SelecionarProdutoPorData("");
            }
            finally
            {
                // Runs in finally, so the loading indicator is hidden even if a config read or
                // query throws.
                IsLoading = false;
            }

            // Reached only when loading did not throw, since an exception leaves the method after
            // the finally block.
            await this.AlertarNenhumProdutoEncontrado();
        }

        #endregion

        #region Método públicos

        /// <summary>
        /// Ativa o microfone para que possa ouvir uma palavra e assim usar ela como filtro da lista de produtos.
        /// </summary>
        private async Task Ouvir()
        {
            // An empty result leaves the current search text and list unchanged.
            string texto = await this.SpeechToText.StartSpeechToText("Deseja localizar qual produto?");
            if (texto.IsEmpty())
                return;

            // Setting TextoPesquisa first makes the entry show the spoken text that the list is
            // filtered by.
            this.TextoPesquisa = texto;
            await this.FiltraProduto(texto);
        }

        /// <summary>
        /// Abre o escaner do celular e assim usar o valor lido como filtro da lista de produtos.
        /// </summary>
        public async Task LerCodigoBarras()
        {
            // The callback runs with the value that was read, showing it in the entry and
            // filtering by it the same way voice input does.
            await this.Scanner.Scan(async pResult =>
            {
                this.TextoPesquisa = pResult;
                await this.FiltraProduto(pResult);
            });

        }

        #endregion

        #region Métodos protegidos

        /// <summary>
        /// Evento disparado ao mudar o texto do filtro do produto, faz uma pesquisa na base de dados e reorganiza a lista com os itens achados aplicando o filtro.
        /// </summary>
        protected async Task FiltraProduto(string pTexto = "")
        {   
            // The Entry's Completed event, the voice search and the barcode scan all reach the
            // query through this method.
            await this.SelecionarProdutoPorData(pTexto);
        }

        public async Task<string> FormataQuantidadeEstoque(decimal? pQuantidade)
        {
            // A null quantity shows as zero; with 2 decimals, 12.5 becomes "12.50".
            return pQuantidade.GetValueOrDefault().ToString($"F{QuantidadeCasasDecimaisProduto}").Trim();
        }

        public async Task<string> FormataPercentualDescontoAcrescimo(ProdutoPorDataPedidoItem pItem)
        {
            // Gives the absolute size of the discount or surcharge as a percentage of the gross
            // value without taxes, passing decimal.One to OrValue for the divisor. E.g. -10 on 200
            // gives 10 / 200 * 100 = 5, shown as "5.0000"; the sign is dropped because the row
            // label already says discount or surcharge.
            return Math.Round(System.Math.Abs(pItem.DescontoAcrescimo / pItem.ValorTotalBrutoSemImpostos.OrValue(decimal.One) * 100), 4).ToString("0.0000");
        }

        public async Task<string> FormataValorUnitarioLiquido(ProdutoPorDataPedidoItem pItem)
        {
            // Net value without taxes divided by quantity, rounded to 4 places and shown as
            // currency with 4 decimals, e.g. 90 / 4 = 22.5 gives 22.5000 in the culture's currency
            // format.
            return Math.Round(pItem.ValorTotalLiquidoSemImpostos / pItem.Quantidade.OrValue(decimal.One), 4).ToString("C4");
        }

        /// <summary>
        /// Builds the card for one order: a vertical stack of one grid per item. A null list gives
        /// an empty frame, and a null item still adds an empty grid.
        /// </summary>
        public async Task<Frame> FrameProduto(List<ProdutoPorDataPedidoItem> pProdutos)
        {
            var frame = new Frame()
            {
                Margin = new Thickness(5, 5, 5, 5),
                Padding = 0
            };
            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 5),
            };
            // The flag flips on each item, so backgrounds alternate white, light gray
            // (249,249,249), white, and so on, starting with white.
            bool cor = true;
            Color corFundo = Color.White;
            if (pProdutos != null)
                foreach (var produto in pProdutos)
                {
                    if (cor)
                    {
                        cor = false;
                        corFundo = Color.White;
                    }
                    else
                    {
                        cor = true;
                        corFundo = Color.FromRgb(249, 249, 249);
                    }

                    Grid grdLayout = new Grid()
                    {
                        BackgroundColor = corFundo,
                        ColumnSpacing = 0,
                        RowSpacing = 0,
                        Padding = new Thickness(5, 5, 5, 5),
                    };

                    if (produto != null)
                    {
                        // Column 0 holds the checkbox; descriptions, labels and values sit in
                        // columns 1 to 8 from row 1 down.
                        int linha = 1;
                        grdLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        //VERIFICA SE O PRODUTO ESTA ATIVO E SE ESTA NA TABELA DE PRECO
                        CheckBox chkProdutoList = null;
                        // The checkbox exists only outside the order tab and is visible only for
                        // active items; IsChecked is bound to the item's Selecionado, so ticking
                        // it marks the item itself.
                        if (!UsarPelaAbaPedido)
                        {
                            chkProdutoList = new CheckBox()
                            {
                                IsVisible = (produto.Ativo),
                                Margin = new Thickness(0, 0, 0, 0),
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                            }.Bind(CheckBox.IsCheckedProperty, nameof(produto.Selecionado), source: produto);

                            grdLayout.Children.Add(chkProdutoList, 0, 1);
                        }

                        Label lblDescricao = new Label
                        {
                            Text = produto.Descricao,
                            FontSize = 14,
                            FontAttributes = FontAttributes.Bold
                        };
                        // The description spans all eight content columns so long names are not
                        // cut to one column's width.
                        grdLayout.Children.Add(lblDescricao, 1, linha);
                        Grid.SetColumnSpan(lblDescricao, 8);

                        //Primeira Linha
                        linha++;
                        grdLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // Caption row: quantity at column 1 spanning 2, gross unit price at column
                        // 3 spanning 3, and net unit price at column 6 spanning 3; the value row
                        // below uses the same columns.
                        Label lblQuantidade = new Label { Text = "Quantidade: ", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 10 };
                        Label lblValorUnit = new Label { Text = "Unitário Bruto", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 10 };
                        Label lblValorUnitL = new Label { Text = "Unitário Líquido", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 10 };

                        grdLayout.Children.Add(lblQuantidade, 1, linha);
                        grdLayout.Children.Add(lblValorUnit, 3, linha);
                        grdLayout.Children.Add(lblValorUnitL, 6, linha);
                        Grid.SetColumnSpan(lblQuantidade, 2);
                        Grid.SetColumnSpan(lblValorUnit, 3);
                        Grid.SetColumnSpan(lblValorUnitL, 3);

                        //Segunda Linha
                        linha++;
                        grdLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        Label lblQuantidadeV = new Label { Text = await FormataQuantidadeEstoque(produto.Quantidade), VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 14 };
                        // The "C" format uses the current culture's currency symbol and its
                        // default decimals, unlike the 4-decimal net unit price beside it.
                        Label lblValorUnitV = new Label { Text = String.Format("{0:C}", produto.ValorUnitario), VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 14 };
                        Label lblValorUnitLV = new Label { Text = await FormataValorUnitarioLiquido(produto), VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 14 };

                        grdLayout.Children.Add(lblQuantidadeV, 1, linha);
                        grdLayout.Children.Add(lblValorUnitV, 3, linha);
                        grdLayout.Children.Add(lblValorUnitLV, 6, linha);
                        Grid.SetColumnSpan(lblQuantidadeV, 2);
                        Grid.SetColumnSpan(lblValorUnitV, 3);
                        Grid.SetColumnSpan(lblValorUnitLV, 3);

                        //Terceira Linha
                        linha++;
                        grdLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // A positive value is a surcharge; zero or a negative value is labelled as
                        // a discount, which matches the absolute value shown below it.
                        string percentualDescontoAcrescimo = produto.DescontoAcrescimo > 0 ? "%Acrescimo" : "%Desconto";
                        Label lblDescontoAcrescimo = new Label { Text = percentualDescontoAcrescimo, TextColor = Color.Gray, VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 10 };
                        // IPI and ST take one column each at 3 and 4, so the net total starts at
                        // column 6 like the unit prices above.
                        Label lblIpi = new Label { Text = "%IPI", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 10 };
                        Label lblST = new Label { Text = "%ST", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 10 };
                        Label lblValorFinal = new Label { Text = "Total Líquido", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 10 };

                        grdLayout.Children.Add(lblDescontoAcrescimo, 1, linha);
                        grdLayout.Children.Add(lblIpi, 3, linha);
                        grdLayout.Children.Add(lblST, 4, linha);
                        grdLayout.Children.Add(lblValorFinal, 6, linha);
                        Grid.SetColumnSpan(lblDescontoAcrescimo, 2);
                        Grid.SetColumnSpan(lblIpi, 1);
                        Grid.SetColumnSpan(lblST, 1);
                        Grid.SetColumnSpan(lblValorFinal, 3);

                        //Quarta Linha
                        linha++;
                        grdLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        Label lblDescontoAcrescimoV = new Label { Text = await FormataPercentualDescontoAcrescimo(produto), VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 14 };
                        // IPI and ST are the rates copied in SelecionarProdutoPorData, which
                        // stores 0 when the item has no tax object.
                        Label lblIpiV = new Label { Text = produto.Ipi.ToString("0.00"), VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 14 };
                        Label lblSTV = new Label { Text = produto.ST.ToString("0.00"), VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 14 };
                        Label lblValorFinalV = new Label { Text = String.Format("{0:C}", produto.ValorTotalLiquido), VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, FontSize = 14 };

                        grdLayout.Children.Add(lblDescontoAcrescimoV, 1, linha);
                        grdLayout.Children.Add(lblIpiV, 3, linha);
                        grdLayout.Children.Add(lblSTV, 4, linha);
                        grdLayout.Children.Add(lblValorFinalV, 6, linha);
                        Grid.SetColumnSpan(lblDescontoAcrescimoV, 2);
                        Grid.SetColumnSpan(lblIpiV, 1);
                        Grid.SetColumnSpan(lblSTV, 1);
                        Grid.SetColumnSpan(lblValorFinalV, 3);

                        //Caso seja selecionado o produto, chase a ação.
                        if (!UsarPelaAbaPedido && produto.Ativo)
                        {
                            // The checkbox spans the item's rows so it stays centered against the
                            // whole block.
                            Grid.SetRowSpan(chkProdutoList, 5);
                        }
                        else
                        {
                            // The handler field is read when the tap happens, so a handler set
                            // later through SetOnClickProduto still applies; each lambda captures
                            // its own foreach item.
                            grdLayout.SetTapCommand(() => this.AddPedidoProdutoEvent.Invoke(produto), false, false);
                        }
                    }

                    layout.Children.Add(grdLayout);
                }

            frame.Content = layout;
            return frame;
        }

        /// <summary>
        /// The context is disposed when the method returns, which is why ToList materializes the
        /// rows before then.
        /// </summary>
        protected async Task ProdutosQueConstamTabelaPreco()
        {
            using var db = DBContextFactory.NewDBContext();

            // A null table id is compared as an empty string, so it matches only if an empty id is
            // in the allowed list.
            if (IdTabelasPrecoLiberadas != null)
                produtosQueConstamTabelaPreco = db.TabelaPrecoProduto.QueryLista().Where(
                    preco => IdTabelasPrecoLiberadas.Contains(preco.Id_TabelaPreco ?? "")).ToList();
        }

        /// <summary>
        /// Monta a tabela com os produtos e a respectiva quantidade.
        /// </summary>
        protected async Task SelecionarProdutoPorData(string pTexto = "")
        {
            // Uppercasing makes the description match case-insensitive; the product id and barcode
            // are compared against the same uppercased, trimmed text.
            pTexto = pTexto.ToUpper().Trim();
            var produtosPorData = new List<ProdutoPorDataPedido>();

            IEnumerable<PedidoFVModel> pedidos;

            //cabecalho
            var diasFitro = await ConfigService.Get<int>(Config.FV_FILTRO_DIAS_PRODUTO_POR_DATA);
            var dataBase = DateTime.Now.AddDays(-diasFitro);

            // The includes load items and their products so descriptions and barcodes can be
            // filtered in memory. Orders are sorted newest day first, then by descending Id within
            // the same day.
            pedidos = await DBContextFactory.NewDBContext().PedidoFV
                .Include(p => p.Itens)
                    .ThenInclude(i => i.Id_ProdutoNavigation)
                .Where(pedido => 
                    pedido.Id_Cliente == IdCliente && 
                        (diasFitro == 0 || pedido.DateCreated > dataBase))
                .OrderByDescending(pedido => pedido.DateCreated.Date)
                    .ThenByDescending(pedido => pedido.Id)
                .ToObservableCollectionAsync();

            if (pedidos.Any())
            {
                foreach (var pedido in pedidos)
                {
                    var itensPedido = new List<ProdutoPorDataPedidoItem>();

                    //Itens
                    foreach (var itemPedido in pedido.Itens)
                    {
                        // An empty filter accepts every item, even one without a product;
                        // otherwise the product must exist and match by description substring,
                        // exact id or barcode substring.
                        if (string.IsNullOrEmpty(pTexto) ||
                                itemPedido.Id_ProdutoNavigation != null &&
                                (itemPedido.Id_ProdutoNavigation.Descricao.ToUpper().Contains(pTexto) ||
                                    itemPedido.Id_ProdutoNavigation.Id == pTexto ||
                                    itemPedido.Id_ProdutoNavigation.CodigoBarras.Contains(pTexto)))
                        {
                            // An item counts as active only if its product appears in one of the
                            // allowed price tables.
                            var contemProdutoNaTabela = produtosQueConstamTabelaPreco.Any(i => i.Id_Produto == itemPedido.Id_Produto);

                            // Copies the order item into the display model that FrameProduto
                            // renders.
                            itensPedido.Add(new ProdutoPorDataPedidoItem
                            {
                                Id = itemPedido.Id,
                                Id_Produto = itemPedido.Id_Produto,
                                Id_TabelaPreco = itemPedido.TabelaPreco.Id_TabelaPreco,
                                Quantidade = itemPedido.Quantidade,
                                ValorUnitario = itemPedido.ValorUnitario,
                                Ipi = itemPedido.Ipi != null ? itemPedido.Ipi.Aliquota : 0,
                                ST = itemPedido.ST != null ? itemPedido.ST.Aliquota : 0,
                                DescontoAcrescimo = itemPedido.DescontoAcrescimo,
                                ValorTotalLiquido = itemPedido.ValorTotalLiquido,
                                Descricao = itemPedido.Id_ProdutoNavigation?.Descricao ?? "PRODUTO " + itemPedido.Id_Produto + " NÃO LOCALIZADO",
                                Embalagem = itemPedido.Id_ProdutoNavigation?.Embalagem ?? "",
                                Ativo = itemPedido.Id_ProdutoNavigation != null && (contemProdutoNaTabela && itemPedido.Id_ProdutoNavigation.Ativo),
                            });
                        }
                    }

                    // Orders with no matching item are dropped, so a filter hides whole orders
                    // rather than showing empty cards.
                    if (itensPedido.Count > 0)
                        produtosPorData.Add(new ProdutoPorDataPedido
                        {
                            Id = pedido.PedidoPendente ? pedido.CodigoInterno : pedido.Id,
                            dataPedido = pedido.DateCreated.ToString("dd'/'MM'/'yyyy"),
                            produtoPorDataItems = itensPedido
                        });
                }
            }

            // Assigning a new collection raises PropertyChanged, which rebinds the list with the
            // filtered groups.
            this.ProdutoPorData = produtosPorData.ToObservableCollection();
        }

        /// <summary>
        /// Sets the action run when a tappable row is tapped; until this is called, the default
        /// handler does nothing.
        /// </summary>
        public void SetOnClickProduto(Func<ProdutoPorDataPedidoItem, Task> pAddPedidoProdutoEvent)
        {
            AddPedidoProdutoEvent = pAddPedidoProdutoEvent;
        }

        #endregion

        /// <summary>
        /// Sets the title and builds the whole view in code through GetView.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.Title = "Produto por Data";
            base.Content =  GetView();
        }
        
        /// <summary>
        /// Builds, top to bottom: a search bar, a loading indicator bound to IsLoading, and a list
        /// bound to ProdutoPorData. The search bar has an Entry bound to TextoPesquisa that filters
        /// on Completed, a mic button hidden on iOS, a barcode button and a placeholder label. The
        /// button area is 30 wide on iOS and 60 elsewhere because the mic is not shown there.
        /// </summary>
        public View GetView() 
        {
            return new StackLayout()
                .WithChildren(
                    new Frame()
                    {                        
                        Margin = new Thickness(5,5,5,0),
                        Padding = new Thickness(10, 0, 10, 0)
                    }.WithContent(
                        new InputGroup(
                            () =>                            
                                new Entry()
                                    .Bind(this, c => c.TextoPesquisa, BindingMode.Default, null)
                                    .OnCompleted(FiltraProduto, true)
                        ,() => 
                            new FlexLayout()
                                .WithWidthRequest(Device.RuntimePlatform == Device.iOS ? 30 : 60)
                                .WithChildren(
                                    new IconButton(MaterialIconsEnum.mic)
                                        .WithIsVisible(Device.RuntimePlatform != Device.iOS)
                                        .WithMargin(0, 0, 15, 0)
                                        .BindSetDynamicResource(Button.TextColorProperty, nameof(TemaStyle.PlaceholderColor))
                                        .SetTapCommand(Ouvir, false, false),
                                    new IconButton()
                                        .WithMargin(0, 0, 10, 0)
                                        .SetImageResource("CyleRa.Assets.Images.barcode_scan.svg", TemaStyle.PlaceholderColor, 30)
                                        .BindSetDynamicResource(Button.TextColorProperty, nameof(TemaStyle.PlaceholderColor))
                                        .SetTapCommand(LerCodigoBarras, true, false)
                                ),
                        null
                        , () =>
                            new Label()
                            {
                                Text = "Localizar por nome, código interno ou código de barras",
                                InputTransparent = true,
                                LineBreakMode = LineBreakMode.TailTruncation
                            }.SetFontSize(14)
                        )
                    ),
                    new ActivityIndicator()
                    {
                        IsRunning = true,
                        Color = Color.Black
                    }.Bind(this, c => c.IsLoading, BindingMode.Default, VisualElement.IsVisibleProperty),
                    new ListTyped<ProdutoPorDataPedido>()
                    {
                        DefaultHeightCell = 200
                    }.BindItemsSource(this, c => c.ProdutoPorData)
                        .SetItemTemplate(
                        async pListaItens =>
                        {
                            // Each order's template is an order header with the date and id,
                            // followed by the card that FrameProduto builds for that order's
                            // items.
                            return new StackLayout()
                            {
                                Orientation = StackOrientation.Vertical,
                                Children =
                                {
                                    new Label()
                                    {
                                        Text = pListaItens.dataPedido + " Pedido: " + pListaItens.Id,
                                        Padding = new Thickness(10, 10, 10, 0),
                                        FontAttributes = FontAttributes.Bold,
                                        TextColor = TemaStyle.TitleTextColor
                                    }.SetFontSize(17),
                                    await FrameProduto(pListaItens.produtoPorDataItems)
                                }
                            };
                        })
                );
        }
    }
}
