using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CyleRa.Applications;
using CyleRa.Components.Captcha;
using Microsoft.Extensions.DependencyInjection;
using Servers;
using Servers.Externos;
using Xamarin.Forms;
using Xunit;

namespace ObsaRio.Tests
{
    /// <summary>Clients (list, entry, sending) and products (list, detail, history, zoom), as the representative uses them.</summary>
    [Collection("App")]
    public class ClienteProdutoTests
    {
        /// <summary>
        /// Runs the commands in order and returns the screen text the assertions search.
        /// </summary>
        static string Fazer(Telefone pTelefone, params string[] pComandos) => pTelefone.Fazer(false, pComandos);

        /// <summary>
        /// The label ends with a space, so the search text can be appended directly.
        /// </summary>
        const string BuscaCliente = "type Localizar por Código, CNPJ/CPF, Razão Social ou Fantasia ";
        const string BuscaProduto = "type Localizar por Descrição, Código Interno ou Código de Barras ";

        /// <summary>
        /// Waiting for "Pesquisar" makes the list ready before the next command.
        /// </summary>
        static string AbrirClientes(Telefone pTelefone) => Fazer(pTelefone, "show", "menu", "tap Clientes", "wait Pesquisar");

        [Fact]
        public async Task Lista_de_clientes_pesquisa_acoes_e_favoritos()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            AbrirClientes(t);

            // A filter matching nothing raises an alert. It is answered with OK before the next
            // search.
            string tela = Fazer(t, BuscaCliente + "xyzzy");
            Assert.Contains("Nenhum cadastro foi localizado utilizando este filtro!", tela);
            tela = Fazer(t, "answer OK", BuscaCliente + "101");
            Assert.Contains("Centro Moda", tela);
            Assert.DoesNotContain("Boutique Estrela", tela);

            // Row actions open on a long press on the client and are chosen by answering the
            // action sheet.
            Fazer(t, "hold Centro Moda", "answer Telefonar");
            Assert.Contains("dial: 4130001111", Fazer(t, "answer 4130001111"));
            Assert.Contains("whatsapp: 5541990001717", Fazer(t, "hold Centro Moda", "answer WhatsApp"));
            Assert.Contains("compras@centromoda.example", Fazer(t, "hold Centro Moda", "answer E-mail"));
            Assert.Contains("map:", Fazer(t, "hold Centro Moda", "answer Mostrar no Mapa"));
            // For the default user the sheet offers calling but not changing the operation;
            // MARIA's login shows it below.
            tela = Fazer(t, "tap 7");
            Assert.Contains("Realizar Chamada", tela);
            Assert.DoesNotContain("Alterar Operação", tela);
            Fazer(t, "answer Cancelar");

            tela = Fazer(t, "tap Centro Moda", "wait Razão Social", "tap 1", "back");
            // The alert may or may not appear after going back, so it is answered only if shown.
            if (tela.Contains("-- alert"))
                Fazer(t, "answer Sim");
            tela = AbrirClientes(t);
            Assert.Contains("Favoritos", tela);
            Assert.Contains("Centro Moda", tela);
        }

        [Fact]
        public async Task Alterar_operacao_abre_um_pedido_para_o_cliente_quando_o_usuario_tem_a_permissao()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar("MARIA", "maria123");
            AbrirClientes(t);
            string tela = Fazer(t, BuscaCliente + "107", "tap 7");
            Assert.Contains("Alterar Operação", tela);
            tela = Fazer(t, "answer Alterar Operação", "wait Tipo do Pedido");
            Assert.Contains("== Novo Pedido", tela);
            Assert.Contains("\"Cliente\": Atacado Paulista (ATACADO PAULISTA DE ROUPAS LTDA)", tela);
        }

        [Fact]
        public async Task Novo_cliente_pelo_cartao_cnpj_validado_salvo_e_enviado_com_os_ids_do_servidor()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            AbrirClientes(t);

            // This CNPJ is rejected by validation and the next one is accepted.
            string tela = Fazer(t, "tap 41", "wait Consultar o Cartão do CNPJ", "type CNPJ 33445566000100", "tap Consultar o Cartão do CNPJ");
            Assert.Contains("não é um CNPJ válido", tela);
            tela = Fazer(t, "answer OK", "type CNPJ 33445566000186", "tap Consultar o Cartão do CNPJ", "wait Utilizar estes dados");
            Assert.Contains("NOVA LOJA DE ROUPAS LTDA", tela);
            tela = Fazer(t, "tap Utilizar estes dados", "wait Razão Social");
            Assert.Contains("NOVA LOJA DE ROUPAS LTDA", tela);
            tela = Fazer(t, "tap Endereço");
            Assert.Contains("RUA RIACHUELO", tela);
            Assert.Contains("\"Cidade\": Curitiba", tela);

            // Saving is refused until an address is marked as main, then until the Inscrição
            // Estadual is valid; ISENTO passes.
            tela = Fazer(t, "tap 2");
            Assert.Contains("É obrigatório ter um endereço definido como principal no cliente!", tela);
            tela = Fazer(t, "answer Ok", "pick Endereço Principal", "tap 2");
            Assert.Contains("Inscrição Estadual não é válido", tela);
            // The third contact is added and then removed, so only two contacts must reach the
            // server.
            Fazer(t, "answer Ok", "tap Dados", "type Inscrição Estadual ISENTO", "tap 1", "tap Contatos", "tap Adicionar novo contato",
                "type 8 Carla Lima", "type 10 4733221100", "tap Adicionar novo contato", "type 17 Paulo Reis", "type 19 4733225500",
                "tap Adicionar novo contato", "type 26 Contato Removido", "tap 33", "answer Sim", "tap 2", "wait Localizar por Código");

            tela = Fazer(t, BuscaCliente + "33445566000186");
            Assert.Contains("NOVA LOJA", tela);
            // Before synchronising, the client exists only on the device.
            Assert.DoesNotContain(t.Servidores.Armazem().Todos("cliente"), c => (string)c["Documento"] == "33445566000186");

            Fazer(t, "menu", "tap Sincronização", "wait Sincronizar com o Sistema", "tap Sincronizar com o Sistema", "answer Sim", "wait Sincronização concluída", "answer Ok");
            JsonObject enviado = t.Servidores.Armazem().Todos("cliente").Single(c => (string)c["Documento"] == "33445566000186");
            Assert.Equal("ISENTO", (string)enviado["Documento2"]);
            Assert.Equal(new[] { "Carla Lima", "Paulo Reis" }, enviado["Contatos"].AsArray().Select(c => (string)c["Nome"]).OrderBy(n => n));
            Assert.Contains("NOVA LOJA", Fazer(t, "menu", "tap Clientes", "wait Favoritos"));
            tela = Fazer(t, "tap Pesquisar", BuscaCliente + "33445566000186");
            // After sync the device record carries the Id the server assigned.
            Assert.Contains("Código: " + (string)enviado["Id"], tela);
        }

        [Fact]
        public async Task Novo_cliente_pessoa_fisica_com_cpf_conferido()
        {
            await using var t = await Telefone.Ligar();
            // The CEP answer is stored on the fake server before login, so the lookup finds it.
            t.Servidores.Armazem().Gravar("cep-consultado", new JsonObject { ["Id"] = "80020310", ["Cep"] = "80020310", ["Cidade"] = "Curitiba",
                ["End"] = "Rua Marechal Deodoro", ["Bairro"] = "Centro", ["Uf"] = "PR", ["Complemento2"] = "" });
            t.Entrar();
            AbrirClientes(t);
            Fazer(t, "tap 41", "wait Consultar o Cartão do CNPJ", "pick Pessoa Fisica", "type CPF 52998224700", "type Nome maria teste",
                "tap Endereço", "pick Endereço Principal");
            string tela = Fazer(t, "type Cep 80020310", "wait Rua Marechal Deodoro");
            Assert.Contains("\"Cidade\": Curitiba", tela);
            tela = Fazer(t, "tap 2");
            // The first CPF is rejected and the corrected one is saved.
            Assert.Contains("O documento informado não é um CPF / CNPJ válido", tela);
            tela = Fazer(t, "answer Ok", "tap Dados", "type CPF 52998224725", "tap 2", "wait Pesquisar", BuscaCliente + "52998224725");
            // The name typed in lowercase is listed in uppercase.
            Assert.Contains("row: MARIA TESTE", tela);
            Assert.Contains("529.982.247-25", tela);
        }

        [Fact]
        public async Task Cliente_editado_ganha_endereco_pelo_cep_com_captcha_e_contato_e_vai_ao_servidor()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            AbrirClientes(t);
            Fazer(t, BuscaCliente + "102", "tap Boutique Estrela", "wait Razão Social", "tap Endereço", "tap Adicionar novo endereço");

            // This CEP lookup goes through a captcha page before the address is filled.
            string tela = Fazer(t, "type 28 86010000", "wait Texto da imagem");
            var captcha = (CaptchaPage)Application.Current.GetCurrentPage();
            // The captcha text is read from the fake server through the session in the page's
            // cookie header.
            string sessao = Captchas.SessaoDoCookie(captcha.CaptchaModelRecebido.Headers["Cookie"].First());
            string texto = t.Servidores.Services.GetRequiredService<Captchas>().TextoDaSessao(sessao);
            tela = Fazer(t, "type Texto da imagem " + texto, "tap Confirmar", "wait Avenida Higienópolis");
            Assert.Contains("\"Cidade\": Londrina", tela);

            Fazer(t, "type 30 1200", "tap Contatos", "tap Adicionar novo contato", "type 19 Ana Souza", "type 20 Financeiro", "type 25 ana@boutique.example");
            tela = Fazer(t, "tap 2", "wait Localizar por Código");
            Assert.DoesNotContain("-- alert", tela);

            Fazer(t, "menu", "tap Sincronização", "wait Sincronizar com o Sistema", "tap Sincronizar com o Sistema", "answer Sim", "wait Sincronização concluída", "answer Ok");
            JsonObject cliente = t.Servidores.Armazem().Buscar("cliente", "102");
            var enderecos = cliente["Enderecos"].AsArray().Select(e => e.AsObject()).ToList();
            JsonObject novo = enderecos.Single(e => (string)e["Cep"] == "86010000");
            // The existing address CE102-1 must survive alongside the new one.
            Assert.Contains(enderecos, e => (string)e["Id"] == "CE102-1");
            JsonObject contato = cliente["Contatos"].AsArray().Select(c => c.AsObject()).Single(c => (string)c["Nome"] == "Ana Souza");

            tela = Fazer(t, "menu", "tap Clientes", "wait Localizar por Código", BuscaCliente + "102", "tap Boutique Estrela", "wait Razão Social", "tap Endereço");
            Assert.Contains("Avenida Higienópolis", tela);
            Assert.Equal(2, cliente["Enderecos"].AsArray().Count);
            // The new address and contact come back with Ids set by the server.
            Assert.NotNull((string)novo["Id"]);
            Assert.NotNull((string)contato["Id"]);
        }

        [Fact]
        public async Task Produtos_listados_pesquisados_e_abertos_no_detalhe()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            string tela = Fazer(t, "show", "menu", "tap Produtos", "wait Localizar por Descrição");
            Assert.Contains("Bermuda Moletom", tela);

            // A search with no match shows an alert, answered before the next search.
            tela = Fazer(t, BuscaProduto + "zzz");
            Assert.Contains("Nenhum produto foi localizado utilizando este filtro!", tela);
            tela = Fazer(t, "answer OK", BuscaProduto + "camiseta");
            Assert.Contains("Camiseta Polo Piquet", tela);
            Assert.DoesNotContain("Bermuda", tela);

            tela = Fazer(t, "tap Camiseta Polo Piquet", "wait CAM-002");
            Assert.Contains("== Produto ==", tela);
            Assert.Contains("Camiseta Polo Piquet", tela);
        }

        [Fact]
        public async Task Historico_do_produto_para_o_cliente_e_imagens_no_zoom()
        {
            await using var t = await Telefone.Ligar();
            // A copy of order 5002 with new Ids, whose first item points at product "1", gives the
            // product sales history for this client.
            var pedido = t.Servidores.Armazem().Buscar("pedido-fv", "5002").DeepClone().AsObject();
            pedido["Id"] = "5902";
            pedido["CodigoInterno"] = "FV5902";
            pedido["Itens"][0]["Id"] = "PI902";
            pedido["Itens"][1]["Id"] = "PI903";
            pedido["Itens"][0]["Id_Produto"] = "1";
            t.Servidores.Armazem().Gravar("pedido-fv", pedido);
            t.Entrar();

            Fazer(t, "show", "menu", "tap Pedidos", "wait Localizar por Código", "tap 5", "wait Tipo do Pedido", "tap 10", "wait Localizar por Código",
                BuscaCliente + "102", "tap Boutique Estrela", "wait Boutique Estrela (", "tap Itens", "tap Incluir Produto", "wait Localizar por Descrição",
                BuscaProduto + "CAM-001", "tap Camiseta Básica", "wait Variações");

            string tela = Fazer(t, "tap 4", "wait Histórico");
            Assert.Contains("Histórico de vendas do item para o cliente", tela);
            // The history row shows the copied order 5902.
            Assert.Contains("5902 15,0 99,9", tela);
            tela = Fazer(t, "back", "wait Variações", "tap 5");
            Assert.Contains("-- popup --", tela);
            Assert.Contains("carousel (1 items", tela);
        }
    }
}
