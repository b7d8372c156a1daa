/*
 * Manages sales orders (PedidoFV) on the device: it creates them with configured defaults, clones
 * them, changes client, order type or payment condition, validates and saves them locally, sends
 * them to the server and fetches a PDF to share. Most methods open a fresh context from
 * DBContextFactory. SavePedido and RemovePedido can instead use a caller's context and then leave
 * saving to that caller. Changing the client runs credit checks and can remove or re-price items
 * before the client id is set. A client's default payment condition is then applied through
 * TrocaCondicaoPagamento. Saves, removals and sends all end by recalculating the local flex
 * balance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using NordaNor;
using Microsoft.Extensions.DependencyInjection;
using Valmelor_Authentication_Interfaces;
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.Html;
using JaldaTo.Utils.HttpClients;
using TaldaNo.Configuracoes;
using TaldaNo.Enderecos;
using TaldaNo.Pedidos;
using TaldaNo.Pedidos.Validacoes;
using TaldaNo.Pessoas;
using TaldaNo.Produtos;
using CyleRa.Components;
using CyleRa.Configuration;
using CyleRa.DataBase;
using CyleRa.Pages;
using CyleRa.Services;
using CyleRa.Util;
using Xamarin.Essentials;
using ShareFileRequest = Xamarin.Essentials.ShareFileRequest;

namespace CyleRa.Entidades
{
    /// <summary>
    /// Service holding the order rules used by the order pages; every dependency is injected and
    /// kept read-only.
    /// </summary>
    public class
        PedidoFVService
    {


        private readonly ItemPedidoFVService ItemPedidoService;
        private readonly DBContextFactory DBContextFactory;
        private readonly PedidoFVValidator PedidoFVValidator;
        private readonly ClienteService ClienteService;
        private readonly UsuarioService UsuarioService;
        protected readonly SaldoFlexService SaldoFlexService;
        private readonly DescontoPedidoFVService DescontoPedidoFVService;
        private readonly CyleRa.Services.ConfigService ConfigService;
        private readonly PageFactory PageFactory;
        private readonly ISpecificPlatform ISpecificPlatform;

        public PedidoFVService(DBContextFactory pDBContextFactory, ItemPedidoFVService pItemPedidoService,
            PedidoFVValidator pPedidoValidator, IServiceProvider pServiceProvider, ClienteService pClienteService,
            UsuarioService pUsuarioService, SaldoFlexService pSaldoFlexService,
            DescontoPedidoFVService pDescontoPedidoFVService, ConfigService pConfigService, PageFactory PageFactory)
        {
            
            ItemPedidoService = pItemPedidoService;
            DBContextFactory = pDBContextFactory;
            PedidoFVValidator = pPedidoValidator;
            ClienteService = pClienteService;
            UsuarioService = pUsuarioService;
            SaldoFlexService = pSaldoFlexService;
            DescontoPedidoFVService = pDescontoPedidoFVService;
            ConfigService = pConfigService;
            this.PageFactory = PageFactory;
            // The platform service comes from the provider rather than a constructor parameter;
            // GetRequiredService throws if no ISpecificPlatform is registered.
            ISpecificPlatform = pServiceProvider.GetRequiredService<ISpecificPlatform>();
        }

        /// <summary>
        /// Builds an unsaved order for the logged user and representative, then applies configured
        /// defaults for client, order type and payment condition; nothing is written to the
        /// database here, so SavePedido with inclusao true must persist it.
        /// </summary>
        public async Task<PedidoFVModel> NewPedido()
        {

            var dbContext = DBContextFactory.NewDBContext();
            var pedido = new PedidoFVModel();
            dbContext.Attach(pedido);

            // The code is derived from the Id the new model already carries, so it must run after
            // the model is constructed.
            pedido.CodigoInterno = await GerarCodigoInterno(pedido.Id);

            pedido.PedidoPendente = true;

            var usuario = await UsuarioService.GetUsuarioLogado();
            pedido.Id_Usuario = usuario.Id;
            pedido.Id_Representante = usuario.Id_Representante;
            pedido.DateCreated = DateTime.Now;


            var idCliente = await ConfigService.Get<string>(Config.FV_CLIENTE_PADRAO);


            // A missing or inactive default client only shows a 3-second toast, because
            // TrocaClientePedido would throw for those cases; other failures from
            // TrocaClientePedido, such as a credit block or a declined prompt, still propagate out
            // of NewPedido.
            if (!String.IsNullOrEmpty(idCliente))
            {
                var cliente =
                    await dbContext.Cliente.GetAsync<ClienteModel>(idCliente);
                if (cliente != null && cliente.Ativo)
                {
                    await TrocaClientePedido(pedido, idCliente);
                }
                else
                {
                    CyleRa.Components.Alert.DisplayToast(
                        "Cliente com código " + idCliente + " não encontrado ou não está ativo!", 3000);
                }
            }

            var idTipoPedido = await ConfigService.Get<string>(Config.FV_TIPO_PEDIDO);
            // The configured type is assigned directly, without TrocaTipoPedido, so Bonificacao is
            // not derived from it here.
            pedido.Id_TipoPedido = idTipoPedido;

            var idCondicao = await ConfigService.Get<string>(Config.FV_CONDICAO_PAGAMENTO);
            if (!string.IsNullOrEmpty(idCondicao))
            {
                await TrocaCondicaoPagamento(pedido, idCondicao);
            }

            return pedido;
        }

        /// <summary>
        /// Turns the Id's hash into a masked ten-digit code: a hash of -12345 becomes 12345, is
        /// padded to "0000012345" and masked to "00000.12345".
        /// </summary>
        private async Task<string> GerarCodigoInterno(string pId)
        {
            return Math.Abs(pId.GetHashCode()).To<string>().PadLeft(10, '0')
                .ApplyMask("#####.#####");
        }

        /// <summary>
        /// Starts from NewPedido, so config defaults apply first and are then overwritten with the
        /// base order's values. Client, payment condition and items are each wrapped separately: a
        /// ValmelorException flagged Aviso is reported and cloning continues, while any other
        /// exception propagates.
        /// </summary>
        public async Task<PedidoFVModel> ClonePedido(PedidoFVModel pPedidoBase)
        {
            var pedidoClonado = await NewPedido();
            pedidoClonado.Id_TipoPedido = pPedidoBase.Id_TipoPedido;

            try
            {
                // Bonificacao is only copied at the end, so this client change still sees the
                // clone's flag from NewPedido when deciding whether to apply the client's default
                // payment condition.
                await TrocaClientePedido(pedidoClonado, pPedidoBase.Id_Cliente);
            }
            catch (ValmelorException e) when (e.Aviso)
            {
                await Error.HandleException(e, false, false);
            }

            try
            {
                await TrocaCondicaoPagamento(pedidoClonado, pPedidoBase.Id_CondicaoPagamento);
            }
            catch (ValmelorException e) when (e.Aviso)
            {
                await Error.HandleException(e, false, false);
            }

            try
            {
                // Each item is rebuilt through NewItem with the base item's product and price
                // table, keeping the clone's pricing rules. The catch wraps the whole loop, so a
                // warning from one item ends the copying of the remaining ones.
                await pPedidoBase.Itens.ForEachAsync(async item => {
                    var newItem = await ItemPedidoService.NewItem(pedidoClonado, item.Id_Produto,
                        item.TabelaPreco.Id_TabelaPreco);
                    newItem.Quantidade = item.Quantidade;
                    newItem.DescontoAcrescimo = item.DescontoAcrescimo;
                    // Variations are new objects carrying only Id_Variacao and Quantidade, so the
                    // clone never shares variation instances with the base order.
                    newItem.Variacoes = item.Variacoes.Select(v => {
                        return new PedidoFVItemVariacaoModel() {
                            Id_Variacao = v.Id_Variacao,
                            Quantidade = v.Quantidade
                        };
                    }).ToObservableCollection();
                    await ItemPedidoService.AddItemPedido(pedidoClonado, newItem);
                });
            }
            catch (ValmelorException e) when (e.Aviso)
            {
                await Error.HandleException(e, false, false);
            }


            pedidoClonado.ObservacaoPedido = pPedidoBase.ObservacaoPedido;
            pedidoClonado.ObservacaoEntrega = pPedidoBase.ObservacaoEntrega;
            pedidoClonado.TipoFrete = pPedidoBase.TipoFrete;
            pedidoClonado.Id_EnderecoEntrega = pPedidoBase.Id_EnderecoEntrega;
            pedidoClonado.Bonificacao = pPedidoBase.Bonificacao;


            return pedidoClonado;
        }

        /// <summary>
        /// Validates the new client before touching the order. It throws if the client is missing
        /// or inactive, shows credit notes, runs the server credit check and validates discounts.
        /// Items without a price are removed or re-priced. Only then are the client, delivery
        /// address and payment condition set, so a throw before that point leaves Id_Cliente
        /// unchanged.
        /// </summary>
        public async Task TrocaClientePedido(PedidoFVModel pPedido, string idCliente)
        {
            var dbContext = DBContextFactory.NewDBContext();
            var cliente = await dbContext.Cliente.GetAsync<ClienteModel>(idCliente);

            if (cliente == null)
            {
                throw new ValmelorException("Cliente com código " + idCliente + " não encontrado!");
            }

            if (!cliente.Ativo)
            {
                throw new ValmelorException("Este cliente está inativo!");
            }

            var mensagemAcumulada = cliente.ObservacoesCredito;
            // A blocked credit only adds a notice to the alert; it does not stop the change by
            // itself.
            if (cliente.CreditoBloqueado)
            {
                mensagemAcumulada = mensagemAcumulada.StrCat("\n\n", "Este cliente está com o crédito bloqueado!");
            }

            if (!string.IsNullOrEmpty(mensagemAcumulada))
            {
                await Components.Alert.DisplayAlert("Observações de crédito", mensagemAcumulada, "Ok");
            }

            // Clients still flagged RegistroPendente skip the server credit query.
            if (!cliente.RegistroPendente)
            {
                await ConsultaCredito(cliente.Id);
            }

            await DescontoPedidoFVService.ValidaTrocaCliente(pPedido, cliente);

            await RemoveProdutosSemPreco(pPedido, dbContext, cliente);


            // A null client Id is stored as an empty string.
            pPedido.Id_Cliente = cliente.Id ?? "";

            // Addresses are loaded explicitly so the first address of type Entrega can be chosen;
            // with none, the delivery address becomes null.
            await dbContext.Entry(cliente).Collection(c => c.Enderecos).LoadAsync();

            var endereco = cliente.Enderecos.FirstOrDefault(e => e.Tipo == TipoEnderecoEnum.Entrega);
            pPedido.Id_EnderecoEntrega = endereco?.Id;
            // Orders with Bonificacao keep their payment condition; others take the client's
            // default when one is set.
            if (!pPedido.Bonificacao && !string.IsNullOrEmpty(cliente.Id_CondicaoPagamentoPadrao))
            {
                await TrocaCondicaoPagamento(pPedido, cliente.Id_CondicaoPagamentoPadrao);
            }
        }

        /// <summary>
        /// Queries the server for the client's credit, driven by two config flags; with both off it
        /// returns without a request. A request warning only shows a 10-second toast, so a failed
        /// query never blocks the order. With the message flag on, a server message is shown and
        /// the method waits until the page closes. With blocking on and TemCredito false, it
        /// throws.
        /// </summary>
        private async Task ConsultaCredito(string pId)
        {
            var bloquearSemCredito = await ConfigService.Get<bool>(Config.FV_BLOQUEAR_INCLUSAO_COM_RESTRICAO_CREDITO);
            var mostrarMensagem = await ConfigService.Get<bool>(Config.FV_MOSTRAR_RESTRICAO_CREDITO_EXISTENTE);
            if (!bloquearSemCredito && !mostrarMensagem)
            {
                return;
            }

            CreditoClienteModel credito;
            try
            {
                var httpClient = await LibHttpApi.NewClient();
                credito = await httpClient.GetAsync<CreditoClienteModel>("/mobile/cliente/consulta-credito/" + pId);
            }
            catch (ValmelorException e) when (e.Aviso)
            {
                Alert.DisplayToast(
                    "Não foi possível realizar a análise de crédito do cliente!\n\n" + e.Message +
                    "\n\nConsulte o setor financeiro sobre a situação do crédito deste cliente antes de continuar.",
                    10000);
                return;
            }

            if (mostrarMensagem && !string.IsNullOrEmpty(credito.Mensagem))
            {
                var webView = PageFactory.GetPage<WebViewPage>();
                webView.Title = "Aviso";
                webView.Html = HtmlUtil.PageDefault(credito.Mensagem);
                await webView.Show(TipoAberturaEnum.Normal);
                await webView.WaitClose();
            }

            if (bloquearSemCredito && !credito.TemCredito)
            {
                throw new ValmelorException("Atenção! Este cliente possui restrições de crédito e não será possivel continuar o cadastro do pedido.");
            }
        }

        /// <summary>
        /// Shows the client's full receivables analysis in a web page. Unlike ConsultaCredito it
        /// ignores config flags and never throws on a request warning. An empty message results in
        /// a toast saying nothing was found.
        /// </summary>
        public async Task BuscarContasAReceber(string pId)
        {
            CreditoClienteModel credito;
            try
            {
                var httpClient = await LibHttpApi.NewClient();
                credito = await httpClient.GetAsync<CreditoClienteModel>("/mobile/cliente/analise-credito-completa/" + pId);
            }
            catch (ValmelorException e) when (e.Aviso)
            {
                Alert.DisplayToast(
                    "Não foi possível realizar a consulta das parcelas a receber deste cliente!\n\n" + e.Message +
                    "\n\nConsulte o setor financeiro sobre a situação do crédito deste cliente antes de continuar.",
                    10000);
                return;
            }

            if (!string.IsNullOrEmpty(credito.Mensagem))
            {
                var webView = PageFactory.GetPage<WebViewPage>();
                webView.Title = "Recebíveis";
                webView.Html = HtmlUtil.PageDefault(credito.Mensagem);
                await webView.Show(TipoAberturaEnum.Normal);
                await webView.WaitClose();
            }
            else
            {
                Alert.DisplayToast(
                    "Nenhuma parcela a receber foi localizada no momento!\n\nEm caso de dúvida consulte o setor financeiro sobre a situação do crédito deste cliente antes de continuar.",
                    10000);
            }
        }

        /// <summary>
        /// Runs only when the client has a default price table and FV_TABELA_PRECO_CLIENTE is on.
        /// It finds which order items have a price entry in that table. If any lack one, the user
        /// must confirm: declining throws and leaves the items intact, while accepting removes them
        /// and recomputes the total. Remaining items priced from a different table are switched to
        /// the client's entry.
        /// </summary>
        private async Task RemoveProdutosSemPreco(PedidoFVModel pPedido, DBContext dbContext, ClienteModel cliente)
        {
            
            if (!string.IsNullOrEmpty(cliente.Id_TabelaPrecoPadrao) && await ConfigService.Get<bool>(Config.FV_TABELA_PRECO_CLIENTE))
            {
                // The product ids are used inside the query, so the lookup only loads price rows
                // for products already in the order.
                var idProdutos = pPedido.Itens.Select(i => i.Id_Produto);
                var precoProdutos = await dbContext.TabelaPrecoProduto
                    .Where(t => t.Id_TabelaPreco == cliente.Id_TabelaPrecoPadrao && idProdutos.Contains(t.Id_Produto))
                    .Select(e => new { Id_PrecoProduto = e.Id, e.Id_Produto }).ToObservableCollectionAsync();

                if (pPedido.Itens.Any(item => precoProdutos.Any(p => p.Id_Produto == item.Id_Produto) == false))
                {
                    var validacao = await Alert.DisplayAlert("Atenção",
                        "Existem produtos que não estão na tabela de preço do cliente selecionado. Deseja continuar?",
                        "sim",
                        "não");

                    if (!validacao)
                    {
                        throw new ValmelorException("Cliente não alterado!");
                    }

                    await pPedido.Itens.RemoveAll(async item =>
                        precoProdutos.Any(p => p.Id_Produto == item.Id_Produto) == false);

                    pPedido.ValorTotal = pPedido.CalculaValorTotal();
                }

                //atualiza preço
                await pPedido.Itens.ForEachAsync(async item => {
                    if(item.TabelaPreco.Id_TabelaPreco != cliente.Id_TabelaPrecoPadrao)
                        await ItemPedidoService.TrocaPrecoProduto(item, precoProdutos.First(p => p.Id_Produto == item.Id_Produto).Id_PrecoProduto, pPedido);
                });

            }
        }

        /// <summary>
        /// Does nothing when the condition is unchanged. Otherwise it compares the price-table
        /// adjustment index before and after the change and recalculates items only when they
        /// differ: moving between two conditions that both give 1.05 leaves item values untouched.
        /// The result is always true.
        /// </summary>
        public async Task<Boolean> TrocaCondicaoPagamento(PedidoFVModel pPedido, string pIdNovaCondicaoPagamento)
        {
            if (pPedido.Id_CondicaoPagamento != pIdNovaCondicaoPagamento)
            {
                
                DBContextFactory.NewDBContext();

                var indiceAtual = await ItemPedidoService.GetIndiceReajusteTabelaPreco(pPedido);
                pPedido.Id_CondicaoPagamento = pIdNovaCondicaoPagamento;
                var novoIndice = await ItemPedidoService.GetIndiceReajusteTabelaPreco(pPedido);
                if (indiceAtual != novoIndice)
                {
                                       
                    await pPedido.Itens.ForEachAsync(async item => {
                        await ItemPedidoService.AtualizaValores(item, pPedido);
                    });
                }
            }

            return true;
        }

        /// <summary>
        /// An unknown type id leaves the order with a null type and Bonificacao false.
        /// </summary>
        public async Task TrocaTipoPedido(PedidoFVModel pPedido, string pNovoTipoPedido)
        {
            if (pPedido.Id_TipoPedido != pNovoTipoPedido)
            {
                var dbContext = DBContextFactory.NewDBContext();
                var tipoPedido = await dbContext.TipoPedido.GetAsync<TipoPedidoModel>(pNovoTipoPedido);
                pPedido.Id_TipoPedido = tipoPedido?.Id;
                pPedido.Bonificacao = tipoPedido?.Bonificacao ?? false;
                // Bonificacao orders drop their payment condition by switching it to an empty id.
                // Other orders with no condition get the client's default back when a client is
                // set.
                if (pPedido.Bonificacao)
                {
                    await TrocaCondicaoPagamento(pPedido, "");
                }
                else
                {
                    if (pPedido.Id_CondicaoPagamento.IsEmpty() && !pPedido.Id_Cliente.IsEmpty())
                    {
                        var cliente = await dbContext.Cliente.GetAsync<ClienteModel>(pPedido.Id_Cliente);
                        if (!cliente.IsEmpty() && !cliente.Id_CondicaoPagamentoPadrao.IsEmpty()) 
                            await TrocaCondicaoPagamento(pPedido, cliente.Id_CondicaoPagamentoPadrao);
                    }
                }
            }
        }

        /// <summary>
        /// Validates in order: FluentValidation rules, the payment condition's minimum value, item
        /// quantities and then discount percentages; any failure throws before the order is added
        /// or updated. Saving happens only when no context was passed in. The flex balance is
        /// recalculated even before a caller's own SaveChanges.
        /// </summary>
        public async Task SavePedido(PedidoFVModel pPedido, DBContext pDbcontext = null, bool inclusao = false)
        {

            var dbContext = pDbcontext ?? DBContextFactory.NewDBContext();
            try
            {
                await PedidoFVValidator.ValidateAndThrowAsync(pPedido);
            }
            catch (FluentValidation.ValidationException e)
            {
                // Validation messages are rewritten so product ids appear as internal codes.
                throw new ValmelorException(await TrocaId(e.Message));
            }

            var vencimentos = await dbContext.CondicaoPagamento.GetAsync<CondicaoPagamentoModel>(pPedido.Id_CondicaoPagamento);
            // If the condition is not found, the null minimum makes the lifted comparison false
            // and the check is skipped. A total of 80 against a minimum of 100 throws.
            if(pPedido.ValorTotal < vencimentos?.ValorMinimo)
            {
                throw new ValmelorException($"O valor do pedido ({pPedido.ValorTotal:C}) não satisfaz o valor mínimo da Condição de Pagamento selecionada ({vencimentos?.ValorMinimo:C})! ");
            }

            await ItemPedidoService.ValidaQuantidadeItens(pPedido);

            await DescontoPedidoFVService.ValidaDescontoPercentual(pPedido);

            if (inclusao)
            {
                dbContext.PedidoFV.Add(pPedido);
            }
            else
            {
                dbContext.PedidoFV.Update(pPedido);
            }

            if (pDbcontext == null)
            {
                await dbContext.SaveChangesAsync();
            }

            await SaldoFlexService.RecalcularSaldoLocal();
        }

        /// <summary>
        /// Only changes the in-memory order and its total; the caller must save.
        /// </summary>
        public async Task RemoveProduto(PedidoFVModel pPedido, PedidoFVItemModel pItem)
        {
            pPedido.Itens.Remove(pItem);
            pPedido.ValorTotal = pPedido.CalculaValorTotal();
        }

        /// <summary>
        /// Checks the device is allowed before anything else. Clients still pending registration
        /// are sent first, in parallel, so the server holds them before their orders arrive. Each
        /// order is then sent in parallel as well. The local record is replaced by the one the
        /// server returns, stored with DateUpdated cleared.
        /// </summary>
        public async Task EnviaRegistroApi(IEnumerable<PedidoFVModel> pPedidos)
        {
            await VerificaSeAparelhoBloqueado(ModulosApiEnum.Mobile);

            var PathUrl = "mobile/pedido-fv";

            var httpClient = await LibHttpApi.NewClient();

            var dbContextCliente = DBContextFactory.NewDBContext(true);
            var clientes = await dbContextCliente.Cliente.Where(cliente =>
                    cliente.RegistroPendente && pPedidos.Select(p => p.Id_Cliente).Contains(cliente.Id))
                .ToListAsync();

            await clientes.ForEachParallelAsync(async cliente => { await ClienteService.EnviaRegistroApi(cliente.Id); });

            await pPedidos.ForEachParallelAsync(async pPedido => {

                //validando antes de converter o id
                if (await ConfigService.Get<bool>(Config.FV_BLOQUEIA_ENVIO_ORCAMENTO))
                {
                    var tipoPedido = await DBContextFactory.NewDBContext().TipoPedido.GetAsync<TipoPedidoModel>(pPedido.Id_TipoPedido);
                    if (tipoPedido?.Orcamento ?? false)
                    {
                        throw new ValmelorException("Não é permitido enviar orçamentos para o servidor, altere o tipo de pedido deste registro!");
                    }
                }

                // Each parallel iteration gets its own context, since an EF Core context is not
                // meant for concurrent use.
                var newDbContext = DBContextFactory.NewDBContext(true);
                var pedido = await newDbContext.PedidoFV.GetPedidoForEnvioAPI(pPedido.Id);
                if (pedido != null)
                {
                    try
                    {
                        var pedidoRetorno = await httpClient.PostAsync<PedidoFVModel, PedidoFVModel>(PathUrl, pedido);
                        pedidoRetorno.DateUpdated = null;
                        // Adding the returned order and removing the local one in the same save
                        // swaps the record in a single SaveChanges.
                        newDbContext.PedidoFV.Add(pedidoRetorno);
                        newDbContext.PedidoFV.Remove(pedido);

                        await newDbContext.SaveChangesAsync();
                    }
                    catch (Exception e)
                    {
                        throw ValmelorException.CreateInstance(e,
                            $"Não foi possível enviar o pedido {pedido.CodigoInterno} para o servidor", false);
                    }
                }
            });

            await SaldoFlexService.RecalcularSaldoLocal();

        }

        /// <summary>
        /// Deletes by id, saving only when it owns the context, then recalculates the flex balance.
        /// </summary>
        public async Task RemovePedido(string pId, DBContext pDbcontext = null)
        {
            var dbContext = pDbcontext ?? DBContextFactory.NewDBContext();
            var pedido = await dbContext.PedidoFV.GetAsync<PedidoFVModel>(pId);
            dbContext.PedidoFV.Remove(pedido);
            if (pDbcontext == null)
                await dbContext.SaveChangesAsync();

            await SaldoFlexService.RecalcularSaldoLocal();
        }

        /// <summary>
        /// Replaces each "Produto [id]" in a validation message with the product's internal code,
        /// or with an empty code if the product is not found. For example, "Produto [ABC1] sem
        /// estoque" becomes "Produto [00012] sem estoque". Replace changes every occurrence at
        /// once, so a repeated id fails the Contains check on later matches and is not queried
        /// again.
        /// </summary>
        private async Task<string> TrocaId(string pExMessage)
        {
            var dbContext = DBContextFactory.NewDBContext();

            foreach (Match produto in Regex.Matches(pExMessage, @"Produto \[(\w+)\]"))
            {
                var codigo = produto.Groups[1].Value;
                if (pExMessage.Contains($"[{codigo}]"))
                {
                    var codigoInterno = dbContext.Produto.Where(e => e.Id == codigo)
                            .Select(c => c.CodigoInterno)
                            .FirstOrDefault() ?? "";
                    pExMessage = pExMessage.Replace($"Produto [{codigo}]", $"Produto [{codigoInterno}]");
                }
            }

            return pExMessage;
        }

        /// <summary>
        /// Loads the full order and, when its client is still pending, sends the client first and
        /// reloads the order. Pending orders are posted whole for rendering, while synced ones are
        /// requested by id. The PDF is then saved and shared; any failure is rethrown with the
        /// order id.
        /// </summary>
        public async Task GerarPDFApi(string pIdPedido)
        {
            var httpClient = await LibHttpApi.NewClient();

            var newDbContext = DBContextFactory.NewDBContext(true);
            var pedido = await newDbContext.PedidoFV.GetPedidoForEnvioAPI(pIdPedido);
            if (pedido != null)
            {
                var cliente = await newDbContext.Cliente.GetAsync<ClienteModel>(pedido.Id_Cliente);
                if (cliente?.RegistroPendente ?? false)
                {
                    await ClienteService.EnviaRegistroApi(cliente?.Id);
                    pedido = await newDbContext.PedidoFV.GetAsync<PedidoFVModel>(pedido.Id, true, true);
                }

                try
                {
                    var PathUrl = "mobile/pedido-fv/gerar-pdf";
                    using var responseApi = pedido.PedidoPendente
                        ? await httpClient.PostAsync<PedidoFVModel>(PathUrl, pedido)
                        : await httpClient.GetAsync($"{PathUrl}/{pedido.Id}");

                    var stream = await responseApi.Content.ReadAsStreamAsync();
                    if (stream != null)
                    {
                        // The file name keeps only ASCII letters and digits of the lowercased
                        // client name: "João Silva" becomes "joosilva", giving for example
                        // "Pedido_00000.12345_joosilva_C1.pdf".
                        var nomeArquivo = pedido.PedidoPendente ? pedido.CodigoInterno : pedido.Id;
                        var regex = new Regex("[^0-9a-zA-Z]+");
                        var nomeCliente = regex.Replace((cliente?.Nome ?? "").ToLower(), "");
                        await PrepararArquivo(stream, $"Pedido_{nomeArquivo}_{nomeCliente}_{pedido.Id_Cliente}.pdf");
                    }
                }
                catch (Exception e)
                {
                    throw ValmelorException.CreateInstance(e, $"Não foi possível gerar o arquivo PDF do pedido {pedido.Id}",
                        false);
                }
            }
        }

        /// <summary>
        /// Writes the PDF into the app cache, overwriting any file of the same name, and closes it
        /// before opening the share sheet so the shared file is complete.
        /// </summary>
        private async Task PrepararArquivo(Stream pStream, string pNomeArquivo)
        {
            var cacheFile = Path.Combine(FileSystem.CacheDirectory, pNomeArquivo);

            using (var fileStream = new FileStream(cacheFile, FileMode.Create))
            {
                await pStream.CopyToAsync(fileStream);
                fileStream.Close();
                // The share request is made on the main thread and marks the file as
                // application/pdf.
                await DeviceUtil.InvokeOnMainThreadAsync(async () => await Share.RequestAsync(new ShareFileRequest()
                {
                    Title = "Compartilhar Pedido...",
                    File = new ShareFile(cacheFile, "application/pdf")
                }));
            }
        }

        /// <summary>
        /// Sends the device's unique id, the module and the area from the stored login to the
        /// server; the response body is not used here.
        /// </summary>
        private async Task VerificaSeAparelhoBloqueado(ModulosApiEnum pModulo)
        {
            var httpClient = await LibHttpApi.NewClient();
            var login = await ConfigService.Get<LoginApiModel>(Config.AUTHENTICACAO_LOGIN);
            await httpClient.GetAsync(
                $"login/VerificaSeLiberado?pIdAparelho={ISpecificPlatform.GetUniqueID()}&pModulo={pModulo}&pAreaLogando={login.Area}");
        }

        /// <summary>
        /// Converts the coordinates to decimal on the in-memory order only; saving is left to the
        /// caller.
        /// </summary>
        public async Task SetarLatitudeLongitude(PedidoFVModel pPedido, double pLatitude, double pLongitude)
        {
            pPedido.Latitude = pLatitude.To<decimal>();
            pPedido.Longitude = pLongitude.To<decimal>();
        }
    }
}
