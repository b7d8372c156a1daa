/*
 * UI tests cover the order screens of a logged-in app, checking screen text, the local database
 * read through DBContextFactory and the orders received in the server store. The last four tests
 * call the discount, tax and item services directly, building their models by hand and passing
 * null for their dependencies. Fazer wraps Telefone.Fazer with true as its first argument. Busca
 * is the search-field command prefix that the history test and the sending test add a term to, and
 * NovoPedido opens a new order for a client found by code. Within a test, every command list
 * continues from the screen state the previous call left.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyleRa.Applications;
using CyleRa.DataBase;
using CyleRa.Entidades;
using CyleRa.Services;
using Microsoft.Extensions.DependencyInjection;
using Servers;
using TaldaNo.Configuracoes;
using TaldaNo.Pedidos;
using TaldaNo.Pessoas;
using TaldaNo.Produtos;
using Xamarin.Forms;
using Xunit;

namespace ObsaRio.Tests
{
    /// <summary>Orders (list, entry, sending, PDF) and the flex balance, as the representative uses them; then the discount and tax rules.</summary>
    [Collection("App")]
    public class PedidoTests
    {
        /// <summary>
        /// The prefix ends with a space, so the search term is appended straight after it.
        /// </summary>
        const string Busca = "type Localizar por Código, Data do Pedido, ou Razão Social do Cliente ";

        static string Fazer(Telefone pTelefone, params string[] pComandos) => pTelefone.Fazer(true, pComandos);

        /// <summary>A new order for a client chosen in the client list (the list's search by code).</summary>
        static string NovoPedido(Telefone pTelefone, string pCodigoCliente, string pNomeCliente)
            => Fazer(pTelefone, "show", "tap [icon e145]", "wait Novo Pedido", "tap [icon e8b6]", "wait Localizar por Código",
                "type Localizar por Código " + pCodigoCliente, "tap " + pNomeCliente);

        [Fact]
        public async Task Historico_localiza_por_cliente_id_codigo_e_data_com_a_cor_do_status()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();

            // A search by part of a client name is expected to list several orders, each shown as
            // "id (internal code)" with its status.
            string tela = Fazer(t, Busca + "centro");
            Assert.Contains("5001 (FV5001)", tela);
            Assert.Contains("5005 (FV5005)", tela);
            Assert.Contains("Status: Pedido faturado", tela);
            tela = Fazer(t, Busca + "5003");
            Assert.Contains("CONFECCOES NORTE PARANA LTDA | Status: Pedido em aberto", tela);
            // A lower-case "fv5004" is expected to find the order with internal code FV5004.
            Assert.Contains("Pedido cancelado", Fazer(t, Busca + "fv5004"));
            // The date is built relative to today and typed in dd/MM/yyyy form, matching the
            // order-date format the search field accepts.
            tela = Fazer(t, Busca + DateTime.Today.AddDays(-20).ToString("dd/MM/yyyy"));
            Assert.Contains("5002 (FV5002)", tela);
            Assert.Contains("Pedido parcialmente faturado", tela);

            // Takes, from the page's visual tree, the first Frame whose background is one of the
            // three status colors, and expects it to be (250, 255, 148) for the order listed by
            // the date search. First throws if no card has any of these colors.
            Color cor = Application.Current.MainPage.Descendants().OfType<Frame>().Select(f => f.BackgroundColor)
                .First(c => c == Color.FromRgb(250, 255, 148) || c == Color.FromRgb(135, 250, 148) || c == Color.FromRgb(255, 148, 148));
            Assert.Equal(Color.FromRgb(250, 255, 148), cor);
        }

        [Fact]
        public async Task Novo_pedido_credito_produtos_desconto_impostos_variacoes_e_gravacao_pendente()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();

            // Veste Bem: credit blocked, with the server's notice.
            string tela = Fazer(t, "show", "tap [icon e145]", "wait Novo Pedido", "tap [icon e8b6]", "wait Localizar por Código",
                "tap Veste Bem", "wait Observações de crédito");
            // Picking a client with blocked credit first shows the block notice; the following
            // steps surface the server's credit remark and then the restriction dialog.
            Assert.Contains("Este cliente está com o crédito bloqueado!", tela);
            Assert.Contains("Crédito bloqueado pelo financeiro", Fazer(t, "answer Ok", "wait == Aviso"));
            Assert.Contains("possui restrições de crédito", Fazer(t, "back", "wait restrições de crédito"));
            // After the restriction dialog the Cliente field is empty, so the blocked client was
            // not kept on the order.
            Assert.Contains("\"Cliente\":  (read-only)", Fazer(t, "answer Ok"));

            Fazer(t, "tap [icon e8b6]", "wait Localizar por Código", "tap Magazine Maringá", "wait (MAGAZINE MARINGA EIRELI)");
            // An order with no items is refused on saving.
            Assert.Contains("Nenhum item informado.", Fazer(t, "tap Salvar"));

            // Variations (Tabela Sul prices only the GG ones), then a product by its barcode, with IPI and ST.
            Fazer(t, "answer Ok", "tap Itens", "tap Incluir Produto", "wait Selecionar Produto", "tap Camiseta Básica Algodão",
                "wait == Variações", "type 11 2", "type 15 1");
            tela = Fazer(t, "tap [icon e8b6]", "answer Azul"); // the search keeps the table's variations
            Assert.Contains("Azul - GG", tela);
            Assert.DoesNotContain("Azul - P", tela);
            Fazer(t, "tap [icon e161]", "wait Branco - GG");
            tela = Fazer(t, "tap [icon f206]", "answer 7890001000111", "wait TEN-001");
            Assert.Contains("Camiseta Básica Algodão Caixa com 12 - Azul - GG | Unitário bruto: R$ 32,89", tela);
            // Before any discount, 15% IPI and 12.5% ST of the net 229,90 are 34,485 + 28,7375 =
            // 63,2225, shown as 63,22; net plus taxes gives 293,12.
            Assert.Contains("IPI: 15,00%   ST: 12,50%   Impostos: R$ 63,22 | Total: R$ 293,12", tela);

            // Entering 30 in control 29 is refused against the 10,0% maximum; the value 10 is then
            // accepted.
            Assert.Contains("ultrapassou o desconto máximo de 10,0%", Fazer(t, "type 29 30"));
            tela = Fazer(t, "answer Ok", "type 29 10");
            // With 10% off, the net is 206,91. IPI 31,0365 plus ST 25,86375 is 56,90025, shown as
            // 56,90, and 206,91 + 56,90 = 263,81.
            Assert.Contains("Impostos: R$ 56,90 | Total: R$ 263,81", tela);
            Assert.Contains("Total do pedido: R$ 362,48", tela);

            Assert.Contains("R$ 362,48", Fazer(t, "tap Salvar", "wait Não Enviados"));
            var banco = ApplicationService.GlobalServiceProvider.GetRequiredService<DBContextFactory>().NewDBContext(true);
            // Single also requires that client 104 has exactly one pending order in the local
            // database.
            string id = banco.PedidoFV.Single(p => p.Id_Cliente == "104" && p.PedidoPendente).Id;
            PedidoFVModel pedido = await banco.PedidoFV.GetPedidoForCadastro(id);
            Assert.True(pedido.PedidoPendente);
            // The saved order must hold three items and the total shown on screen.
            Assert.Equal(3, pedido.Itens.Count);
            Assert.Equal(362.48m, pedido.ValorTotal);
            // The stored total must also equal the model's own recalculation, so the persisted
            // total can't drift from the sum of the items.
            Assert.Equal(pedido.CalculaValorTotal(), pedido.ValorTotal);

            // Atacado Paulista (SP): items priced from Tabela Sudeste, the only table allowed; a bonus order, its type picked before its client, has no payment condition.
            Assert.DoesNotContain("Condição de Pagamento", Fazer(t, "show", "tap [icon e145]", "wait Novo Pedido", "pick Tipo do Pedido Bonificação"));
            Fazer(t, "tap [icon e8b6]", "wait Localizar por Código", "type Localizar por Código 107", "tap Atacado Paulista");
            tela = Fazer(t, "tap Itens", "tap Incluir Produto", "wait Selecionar Produto", "tap Meia Cano Médio",
                "tap Incluir Produto", "wait Selecionar Produto", "tap Jaqueta Puffer Leve");
            // Both items of the client in SP are priced from Tabela Sudeste, each showing its own
            // price in the picker.
            Assert.Contains("picker \"Tabela de Preço\": R$ 9,18 - Tabela Sudeste", tela);
            Assert.Contains("picker \"Tabela de Preço\": R$ 269,89 - Tabela Sudeste", tela);
            // A long press on the saved order's row and the toolbar icon send it after
            // confirmation.
            Assert.Contains("enviado(s) com sucesso", Fazer(t, "tap Salvar", "wait Não Enviados", "hold ATACADO PAULISTA", "tap [icon e2c3]", "answer Sim", "wait com sucesso"));
            // Single requires exactly one order in the server store with client 107 and type 3.
            var bonificacao = t.Servidores.Armazem().Todos("pedido-fv").Single(p => p["Id_Cliente"]?.ToString() == "107" && p["Id_TipoPedido"]?.ToString() == "3");
            // Both a missing and an empty payment condition pass.
            Assert.True(string.IsNullOrEmpty(bonificacao["Id_CondicaoPagamento"]?.ToString()));

            // The earlier pending order opens as a modal whose title carries the internal code
            // read from the database above.
            tela = Fazer(t, "answer OK", "tap MAGAZINE MARINGA EIRELI", "wait Total do pedido");
            Assert.Contains($"== Pedido {pedido.CodigoInterno} / Pedido (modal)", tela);
            Assert.Contains("Itens: 3", tela);
            // The server's sales history of an item without variations.
            Assert.Contains("Nenhuma venda do produto TEN-001 para MAGAZINE MARINGA EIRELI", Fazer(t, "tap Itens", "tap [icon e889]", "wait Histórico"));
        }

        [Fact]
        public async Task Pedido_enviado_abre_somente_leitura_gera_o_pdf_e_a_copia_guarda_o_endereco_de_entrega()
        {
            await using var t = await Telefone.Ligar();
            // Order 5002 is cloned and changed in the server store before login, so the data the
            // app receives on login carries client 105 and address CE105-1.
            var enviado = t.Servidores.Armazem().Buscar("pedido-fv", "5002").DeepClone().AsObject();
            enviado["Id_Cliente"] = "105";
            enviado["Id_EnderecoEntrega"] = "CE105-1"; // not the client's delivery address
            t.Servidores.Armazem().Gravar("pedido-fv", enviado);
            t.Entrar();
            // A copy for a client with an overdue title: its credit notice closes, then the block's message, and the copy opens without the client.
            Assert.Contains("parcela(s) vencida(s)", Fazer(t, Busca + "5001", "tap 5001 (FV5001)", "wait == Pedido 5001", "tap Opções", "answer Copiar pedido", "wait == Aviso"));
            Assert.Contains("\"Cliente\":  (read-only)", Fazer(t, "back", "wait restrições de crédito", "answer Ok", "wait Novo Pedido"));
            // Leaving the copy asks for confirmation. The test then goes back to the list and
            // opens 5002, which has been sent and is expected to show only the Opções toolbar item
            // and disabled type and quantity fields.
            string tela = Fazer(t, "back", "answer Sim", "back", Busca + "5002", "tap 5002 (FV5002)", "wait == Pedido 5002");
            Assert.Contains("toolbar: [1] Opções", tela);
            Assert.Contains("picker \"Tipo do Pedido\": Venda (disabled)", tela);
            Assert.Contains("\"Quantidade\": 15 (disabled)", Fazer(t, "tap Itens"));

            tela = Fazer(t, "tap Opções", "answer Gerar PDF");
            // The share can appear after Fazer has returned, so when it isn't in the text yet, the
            // test waits for it separately.
            if (!tela.Contains("share:"))
                tela = t.Executar("wait share:");
            // The path is the first non-space token ending in .pdf that follows the quoted share
            // title.
            string pdf = System.Text.RegularExpressions.Regex.Match(tela, @"share: ""[^""]*"": (\S+\.pdf)").Groups[1].Value;
            // The file is read as text and must start with the %PDF header.
            Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));

            // A copy keeps the order's delivery address.
            tela = Fazer(t, "tap Opções", "answer Copiar pedido", "wait Novo Pedido");
            Assert.Contains("\"Endereço de Entrega\": Principal:", tela);
        }

        [Fact]
        public async Task Sem_sincronizar_alem_do_limite_a_lista_avisa_e_bloqueia_a_inclusao()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            var config = ApplicationService.GlobalServiceProvider.GetRequiredService<ConfigService>();
            // The last synchronization is moved back 73 hours, one hour past the 72-hour limit in
            // the warning.
            await config.Set<DateTime?>(Config.FV_DATA_ULTIMA_SINCRONIZACAO, DateTime.Now.AddHours(-73));

            // Opening the order list is expected to raise the warning.
            string tela = t.Executar("show", "menu", "tap Pedidos", "wait sem ter sincronizado");
            Assert.Contains("Não é permitido incluir e alterar pedidos sem ter sincronizado por 72 horas.", tela);
            // Once the warning is dismissed, the new-order icon used by NovoPedido is shown
            // disabled.
            Assert.Contains("[icon e145] (disabled)", Fazer(t, "answer OK"));
        }

        [Fact]
        public async Task Envio_dos_marcados_troca_pelo_pedido_do_servidor_e_recalcula_o_flex()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            // The flex balance starts at 250,0; the order sent below changes the open amount.
            Assert.Contains("Saldo atual: 250,0", Fazer(t, "show", "menu", "tap Saldo Flex", "wait Saldo atual"));

            Fazer(t, "menu", "tap Pedidos", "wait Localizar por Código");
            NovoPedido(t, "103", "Norte Paraná");
            // From the client's past orders ("Produto por Data"): Jaqueta Puffer, 3 units.
            Fazer(t, "tap 6", "wait Jaqueta Puffer Leve |", "tap 14", "tap Itens", "type % Desconto 5");
            // Saving puts the order in the unsent list, where its internal code appears among the
            // "|"-separated parts of the row.
            string tela = Fazer(t, "tap Salvar", "wait Não Enviados");
            // The internal code is the part made of five digits, a dot and five digits; First
            // throws if there is none.
            string codigo = tela.Split('|').Select(s => s.Trim()).First(s => System.Text.RegularExpressions.Regex.IsMatch(s, @"^\d{5}\.\d{5}$"));

            tela = Fazer(t, "hold CONFECCOES NORTE PARANA", "tap [icon e92d]", "tap [icon e836]", "tap [icon e92d]", "tap [icon e2c3]");
            // Sending the selected orders asks for confirmation first.
            Assert.Contains("Deseja enviar o(s) pedido(s) selecionado(s)?", tela);
            Assert.Contains("enviado(s) com sucesso", Fazer(t, "answer Sim", "wait com sucesso"));

            // The server store holds the received order under its own Id; searching the list by
            // the internal code must then show "id (code)" with an open status.
            var recebido = t.Servidores.Armazem().Todos("pedido-fv").Single(p => p["CodigoInterno"]?.ToString() == codigo);
            string id = recebido["Id"].ToString();
            tela = Fazer(t, "answer OK", Busca + codigo);
            Assert.Contains($"{id} ({codigo})", tela);
            Assert.Contains("Pedido em aberto", tela);

            // Open: order 5003's -40,00 and this order's 5 % of 3 × 253,6485.
            tela = Fazer(t, "menu", "tap Saldo Flex", "wait Saldo atual");
            // 5% of 3 × 253,6485 is 38,047275, about 38,05; adding order 5003's -40,00 gives
            // -78,05.
            Assert.Contains("+ Saldo em aberto: -78,05", tela);
            // The current balance becomes 250,00 - 78,05 = 171,95.
            Assert.Contains("[1] label: 171,95", tela);
        }

        // Rules: discount and taxes (PedidoFVItemModel totals and the order total are covered in TaldaNo.Tests).

        static PedidoFVItemModel Item(decimal pQuantidade, decimal pUnitario, decimal pDesconto = 0m)
            => new PedidoFVItemModel { Quantidade = pQuantidade, ValorUnitario = pUnitario, DescontoAcrescimo = pDesconto };

        [Fact]
        public void Desconto_percentual_e_o_valor_sobre_o_bruto_sem_impostos()
        {
            // Null is passed for the dependencies these calculations don't reach; only the tax
            // service is real.
            var desconto = new DescontoPedidoFVService(null, new ImpostoPedidoFVService(null), null);
            var item = Item(3, 50m);
            // -10% of the gross 3 × 50 = 150 is -15.
            Assert.Equal(-15m, desconto.ApuraDescontoPorPercentual(item, -10m));
            item.DescontoAcrescimo = -15m;
            // And back again: -15 over 150 is -10%.
            Assert.Equal(-10m, desconto.ApuraPercentualDesconto(item));
            // A zero gross gives 0% instead of a division by zero.
            Assert.Equal(0m, desconto.ApuraPercentualDesconto(Item(1, 0m, -5m)));
            // With quantity 0 the percentage still comes out as 1 / 25 = 4%, so a zero quantity
            // doesn't make the base zero.
            Assert.Equal(4m, desconto.ApuraPercentualDesconto(Item(0, 25m, 1m)));
        }

        [Fact]
        public async Task Desconto_por_total_ou_unitario_liquido_desconta_os_impostos()
        {
            var desconto = new DescontoPedidoFVService(null, new ImpostoPedidoFVService(null), null);
            var item = Item(2, 100m);
            item.Ipi = new IpiImposto { Aliquota = 10m };
            item.ST = new StImposto { Aliquota = 10m };
            // Índice (1,10 × 1,10): a total of 217,80 with taxes is 180,00 before them.
            Assert.Equal(-20m, await desconto.ApuraDescontoPorTotal(item, 217.80m));
            // A net unit price of 90 on quantity 2 is 180 as well, giving the same -20 against
            // 200.
            Assert.Equal(-20m, await desconto.ApuraDescontoPorUnitarioLiquido(item, 90m));
            // With quantity 0 the difference is taken per unit: 50 - 40 = +10.
            Assert.Equal(10m, await desconto.ApuraDescontoPorUnitarioLiquido(Item(0, 40m), 50m));
        }

        [Theory]
        [InlineData(TipoEnquadramentoFiscalEnum.SIMPLES_NACIONAL, TipoContribuinteEnum.Revendedor, 10.0, 20.0)]
        [InlineData(TipoEnquadramentoFiscalEnum.Normal, TipoContribuinteEnum.Revendedor, 12.5, 25.0)]
        [InlineData(TipoEnquadramentoFiscalEnum.SIMPLES_NACIONAL, TipoContribuinteEnum.NÃO_CONTRIBUINTE, 0.0, 0.0)]
        public async Task St_segue_o_enquadramento_do_cliente_sobre_o_liquido(TipoEnquadramentoFiscalEnum pEnquadramento,
            TipoContribuinteEnum pContribuinte, double pAliquota, double pValor)
        {
            var imposto = new ImpostoPedidoFVService(null);
            var preco = new TabelaPrecoProdutoModel { AliquotaST = 12.5m, AliquotaSTSimples = 10m };
            var cliente = new ClienteModel { TipoEnquadramentoFiscal = pEnquadramento, TipoContribuinte = pContribuinte };

            // The item's net is 2 × 110 - 20 = 200. A reseller under Simples gets the Simples
            // rate, 10% = 20; a reseller under the normal regime gets 12.5% = 25; a
            // non-contributor gets nothing.
            StImposto st = await imposto.ApuraST(Item(2, 110m, -20m), preco, cliente);
            // A null result counts as zero, so the non-contributor case passes whether the service
            // returns no tax or a zero one.
            Assert.Equal((decimal)pAliquota, st?.Aliquota ?? 0m);
            Assert.Equal((decimal)pValor, st?.Valor ?? 0m);
        }

        [Fact]
        public void Total_do_item_soma_impostos_ou_as_variacoes_arredondado()
        {
            var imposto = new ImpostoPedidoFVService(null);
            var servico = new ItemPedidoFVService(null, null, imposto, null, null, null);
            var item = Item(3, 33.333m);
            item.Ipi = new IpiImposto { Aliquota = 5m, Valor = 5.00m };
            item.ST = new StImposto { Aliquota = 6.4m, Valor = 6.40m };
            // 5,00 + 6,40 = 11,40, taken from the stored tax values.
            Assert.Equal(11.40m, imposto.GetTotalImpostos(item));
            // The index is the product of (1 + rate / 100) over both taxes: 1,05 × 1,064.
            Assert.Equal(1.05m * 1.064m, imposto.GetIndiceImpostos(item));
            // 3 × 33,333 = 99,999; adding 11,40 gives 111,399, rounded to 111,40.
            Assert.Equal(111.40m, servico.ApuraValorTotalItem(item));

            item.Variacoes.Add(new PedidoFVItemVariacaoModel { Quantidade = 2, ValorUnitario = 32.894m });
            item.Variacoes.Add(new PedidoFVItemVariacaoModel { Quantidade = 1, ValorUnitario = 10m });
            // Once variations exist the total comes from them alone: 2 × 32,894 + 1 × 10 = 75,788,
            // rounded to 75,79, and the 11,40 of taxes is not added.
            Assert.Equal(75.79m, servico.ApuraValorTotalItem(item));
        }
    }
}
