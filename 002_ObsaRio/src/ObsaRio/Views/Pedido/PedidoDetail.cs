/*
 * Drives the order entry screen as a tabbed page. One of Carregar, CarregarLeitura, CarregarCopia
 * or NovoParaCliente records which order to open and the edit and read-only flags; OnInitAsync
 * then loads or creates the PedidoFVModel, and CarregaDadosCliente fills the client name, delivery
 * addresses and allowed price tables. Header pickers and item entries call small handlers that
 * check PermiteEditar and hand the change, with Pedido, to the order services, while the views
 * bind to Pedido and its items to show the results. Product list, barcode, past-orders page and
 * history tab all add products through AdicionarProduto, which draws on IdTabelasPrecoLiberadas,
 * recomputed whenever the client or delivery address changes.
 */
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.TipoFreteNFe;
using TaldaNo.Configuracoes;
using TaldaNo.Enderecos;
using TaldaNo.Pedidos;
using TaldaNo.Pessoas;
using TaldaNo.Produtos;
using CyleRa.Components;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Util;
using CyleRa.DataBase;
using CyleRa.Services;
using CyleRa.Services.GeolocationService;
using ObsaRio.Views.Cliente;
using ObsaRio.Views.Produto;
using ObsaRio.Views.Produto.List.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace ObsaRio.Views.Pedido
{
    /// <summary>
    /// Order entry: a new order (NewPedido), a pending order to edit (Carregar), a sent order to read (CarregarLeitura),
    /// a copy of an order (CarregarCopia) or a new order for a client (NovoParaCliente).
    /// Tab "Pedido": client, order type, payment condition, delivery address, freight, notes and totals.
    /// Tab "Itens": the items (price table, quantity, discount, net unit price, IPI, ST, total), variations, product list and barcode.
    /// Tab "Produto por Data" (FV_HABILITAR_ABA_HISTORICO_VENDA): the client's past orders, a tap adds the product.
    /// Every rule (prices, discounts, taxes, credit, validation) is PedidoFVService's and ItemPedidoFVService's.
    /// </summary>
    public class PedidoDetail : BaseTabbedPage
    {
        #region Services
        /// <summary>
        /// Prices, discounts, taxes and order changes are delegated to these services; the page
        /// passes them the current Pedido and the item being edited.
        /// </summary>
        private readonly PedidoFVService PedidoService;
        private readonly ItemPedidoFVService ItemPedidoService;
        private readonly DescontoPedidoFVService DescontoPedidoService;
        private readonly ImpostoPedidoFVService ImpostoPedidoService;
        private readonly ClienteService ClienteService;
        private readonly RepresentanteService RepresentanteService;
        private readonly Scanner Scanner;
        private readonly GeolocationService GeolocationService;
        #endregion

        #region Propriedades
        /// <summary>
        /// Replaced whole by OnInitAsync; bindings reach Pedido.ValorTotal, Pedido.Itens and the
        /// other order fields through this property, so raising PropertyChanged here makes them
        /// read the new order.
        /// </summary>
        private PedidoFVModel _Pedido = new PedidoFVModel();
        public PedidoFVModel Pedido { get => _Pedido; set { if (Equals(_Pedido, value)) return; _Pedido = value; OnPropertyChanged(); } }

        /// <summary>
        /// Built by CarregaDadosCliente from the client's trade and legal names; the ordinal
        /// comparison skips the change notice when the text is unchanged.
        /// </summary>
        private string _NomeCliente = "";
        public string NomeCliente { get => _NomeCliente; set { if (string.Equals(_NomeCliente, value, StringComparison.Ordinal)) return; _NomeCliente = value; OnPropertyChanged(); } }

        /// <summary>
        /// The delivery address picker is bound to this property and reloads its items when it
        /// changes; GetTabelasPrecoLiberadas also reads it, so it must be filled before the price
        /// tables are computed.
        /// </summary>
        private ObservableCollection<ClienteEnderecoModel> _Enderecos = new ObservableCollection<ClienteEnderecoModel>();
        public ObservableCollection<ClienteEnderecoModel> Enderecos { get => _Enderecos; set { if (Equals(_Enderecos, value)) return; _Enderecos = value; OnPropertyChanged(); } }

        /// <summary>
        /// Ids of the price tables the order may use, with the client's default table first;
        /// AdicionarProduto, each item's price picker and the history page all read it.
        /// </summary>
        private ObservableCollection<string> _IdTabelasPrecoLiberadas = new ObservableCollection<string>();
        public ObservableCollection<string> IdTabelasPrecoLiberadas { get => _IdTabelasPrecoLiberadas; set { if (Equals(_IdTabelasPrecoLiberadas, value)) return; _IdTabelasPrecoLiberadas = value; OnPropertyChanged(); } }

        /// <summary>
        /// PermiteEditar has no setter of its own, so its change notice is raised here too, keeping
        /// the IsEnabled bindings in step.
        /// </summary>
        private bool _SomenteLeitura;
        public bool SomenteLeitura { get => _SomenteLeitura; set { if (_SomenteLeitura == value) return; _SomenteLeitura = value; OnPropertyChanged(); OnPropertyChanged(nameof(PermiteEditar)); } }

        public bool PermiteEditar => !SomenteLeitura;

        /// <summary>
        /// True when the order already exists (edited or read); false for a new or copied order,
        /// which makes Salvar record the location and pass true as SavePedido's last argument.
        /// </summary>
        private bool _Editar;
        public bool Editar { get => _Editar; set { if (_Editar == value) return; _Editar = value; OnPropertyChanged(); } }

        /// <summary>
        /// Only offers "Copiar pedido" in MaisOpcoes when the order is also read-only.
        /// </summary>
        private bool _PermiteCopiar;
        public bool PermiteCopiar { get => _PermiteCopiar; set { if (_PermiteCopiar == value) return; _PermiteCopiar = value; OnPropertyChanged(); } }

        /// <summary>
        /// Read from configuration in OnInitAsync; with 2, FormataQuantidade(3m) yields 3 with two
        /// decimals in the current culture's format, and the quantity entries accept two decimals.
        /// </summary>
        protected int QuantidadeCasasDecimais { get; set; }
        /// <summary>
        /// Together with PermiteEditar, decides whether the "Produto por Data" tab is built.
        /// </summary>
        protected bool HabilitarAbaHistorico { get; set; }
        #endregion

        /// <summary>
        /// Set by the opening methods before OnInitAsync reads them; IdPedidoCopia is checked
        /// first, then IdPedido, and with neither a new order is created.
        /// </summary>
        private string IdPedido;
        private string IdPedidoCopia;
        private string IdClienteInicial;
        private string IdEnderecoInicial;
        /// <summary>
        /// Only built for editable orders with the history tab enabled; null means
        /// InitializeComponent adds no third tab and CarregaDadosCliente skips it.
        /// </summary>
        private ProdutoListVendaAgrupadaDataPage HistoricoPage;

        public PedidoDetail(PedidoFVService pPedidoService, ItemPedidoFVService pItemPedidoService,
            DescontoPedidoFVService pDescontoPedidoService, ImpostoPedidoFVService pImpostoPedidoService,
            ClienteService pClienteService, RepresentanteService pRepresentanteService, Scanner pScanner,
            GeolocationService pGeolocationService, IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
            // The constructor only stores the services; nothing is loaded until an opening method
            // has run and OnInitAsync is called.
            PedidoService = pPedidoService;
            ItemPedidoService = pItemPedidoService;
            DescontoPedidoService = pDescontoPedidoService;
            ImpostoPedidoService = pImpostoPedidoService;
            ClienteService = pClienteService;
            RepresentanteService = pRepresentanteService;
            Scanner = pScanner;
            GeolocationService = pGeolocationService;
        }

        #region Abertura

        /// <summary>Opens a pending order to edit.</summary>
        public async Task Carregar(string pIdPedido)
        {
            // Only the Id and flags are stored here; OnInitAsync may still switch the page to
            // read-only if the loaded order is no longer pending.
            IdPedido = pIdPedido;
            Editar = true;
            SomenteLeitura = false;
        }

        /// <summary>Opens an order read-only (a sent order); pPermiteCopiar offers a new order copied from it.</summary>
        public async Task CarregarLeitura(string pIdPedido, bool pPermiteCopiar)
        {
            // Editar is true because the order exists, which also keeps Salvar from treating it as
            // new.
            IdPedido = pIdPedido;
            Editar = true;
            SomenteLeitura = true;
            PermiteCopiar = pPermiteCopiar;
        }

        /// <summary>A new order copied from another (same client, type, payment condition, items and notes).</summary>
        public async Task CarregarCopia(string pIdPedidoBase)
        {
            // Editar stays false so the saved copy is stored as a new order with its own location.
            IdPedidoCopia = pIdPedidoBase;
            Editar = false;
            SomenteLeitura = false;
            SemLoadInicializacao = true; // the client's credit notice may open while the copy loads
        }

        /// <summary>A new order for a client, delivered at one of its addresses.</summary>
        public async Task NovoParaCliente(string pIdCliente, string pIdEndereco = null)
        {
            // A null address lets CarregaDadosCliente fall back to the client's first address.
            IdClienteInicial = pIdCliente;
            IdEnderecoInicial = pIdEndereco;
            Editar = false;
            SomenteLeitura = false;
            SemLoadInicializacao = true; // the client's credit notice may open while the order loads
        }

        /// <summary>
        /// Runs after the opening method; it decides the final SomenteLeitura value and builds
        /// HistoricoPage, both of which InitializeComponent reads.
        /// </summary>
        protected override async Task OnInitAsync()
        {
            // Loaded before the order because HistoricoPage creation below depends on the history
            // setting.
            QuantidadeCasasDecimais = await ConfigService.Get<int>(Config.PRODUTO_QUANTIDADE_DECIMAIS);
            HabilitarAbaHistorico = await ConfigService.Get<bool>(Config.FV_HABILITAR_ABA_HISTORICO_VENDA);

            var dbContext = DBContextFactory.NewDBContext();
            // A copy wins over an Id to open; with neither, a new order is created.
            if (!IdPedidoCopia.IsEmpty())
            {
                // The base order is read in full and cloned by the service, so the copy starts
                // with the base order's client, items and notes but is saved as a new order.
                PedidoFVModel pedidoBase = await dbContext.PedidoFV.GetPedidoForCadastro(IdPedidoCopia);
                Pedido = await PedidoService.ClonePedido(pedidoBase);
            }
            else if (IdPedido.IsEmpty())
            {
                // The client is set after the order exists; the delivery address is assigned after
                // TrocaClientePedido so it refers to the client just set, and CarregaDadosCliente
                // later replaces it with the first address if it is not one of that client's.
                Pedido = await PedidoService.NewPedido();
                if (!IdClienteInicial.IsEmpty())
                {
                    await PedidoService.TrocaClientePedido(Pedido, IdClienteInicial);
                    if (!IdEnderecoInicial.IsEmpty())
                        Pedido.Id_EnderecoEntrega = IdEnderecoInicial;
                }
            }
            else
            {
                // Even when opened through Carregar, an order that is no longer pending becomes
                // read-only here.
                Pedido = await dbContext.PedidoFV.GetPedidoForCadastro(IdPedido);
                if (!Pedido.PedidoPendente)
                    SomenteLeitura = true;
            }

            // Checked after the read-only switch above, so a sent order gets no history tab even
            // when opened for editing.
            if (HabilitarAbaHistorico && PermiteEditar)
            {
                HistoricoPage = PageFactory.GetPage<ProdutoListVendaAgrupadaDataPage>(true);
                HistoricoPage.UsarPelaAbaPedido = true;
                // A tap on the history tab adds the product with the table and quantity of that
                // past sale.
                HistoricoPage.SetOnClickProduto(pItem => AdicionarProduto(pItem.Id_Produto, pItem.Id_TabelaPreco, pItem.Quantidade));
            }

            // Needs Pedido set, since the client, address and table filters all come from it.
            await CarregaDadosCliente();
        }

        /// <summary>Addresses, allowed price tables and the past orders of the order's client.</summary>
        private async Task CarregaDadosCliente()
        {
            // With no client, cliente stays null: the name is empty and the client default-table
            // rule is skipped.
            ClienteModel cliente = null;
            if (!Pedido.Id_Cliente.IsEmpty())
                cliente = await DBContextFactory.NewDBContext().Cliente.GetAsync(Pedido.Id_Cliente);

            // E.g. Fantasia "Loja Azul" and Nome "Azul Comercio" give "Loja Azul (Azul Comercio)";
            // an empty Fantasia shows Nome alone.
            NomeCliente = cliente == null ? "" : (cliente.Fantasia.IsEmpty() ? cliente.Nome : $"{cliente.Fantasia} ({cliente.Nome})");
            Enderecos = await ClienteService.GetEnderecosCliente(Pedido.Id_Cliente);
            // Only editable orders are corrected: a missing or foreign address becomes the first
            // of the client's, or null if the client has none; read-only orders keep their stored
            // address.
            if (PermiteEditar && !Enderecos.Any(e => e.Id == Pedido.Id_EnderecoEntrega))
                Pedido.Id_EnderecoEntrega = Enderecos.FirstOrDefault()?.Id;
            // Must follow the address correction because the table filter uses the delivery
            // address's state.
            IdTabelasPrecoLiberadas = await GetTabelasPrecoLiberadas(cliente);

            // The history tab receives the client and tables on every client change, but only
            // loads its list when there is a client.
            if (HistoricoPage != null)
            {
                HistoricoPage.IdCliente = Pedido.Id_Cliente ?? "";
                HistoricoPage.IdTabelasPrecoLiberadas = IdTabelasPrecoLiberadas;
                if (!Pedido.Id_Cliente.IsEmpty())
                    await HistoricoPage.CarregarPagina();
            }
        }

        /// <summary>
        /// The representative's price tables (all when none is assigned), only the client's own table when
        /// FV_TABELA_PRECO_CLIENTE is on, and only tables for the delivery address's state (or for any state).
        /// </summary>
        private async Task<ObservableCollection<string>> GetTabelasPrecoLiberadas(ClienteModel pCliente)
        {
            var dbContext = DBContextFactory.NewDBContext();
            // Starts from the tables the representative may use, narrowed by RepresentanteService.
            IQueryable<TabelaPrecoModel> query = await RepresentanteService.FiltraTabelasPrecoLiberadas(dbContext.TabelaPreco.QueryLista());
            // Materialised here so the filters below run in memory.
            List<TabelaPrecoModel> tabelas = await query.ToListAsync();

            // With FV_TABELA_PRECO_CLIENTE on and a default table set, only that table survives;
            // if the representative filter removed it, the list ends up empty.
            if (pCliente != null && !pCliente.Id_TabelaPrecoPadrao.IsEmpty() && await ConfigService.Get<bool>(Config.FV_TABELA_PRECO_CLIENTE))
                tabelas = tabelas.Where(t => t.Id == pCliente.Id_TabelaPrecoPadrao).ToList();

            // Looked up in Enderecos, so with no matching address the state filter is skipped.
            ClienteEnderecoModel endereco = Enderecos.FirstOrDefault(e => e.Id == Pedido.Id_EnderecoEntrega);
            if (endereco != null)
            {
                string estado = endereco.Estado.ToString();
                // Tables with no EstadoDestino fit any state; otherwise the trimmed value is
                // compared case-insensitively, so " sp " matches SP.
                tabelas = tabelas.Where(t => t.EstadoDestino.IsEmpty() || string.Equals(t.EstadoDestino.Trim(), estado, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            // OrderBy on a bool puts false first and keeps the rest in order, so [A, B, C] with
            // default B becomes [B, A, C]; with no client every key is true and the order is
            // unchanged. AdicionarProduto takes the first table with a price, so this makes the
            // default table preferred.
            return tabelas.OrderBy(t => t.Id != pCliente?.Id_TabelaPrecoPadrao).Select(t => t.Id).ToObservableCollection();
        }

        #endregion

        #region Cabeçalho

        private async Task SelecionarCliente()
        {
            // The list closes on selection and blocks inactive clients, so only an active client
            // or null comes back.
            var page = PageFactory.GetPage<ClienteListPage>();
            page.FecharAoSelecionar = true;
            page.NaoPermiteSelecionarInativos = true;
            await page.Show(TipoAberturaEnum.Normal);
            ClienteModel cliente = await page.WaitReturn();

            // Cancelling or picking the current client changes nothing, leaving the items and
            // tables as they were.
            if (cliente == null || cliente.Id == Pedido.Id_Cliente)
                return;

            // The service switches the client first; the addresses and tables are then reloaded
            // for the new one.
            await PedidoService.TrocaClientePedido(Pedido, cliente.Id);
            await CarregaDadosCliente();
        }

        private async Task TrocaTipoPedido(TipoPedidoModel pTipoPedido)
        {
            // Null selections and read-only orders are ignored.
            if (pTipoPedido != null && PermiteEditar)
                await PedidoService.TrocaTipoPedido(Pedido, pTipoPedido.Id);
        }

        private async Task TrocaCondicaoPagamento(CondicaoPagamentoModel pCondicao)
        {
            // Bonus orders keep their payment condition; the picker is also hidden for them.
            if (pCondicao != null && PermiteEditar && !Pedido.Bonificacao)
                await PedidoService.TrocaCondicaoPagamento(Pedido, pCondicao.Id);
        }

        private async Task TrocaEnderecoEntrega(ClienteEnderecoModel pEndereco)
        {
            // Re-selecting the current address does nothing, so tables are only recomputed on an
            // actual change.
            if (pEndereco == null || !PermiteEditar || pEndereco.Id == Pedido.Id_EnderecoEntrega)
                return;

            Pedido.Id_EnderecoEntrega = pEndereco.Id;
            // The client is read again so the default-table rule and the new address's state apply
            // together.
            IdTabelasPrecoLiberadas = await GetTabelasPrecoLiberadas(await DBContextFactory.NewDBContext().Cliente.GetAsync(Pedido.Id_Cliente));
        }

        private static string DescricaoEndereco(ClienteEnderecoModel pEndereco)
        {
            // E.g. "Entrega: Rua A, 10 - Centro (SP)".
            return $"{pEndereco.Tipo}: {pEndereco.Logradouro}, {pEndereco.Numero} - {pEndereco.Bairro} ({pEndereco.Estado})";
        }

        #endregion

        #region Itens

        /// <summary>
        /// Adds a product: with variations it opens ProdutoVariacao for the quantities; without, it adds the quantity
        /// (the product's multiple, or 1) to the item of the same product and table, or a new item.
        /// </summary>
        public async Task AdicionarProduto(string pIdProduto, string pIdTabelaPreco = null, decimal pQuantidade = 0m)
        {
            // Read-only orders silently ignore adds, including taps from the history tab.
            if (SomenteLeitura)
                return;

            // Price tables depend on the client, so no product can be priced without one.
            if (Pedido.Id_Cliente.IsEmpty())
                throw new ValmelorException("Selecione o cliente antes de incluir produtos.");

            var dbContext = DBContextFactory.NewDBContext();
            // An unknown Id raises a message with the Id, since there is no description to show.
            ProdutoModel produto = await dbContext.Produto.GetAsync(pIdProduto)
                ?? throw new ValmelorException($"Produto {pIdProduto} não encontrado!");

            if (!produto.Ativo)
                throw new ValmelorException($"O produto {produto.Descricao} está inativo!");

            // Products with variations take their quantities on the ProdutoVariacao page instead
            // of here.
            bool possuiVariacoes = await dbContext.ProdutoVariacao.AnyAsync(v => v.Id_Produto == produto.Id);

            // Prices of the product across the allowed tables only, without variation.
            ObservableCollection<TabelaPrecoProdutoModel> precos = await ItemPedidoService.GetPrecosProduto(produto.Id, IdTabelasPrecoLiberadas, null);
            // The requested table is tried first, then the allowed tables in order; the first with
            // a price wins. With allowed [B, A], prices in both and A requested, A is used; with
            // none requested, B. A requested table outside the allowed list has no price here and
            // is skipped.
            string idTabelaPreco = IdTabelasPrecoLiberadas.Prepend(pIdTabelaPreco).FirstOrDefault(t => precos.Any(p => p.Id_TabelaPreco == t));
            // The item is built before the price check so the variation page can work with it even
            // when no table was found.
            PedidoFVItemModel item = await ItemPedidoService.NewItem(Pedido, produto.Id, idTabelaPreco, 0m, 0m, IdTabelasPrecoLiberadas);
            // A missing table is only an error for products without variations.
            if (idTabelaPreco.IsEmpty() && !possuiVariacoes)
                throw new ValmelorException($"O produto {produto.Descricao} não possui preço nas tabelas liberadas para este pedido!");

            // Cancelling the variation page returns false and leaves the order untouched;
            // confirming falls through to AddItemPedido.
            if (possuiVariacoes)
            {
                var variacaoPage = PageFactory.GetPage<ProdutoVariacao>();
                await variacaoPage.Carrega(item, Pedido, IdTabelasPrecoLiberadas, true);
                await variacaoPage.Show(TipoAberturaEnum.Normal);
                if (!await variacaoPage.WaitReturn())
                    return;
            }
            else
            {
                // A given quantity wins; otherwise the product's multiple, e.g. 6, or 1 when the
                // multiple is zero.
                decimal quantidade = pQuantidade > 0 ? pQuantidade : (produto.QuantidadeMultipla > 0 ? produto.QuantidadeMultipla : 1m);

                // An item matches when it has the same product, no variations and the same price
                // entry, so the same product in another table becomes a separate item.
                PedidoFVItemModel existente = Pedido.Itens.FirstOrDefault(i => i.Id_Produto == produto.Id
                    && !i.Variacoes.Any()
                    && i.TabelaPreco.Id_PrecoProduto == item.TabelaPreco.Id_PrecoProduto);
                if (existente != null)
                {
                    // The quantity is summed into the existing item, e.g. 6 + 6 = 12, and the new
                    // item is dropped.
                    await ItemPedidoService.AlteraQuantidadeItem(existente, existente.Quantidade + quantidade, Pedido);
                    Alert.DisplayToast($"Quantidade de {produto.Descricao?.Trim()} alterada para {FormataQuantidade(existente.Quantidade)}.");
                    return;
                }

                // The quantity is set before the item joins the order so the service can price it
                // first.
                await ItemPedidoService.AlteraQuantidadeItem(item, quantidade, Pedido);
            }

            // Reached both for new plain items and for confirmed variation items.
            await ItemPedidoService.AddItemPedido(Pedido, item);
            Alert.DisplayToast($"Produto {produto.Descricao?.Trim()} incluído no pedido.");
        }

        private async Task SelecionarProduto()
        {
            if (Pedido.Id_Cliente.IsEmpty())
                throw new ValmelorException("Selecione o cliente antes de incluir produtos.");

            // The list closes on selection; a cancelled selection returns null and adds nothing.
            var page = PageFactory.GetPage<ProdutoListPage>();
            page.FecharAoSelecionar = true;
            await page.Show(TipoAberturaEnum.Normal);
            ProdutoModel produto = await page.WaitReturn();

            if (produto != null)
                await AdicionarProduto(produto.Id);
        }

        private async Task LerCodigoBarras()
        {
            if (Pedido.Id_Cliente.IsEmpty())
                throw new ValmelorException("Selecione o cliente antes de incluir produtos.");

            // Exceptions from the lookup or from AdicionarProduto are handled inside the callback
            // through Error.HandleException rather than escaping from it.
            await Scanner.Scan(async pCodigo =>
            {
                try
                {
                    // A null code is searched as an empty string.
                    ProdutoModel produto = await DBContextFactory.NewDBContext().Produto.QueryProdutoFromInventario(pCodigo ?? "");
                    if (produto == null)
                    {
                        Alert.DisplayToast($"Nenhum produto com o código de barras {pCodigo}.");
                        return;
                    }

                    await AdicionarProduto(produto.Id);
                }
                catch (Exception ex)
                {
                    await Error.HandleException(ex);
                }
            });
        }

        /// <summary>The client's past orders ("Produto por Data"): the products checked there are added on return.</summary>
        private async Task AbrirProdutoPorData()
        {
            if (Pedido.Id_Cliente.IsEmpty())
                throw new ValmelorException("Selecione o cliente para consultar os produtos por data.");

            var page = PageFactory.GetPage<ProdutoListVendaAgrupadaDataPage>();
            page.IdCliente = Pedido.Id_Cliente;
            page.IdTabelasPrecoLiberadas = IdTabelasPrecoLiberadas;
            page.UsarPelaAbaPedido = false;
            // In this mode a tap only explains why the product cannot be added; the checked
            // products are read after the page closes.
            page.SetOnClickProduto(async pItem =>
                Alert.DisplayToast($"O produto {pItem.Descricao} está inativo ou fora das tabelas de preço liberadas."));
            await page.Show(TipoAberturaEnum.Normal);
            // Waits for the page to close before reading the selections.
            await page.WaitClose();

            // Null groups or item lists count as empty.
            var selecionados = (page.ProdutoPorData ?? new ObservableCollection<ProdutoPorDataPedido>())
                .SelectMany(p => p.produtoPorDataItems ?? new List<ProdutoPorDataPedidoItem>())
                .Where(i => i.Selecionado)
                .ToList();

            // Products are added one at a time; an exception stops the loop, and the products
            // already added stay in the order.
            foreach (var item in selecionados)
                await AdicionarProduto(item.Id_Produto, item.Id_TabelaPreco, item.Quantidade);
        }

        private async Task RemoverItem(PedidoFVItemModel pItem)
        {
            // Nothing is removed unless the user confirms.
            if (!await Alert.DisplayAlert("Atenção!", "Deseja remover este produto do pedido?", "Sim", "Não"))
                return;

            await PedidoService.RemoveProduto(Pedido, pItem);
        }

        private async Task AbrirVariacoes(PedidoFVItemModel pItem)
        {
            var page = PageFactory.GetPage<ProdutoVariacao>();
            // Read-only orders open the variation page without editing.
            await page.Carrega(pItem, Pedido, IdTabelasPrecoLiberadas, PermiteEditar);
            await page.Show(TipoAberturaEnum.Normal);
            await page.WaitReturn();
        }

        private async Task AlterarQuantidade(PedidoFVItemModel pItem, string pTexto)
        {
            // Runs on every text change; empty text gives 0 through ParseDecimal, and unparseable
            // text is ignored.
            decimal? quantidade = ParseDecimal(pTexto);
            if (quantidade == null || !PermiteEditar)
                return;

            await ItemPedidoService.AlteraQuantidadeItem(pItem, quantidade.Value, Pedido);
        }

        /// <summary>Discount typed as a positive percentage (a negative one is a surcharge).</summary>
        private async Task AlterarDesconto(PedidoFVItemModel pItem, string pTexto)
        {
            // Runs on both Completed and LostFocus, so the same value may be applied twice.
            decimal? percentual = ParseDecimal(pTexto);
            if (percentual == null || !PermiteEditar)
                return;

            // The sign is flipped: typing 5 means a 5% discount and is passed as -5; typing -5
            // passes +5, a surcharge.
            await ItemPedidoService.RecalculaDescontoPorPercentual(pItem, Pedido, -percentual.Value);
        }

        private async Task AlterarUnitarioLiquido(PedidoFVItemModel pItem, string pTexto)
        {
            decimal? valor = ParseDecimal(pTexto);
            if (valor == null || !PermiteEditar)
                return;

            // The service works the prices back from the typed net unit value.
            await ItemPedidoService.AjustaValorUnitarioLiquido(pItem, Pedido, valor.Value);
        }

        private async Task TrocaTabelaPreco(PedidoFVItemModel pItem, TabelaPrecoProdutoModel pPreco)
        {
            // The item keeps its product but takes the price entry from the selected table.
            if (pPreco != null && PermiteEditar)
                await ItemPedidoService.TrocaPrecoProduto(pItem, pPreco.Id, Pedido);
        }

        private async Task<string> GetDescricaoProduto(PedidoFVItemModel pItem)
        {
            // Uses the loaded navigation when present and reads the product otherwise.
            ProdutoModel produto = pItem.Id_ProdutoNavigation ?? await DBContextFactory.NewDBContext().Produto.GetAsync(pItem.Id_Produto);
            if (produto == null)
                return "PRODUTO " + pItem.Id_Produto + " NÃO LOCALIZADO";

            // E.g. code "123", description "Parafuso " and packaging "CX 100" give "123 - Parafuso
            // CX 100".
            string descricao = $"{produto.CodigoInterno} - {produto.Descricao?.Trim()}" + (produto.Embalagem.IsEmpty() ? "" : " " + produto.Embalagem.Trim());
            if (!pItem.Id_Variacao.IsEmpty())
            {
                // Resolved at call time; if the service is not available, the description omits
                // the variation.
                var variacaoService = ServiceProvider.GetService(typeof(ProdutoVariacaoService)) as ProdutoVariacaoService;
                if (variacaoService != null)
                    descricao += " - " + await variacaoService.GetDecricaoVariacao(pItem.Id_Variacao);
            }

            return descricao;
        }

        private decimal PercentualDesconto(PedidoFVItemModel pItem)
        {
            // Negated to show a discount as positive and rounded to even: -12.345 becomes 12.34.
            return Math.Round(-DescontoPedidoService.ApuraPercentualDesconto(pItem), 2);
        }

        private string FormataQuantidade(decimal pQuantidade)
        {
            // Uses the configured number of decimals in the current culture.
            return pQuantidade.ToString($"N{QuantidadeCasasDecimais}", CultureInfo.CurrentCulture);
        }

        private static decimal? ParseDecimal(string pTexto)
        {
            // Blank text counts as zero rather than invalid.
            if (string.IsNullOrWhiteSpace(pTexto))
                return 0m;

            // NumberStyles.Number accepts sign and group separators but not currency or percent
            // signs, so those are stripped first; "10%" parses as 10.
            string texto = pTexto.Trim().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, "").Replace("%", "").Trim();
            if (decimal.TryParse(texto, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal valor))
                return valor;

            // Null tells callers to ignore the input.
            return null;
        }

        #endregion

        #region Ações

        private async Task Salvar()
        {
            // Read-only orders are never saved.
            if (SomenteLeitura)
                return;

            // Only new and copied orders record where they were taken.
            if (!Editar)
                await RegistraLocalizacao();

            // The last argument is true for new orders.
            await PedidoService.SavePedido(Pedido, null, !Editar);
            // Set so the order counts as existing from now on.
            Editar = true;

            Alert.DisplayToast($"Pedido {Pedido.CodigoInterno} salvo!");
            await Close(true);
        }

        /// <summary>Where the order was taken: the phone's last known position, when it has one (no question to the person).</summary>
        private async Task RegistraLocalizacao()
        {
            // Without location permission the order is saved with no position.
            if (!await GeolocationService.VerificarPossuiPermissaoLocalizacao())
                return;

            // The last known position can be null, and then nothing is recorded.
            var localizacao = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
            if (localizacao != null)
                await PedidoService.SetarLatitudeLongitude(Pedido, localizacao.Latitude, localizacao.Longitude);
        }

        /// <summary>
        /// Options are built from the order's state; the labels added here must match the switch
        /// cases below.
        /// </summary>
        private async Task MaisOpcoes()
        {
            var opcoes = new List<string>();
            if (Editar)
                opcoes.Add("Gerar PDF");
            if (!Pedido.Id_Cliente.IsEmpty())
                opcoes.Add("Contas a receber do cliente");
            if (SomenteLeitura && PermiteCopiar)
                opcoes.Add("Copiar pedido");
            // Only saved, editable, pending orders can be deleted.
            if (Editar && !SomenteLeitura && Pedido.PedidoPendente)
                opcoes.Add("Excluir pedido");

            // With no options the sheet is not shown.
            if (opcoes.Count == 0)
                return;

            // Cancelling yields a value matching no case, so nothing happens.
            string opcao = await Alert.DisplayActionSheet("Selecione a opção desejada:", "Cancelar", null, opcoes.ToArray());
            switch (opcao)
            {
                case "Gerar PDF":
                    await PedidoService.GerarPDFApi(Pedido.Id);
                    break;
                case "Contas a receber do cliente":
                    await PedidoService.BuscarContasAReceber(Pedido.Id_Cliente);
                    break;
                case "Copiar pedido":
                    await CopiarPedido();
                    break;
                case "Excluir pedido":
                    // Deletion asks for confirmation, then closes the page.
                    if (await Alert.DisplayAlert("Atenção!", $"Deseja excluir o pedido {Pedido.CodigoInterno}?", "Sim", "Não"))
                    {
                        await PedidoService.RemovePedido(Pedido.Id);
                        await Close(true);
                    }
                    break;
            }
        }

        private async Task CopiarPedido()
        {
            // The copy opens as a new page; this page closes only when the copy comes back with
            // true.
            var copia = PageFactory.GetPage<PedidoDetail>();
            await copia.CarregarCopia(Pedido.Id);
            await copia.Show(TipoAberturaEnum.Normal);
            if (await copia.WaitReturn())
                await Close(true);
        }

        #endregion

        #region Tela

        /// <summary>
        /// Reads SomenteLeitura, Editar, PermiteEditar and HistoricoPage once, so it depends on
        /// OnInitAsync having set them. E.g. a sent order shows "Pedido 500", a pending one
        /// "Pedido" plus its code, and a new one "Novo Pedido".
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = SomenteLeitura ? $"Pedido {(Pedido.Id ?? "")}".Trim() : (Editar ? $"Pedido {Pedido.CodigoInterno}" : "Novo Pedido");
            Children.Clear();
            ToolbarItems.Clear();

            if (PermiteEditar)
            {
                ToolbarItems.Add(new ToolbarItem { Text = "Salvar" }.Icon(MaterialIconsEnum.save).SetTapCommand(Salvar, true));
                ToolbarItems.Add(new ToolbarItem { Text = "Produto por Data" }.Icon(MaterialIconsEnum.history).SetTapCommand(AbrirProdutoPorData));
            }
            ToolbarItems.Add(new ToolbarItem { Text = "Opções" }.Icon(MaterialIconsEnum.more_vert).SetTapCommand(MaisOpcoes));

            Children.Add(new ContentPage
            {
                Title = "Pedido",
                IconImageSource = new IconImageSource(MaterialIconsEnum.badge),
                Content = ViewCabecalho
            });

            Children.Add(new ContentPage
            {
                Title = "Itens",
                IconImageSource = new IconImageSource(MaterialIconsEnum.local_mall),
                Content = ViewItens
            });

            if (HistoricoPage != null)
            {
                Children.Add(new ContentPage
                {
                    Title = "Produto por Data",
                    IconImageSource = new IconImageSource(MaterialIconsEnum.history),
                    Content = HistoricoPage.GetView()
                });
            }
        }

        /// <summary>
        /// Each access builds a new label, so the header and item tabs each get their own copy of
        /// the total.
        /// </summary>
        private View ViewTotal => new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End }
            .SetFontSize(17)
            .Bind(this, c => c.Pedido.ValorTotal, (decimal total) => $"Total do pedido: {total:C}");

        /// <summary>
        /// The code, date and visibility values are read when the view is built; later changes
        /// reach only the bound controls.
        /// </summary>
        private View ViewCabecalho => new ScrollView
        {
            Content = new Frame
            {
                Margin = 5,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            // Pending orders show only their code; sent orders also show the Id
                            // and status.
                            Text = Pedido.PedidoPendente
                                ? $"Código: {Pedido.CodigoInterno}"
                                : $"Pedido: {Pedido.Id} ({Pedido.CodigoInterno}) - {Pedido.StatusPedido?.Status}",
                        }.SetFontSize(14),
                        new Label { Text = "Data: " + Pedido.DateCreated.ToString("dd/MM/yyyy") }.SetFontSize(14),

                        new InputGroup(() => new Entry { Placeholder = "Cliente", IsReadOnly = true }.SetFontSize(17)
                                                .Bind(this, c => c.NomeCliente, BindingMode.OneWay),
                                       () => new IconButton(MaterialIconsEnum.search) { IsVisible = PermiteEditar }.SetTapCommand(SelecionarCliente)),

                        new PickerTyped<TipoPedidoModel> { Title = "Tipo do Pedido" }.SetFontSize(14)
                            .SetItemsSource(() => NewDBContext().TipoPedido.QueryLista().OrderBy(t => t.Descricao).ToObservableCollectionAsync())
                            .SetItemDysplay(t => t.Descricao)
                            .BindItemKey(t => t.Id, this, c => c.Pedido.Id_TipoPedido, BindingMode.OneWay)
                            .SetSelectedItemChangedEvent(TrocaTipoPedido, true)
                            .Bind(this, c => c.PermiteEditar, BindingMode.OneWay, VisualElement.IsEnabledProperty),

                        new PickerTyped<CondicaoPagamentoModel> { Title = "Condição de Pagamento" }.SetFontSize(14)
                            .SetItemsSource(() => NewDBContext().CondicaoPagamento.QueryLista().OrderBy(c => c.Descricao).ToObservableCollectionAsync(), this, c => c.Pedido.Id_CondicaoPagamento)
                            .SetItemDysplay(c => c.ValorMinimo > 0 ? $"{c.Descricao} (mínimo {c.ValorMinimo:C})" : c.Descricao)
                            .BindItemKey(c => c.Id, this, c => c.Pedido.Id_CondicaoPagamento, BindingMode.OneWay)
                            .SetSelectedItemChangedEvent(TrocaCondicaoPagamento, true)
                            .Bind(this, c => c.Pedido.Bonificacao, (bool b) => !b, VisualElement.IsVisibleProperty)
                            .Bind(this, c => c.PermiteEditar, BindingMode.OneWay, VisualElement.IsEnabledProperty),

                        new PickerTyped<ClienteEnderecoModel> { Title = "Endereço de Entrega" }.SetFontSize(14)
                            .SetItemsSource(async () => Enderecos, this, c => c.Enderecos)
                            .SetItemDysplay(DescricaoEndereco)
                            .BindItemKey(e => e.Id, this, c => c.Pedido.Id_EnderecoEntrega, BindingMode.OneWay)
                            .SetSelectedItemChangedEvent(TrocaEnderecoEntrega, true)
                            .Bind(this, c => c.PermiteEditar, BindingMode.OneWay, VisualElement.IsEnabledProperty),

                        new PickerTyped<TipoFreteEnum> { Title = "Frete" }.SetFontSize(14)
                            .BindSelectedItem(this, c => c.Pedido.TipoFrete, BindingMode.TwoWay)
                            .Bind(this, c => c.PermiteEditar, BindingMode.OneWay, VisualElement.IsEnabledProperty),

                        new Editor { Placeholder = "Observações do pedido" }.SetFontSize(14)
                            .Bind(this, c => c.Pedido.ObservacaoPedido, BindingMode.TwoWay)
                            .Bind(this, c => c.PermiteEditar, BindingMode.OneWay, VisualElement.IsEnabledProperty),

                        new Editor { Placeholder = "Observações da entrega" }.SetFontSize(14)
                            .Bind(this, c => c.Pedido.ObservacaoEntrega, BindingMode.TwoWay)
                            .Bind(this, c => c.PermiteEditar, BindingMode.OneWay, VisualElement.IsEnabledProperty),

                        new Label().SetFontSize(14)
                            .Bind(this, c => c.Pedido.Itens.Count, (int quantidade) => $"Itens: {quantidade}"),
                        ViewTotal,
                    }
                }
            }
        };

        /// <summary>
        /// Like the header, this view takes PermiteEditar when it is built.
        /// </summary>
        private View ViewItens => new StackLayout
        {
            Children =
            {
                new StackLayout
                {
                    // Hidden on read-only orders, so no products can be added there.
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(5, 5, 5, 0),
                    IsVisible = PermiteEditar,
                    Children =
                    {
                        new Button { Text = "Incluir Produto" }.SetTapCommand(SelecionarProduto),
                        new IconButton(MaterialIconsEnum.qr_code_scanner).SetTapCommand(LerCodigoBarras),
                    }
                },
                new ListTyped<PedidoFVItemModel>()
                    .BindItemsSource(this, c => c.Pedido.Itens)
                    .SetItemTemplate(async (PedidoFVItemModel pItem) => ViewItem(pItem)),
                new Frame { Margin = new Thickness(5, 0, 5, 5), Padding = 10, Content = ViewTotal },
            }
        };

        /// <summary>
        /// Builds one item card; possuiVariacoes is read once, so items with variations get the
        /// variation button instead of history and have quantity and net unit price edited on the
        /// variation page.
        /// </summary>
        private View ViewItem(PedidoFVItemModel pItem)
        {
            bool possuiVariacoes = pItem.Variacoes.Any();

            return new Frame
            {
                Margin = new Thickness(5, 5, 5, 5),
                Padding = 10,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Grid
                        {
                            // The description column takes eight parts of ten; the action buttons
                            // share the rest.
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            },
                            Children =
                            {
                                new Label { FontAttributes = FontAttributes.Bold, TextColor = TemaStyle.TitleTextColor }
                                    .SetValueAsync(() => GetDescricaoProduto(pItem)).SetFontSize(15).Row(0).Column(0),
                                new IconButton(MaterialIconsEnum.more_vert) { IsVisible = possuiVariacoes, TextColor = TemaStyle.PlaceholderColor }
                                    .SetTapCommand(() => AbrirVariacoes(pItem)).Row(0).Column(1),
                                new IconButton(MaterialIconsEnum.history) { IsVisible = !possuiVariacoes, TextColor = TemaStyle.PlaceholderColor }
                                    .SetTapCommand(async () => await ((ProdutoService)ServiceProvider.GetService(typeof(ProdutoService)))
                                        .ShowHistoricoProdutoCliente(pItem.Id_Produto, await GetDescricaoProduto(pItem), Pedido.Id_Cliente)).Row(0).Column(1),
                                new IconButton(MaterialIconsEnum.highlight_off) { IsVisible = PermiteEditar, TextColor = TemaStyle.PlaceholderColor }
                                    .SetTapCommand(() => RemoverItem(pItem)).Row(0).Column(2),
                            }
                        },

                        new PickerTyped<TabelaPrecoProdutoModel> { Title = "Tabela de Preço" }.SetFontSize(14)
                            .SetItemsSource(() => ItemPedidoService.GetPrecosProduto(pItem.Id_Produto, IdTabelasPrecoLiberadas, pItem.Id_Variacao))
                            .SetItemDysplay(p => ItemPedidoService.GetDescricaoComboTabelaPreco(p, Pedido))
                            .BindItemKey(p => p.Id, pItem, i => i.TabelaPreco.Id_PrecoProduto, BindingMode.OneWay)
                            .SetSelectedItemChangedEvent(p => TrocaTabelaPreco(pItem, p), true)
                            .Bind(this, c => c.PermiteEditar, BindingMode.OneWay, VisualElement.IsEnabledProperty),

                        new Grid
                        {
                            ColumnSpacing = 5,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            },
                            Children =
                            {
                                new Entry { Placeholder = "Quantidade", IsEnabled = PermiteEditar && !possuiVariacoes }
                                    .AddBehavior(new NumericBehavior { Decimais = QuantidadeCasasDecimais, MinValue = 0 })
                                    .SelectAllTextOnFocus().SetFontSize(14)
                                    .Bind(pItem, i => i.Quantidade, BindingMode.OneWay)
                                    .OnTextChanged(texto => AlterarQuantidade(pItem, texto))
                                    .Row(0).Column(0),
                                new Entry { Placeholder = "% Desconto", IsEnabled = PermiteEditar }
                                    .AddBehavior(new NumericBehavior { Decimais = 2 })
                                    .SelectAllTextOnFocus().SetFontSize(14)
                                    .Bind(pItem, i => i.DescontoAcrescimo, (decimal d) => PercentualDesconto(pItem))
                                    .OnCompleted(texto => AlterarDesconto(pItem, texto))
                                    .LostFocus(texto => AlterarDesconto(pItem, texto))
                                    .Row(0).Column(1),
                                new Entry { Placeholder = "Unitário Líquido", IsEnabled = PermiteEditar && !possuiVariacoes }
                                    .AddBehavior(new NumericBehavior { Decimais = 2, MinValue = 0 })
                                    .SelectAllTextOnFocus().SetFontSize(14)
                                    .Bind(pItem, i => i.ValorUnitarioLiquidoSemImpostos, BindingMode.OneWay)
                                    .OnCompleted(texto => AlterarUnitarioLiquido(pItem, texto))
                                    .LostFocus(texto => AlterarUnitarioLiquido(pItem, texto))
                                    .Row(0).Column(2),
                            }
                        },

                        new Label().SetFontSize(12)
                            .Bind(pItem, i => i.ValorUnitario, (decimal valor) => $"Unitário bruto: {valor:C}"),
                        new Label().SetFontSize(12)
                            .Bind(pItem, i => i.ValorTotalLiquido, (decimal total) =>
                                $"IPI: {(pItem.Ipi?.Aliquota ?? 0m):0.00}%   ST: {(pItem.ST?.Aliquota ?? 0m):0.00}%   Impostos: {ImpostoPedidoService.GetTotalImpostos(pItem):C}"),
                        new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End }.SetFontSize(14)
                            .Bind(pItem, i => i.ValorTotalLiquido, (decimal total) => $"Total: {total:C}"),
                    }
                }
            };
        }

        #endregion
    }
}
