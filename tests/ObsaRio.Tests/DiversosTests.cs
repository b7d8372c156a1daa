/*
 * End-to-end tests of the app's secondary features: indicators, settings, app update, error
 * reporting and the Debug page. Each test starts a device session with Telefone.Ligar and usually
 * logs in with Entrar. It then sends screen commands (menu, tap, wait, type, answer, toggle, pick)
 * through Executar and checks the screen text returned, along with the files, SQLite database and
 * server store the run leaves behind. The assembly attribute sets the version that one test makes
 * the app report, so it can be compared with the servers' offer. Falha feeds an exception to the
 * app's handler on the UI thread, and ExcecoesGuardadas counts the error rows the app keeps
 * locally while the API cannot be reached. The class is in the xUnit "App" collection, so it
 * doesn't run in parallel with other tests of that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JaldaTo.Applications.Versions;
using JaldaTo.Exceptions;
using JaldaTo.Utils.HttpClients;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils;
using Microsoft.Data.Sqlite;
using Servers;
using Servers.Infra;
using Xunit;

// The version the servers offer (1.1.0, code 2): a test points the app's version at this assembly.
[assembly: CustomVersion("1.1.0", 2)]

namespace ObsaRio.Tests
{
    /// <summary>Indicators, settings, app update, error reporting and the test-data page, as the person uses them.</summary>
    [Collection("App")]
    public class DiversosTests
    {
        /// <summary>
        /// For each of two menu items, the app is expected to open a web view. The URL after "web:
        /// " in the screen text is fetched directly, so the test checks both that the URL carries
        /// an auth parameter and that the API serves the titled page for it.
        /// </summary>
        [Fact]
        public async Task Indicadores_e_Recursos_Diversos_abrem_as_paginas_da_API_com_o_token_do_login()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            using var http = new HttpClient();
            foreach (var (item, titulo) in new[] { ("Indicadores", "<h2>Indicadores</h2>"), ("Recursos Diversos", "<h2>Recursos diversos</h2>") })
            {
                // The regex takes the first run of non-space characters after "web: ". If there is
                // no match, Value is empty and the asserts below fail.
                string url = Regex.Match(t.Executar("menu", "tap " + item, "wait web:"), @"web: (\S+)").Groups[1].Value;
                Assert.Contains("auth=", url);
                // A plain HttpClient with no login state fetches the page, so it can only succeed
                // on what the URL itself carries; GetStringAsync throws on a non-success status.
                Assert.Contains(titulo, await http.GetStringAsync(url));
            }
        }

        /// <summary>
        /// The settings page shows the device name, uploads both database files as a backup,
        /// switches to a second server's address and logs off, in that order on one session.
        /// </summary>
        [Fact]
        public async Task Configuracoes_enviam_o_backup_mostram_o_aparelho_trocam_a_API_e_saem()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            string tela = t.Executar("menu", "tap Configurações", "wait Nome do aparelho");
            // The regex needs at least one non-space character after the label, so an empty device
            // name fails.
            Assert.Matches(@"Nome do aparelho:"": \S+", tela);

            // Confirms the upload and dismisses the completion dialog; the server store's backups
            // folder must then hold both the app database and the matriz database.
            t.Executar("tap Enviar backup do Banco de Dados", "answer Sim", "wait Backup Concluido", "answer OK");
            var backups = t.Servidores.Armazem().ListarArquivos("backups");
            Assert.Contains(backups, a => a.EndsWith("Valmelor_FV_App.db"));
            Assert.Contains(backups, a => a.EndsWith("Valmelor_FV_matriz.db"));

            // A second set of servers, started with 0 as its port argument, supplies the address
            // the API setting is changed to; it is disposed when the test ends.
            await using var outra = await Servidores.Iniciar(0);
            t.Executar("tap Endereço da API:", "wait == Endereço da API ==", "type Endereço da API: " + outra.Endereco(), "tap Ok");
            // After the change the settings page is expected to show the new address as a
            // read-only field.
            Assert.Contains(outra.Endereco() + " (read-only)", t.Executar("wait Nome do aparelho"));

            // Leaving the app returns it to the login page, recognised by its Acessar button.
            Assert.Contains("Acessar", t.Executar("tap Sair", "wait Acessar"));
        }

        [Fact]
        public async Task A_limpeza_de_imagens_remove_os_arquivos_do_aparelho()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            string arquivos = Path.Combine(t.Pasta, "files", "Valmelor");
            // Precondition: after login the device folder holds files under files/Valmelor;
            // without them the final check would pass without anything having been removed.
            Assert.NotEmpty(Directory.GetFiles(arquivos, "*", SearchOption.AllDirectories));

            string tela = t.Executar("menu", "tap Configurações", "wait Limpeza", "tap Limpeza", "wait Remover");
            // The cleanup page lists its switches as "[n] switch"; the numbers are collected in
            // screen order and the third one is turned on, so the test depends on that order.
            var chaves = Regex.Matches(tela, @"\[(\d+)\] switch").Select(m => m.Groups[1].Value).ToList();
            t.Executar("toggle " + chaves[2], "tap Remover as informações", "answer Sim", "wait Limpeza concluida", "answer OK");
            // Passes when the folder is gone, or when it still exists but holds no file at any
            // depth.
            Assert.False(Directory.Exists(arquivos) && Directory.EnumerateFiles(arquivos, "*", SearchOption.AllDirectories).Any());
        }

        [Fact]
        public async Task Uma_versao_nova_e_baixada_conferida_pelo_MD5_e_entregue_ao_instalador()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            // Tapping the update item is expected to download the package and hand it to the
            // installer, which shows in the screen text as "open file:" followed by a path in the
            // device's Download folder.
            string tela = t.Executar("menu", "wait Atualizar Aplicativo", "tap Atualizar Aplicativo");
            string apk = Path.Combine(t.Pasta, "Download", "br.com.obsario.fv_2.apk");
            Assert.Contains("open file: " + apk, tela);
            // A byte-for-byte comparison with the seed package in the server store shows that the
            // whole file arrived.
            Assert.Equal(File.ReadAllBytes(Path.Combine(t.Servidores.Armazem().PastaSementes, "apk", "obsario_fv_2.apk")), File.ReadAllBytes(apk));
        }

        [Fact]
        public async Task A_mesma_versao_do_servidor_nao_oferece_atualizacao()
        {
            await using var t = await Telefone.Ligar();
            // Pointing the entry assembly at this test assembly makes the app report the 1.1.0 /
            // code 2 version from the attribute above. It is set after Ligar and before Entrar, so
            // the login-time check already sees it.
            ProgramUtil.CustomEntryAssembly = typeof(DiversosTests).Assembly;
            string tela = t.Entrar() + t.Executar("menu");
            // "ova versão" matches the update prompt without its first letter, so the check
            // catches it whether it starts with "N" or "n".
            Assert.DoesNotContain("ova versão", tela);
            // Nothing may have been downloaded either; Directory.GetFiles throws if the Download
            // folder doesn't exist.
            Assert.Empty(Directory.GetFiles(Path.Combine(t.Pasta, "Download")));
        }

        /// <summary>An unexpected fault on the UI thread, handled as the app handles every exception it catches.</summary>
        static void Falha(Exception pErro) => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => _ = CyleRa.Services.Error.HandleException(pErro));

        /// <summary>
        /// Opens the app's own SQLite file in the device folder and counts the Excecoes rows. The
        /// test below expects an error reported while the servers are down to be stored there and
        /// removed by the next synchronization.
        /// </summary>
        static long ExcecoesGuardadas(Telefone t)
        {
            using var banco = new SqliteConnection("Data Source=" + Path.Combine(t.Pasta, "databases", "Valmelor_FV_App.db"));
            banco.Open();
            using var contar = banco.CreateCommand();
            contar.CommandText = "SELECT COUNT(*) FROM Excecoes";
            // Microsoft.Data.Sqlite returns COUNT(*) as a long, hence the cast.
            return (long)contar.ExecuteScalar();
        }

        [Fact]
        public async Task Um_erro_e_mostrado_e_enviado_a_API_sem_servidor_fica_no_aparelho_ate_a_sincronizacao_e_um_401_sai()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            // Falha only queues the handler on the main thread and returns at once, so the test
            // waits for the message to appear on screen.
            Falha(new InvalidOperationException("Falha de teste A"));
            Assert.Contains("Falha de teste A", t.Executar("wait Falha de teste A"));
            // The report reaches the server asynchronously, so the server store is polled up to 50
            // times, 200 ms apart (about 10 s), before the assert.
            for (int i = 0; i < 50 && !t.Servidores.Armazem().Todos("excecao").Any(e => Jd.Str(e, "Mensagem") == "Falha de teste A"); i++) await Task.Delay(200);
            Assert.Contains(t.Servidores.Armazem().Todos("excecao"), e => Jd.Str(e, "Mensagem") == "Falha de teste A");

            // The port is saved so the servers can be restarted later at the address the app
            // already uses.
            int porta = t.Servidores.Porta();
            // With the servers stopped, error B cannot be sent and has to be kept on the device.
            await t.Servidores.StopAsync();
            Falha(new InvalidOperationException("Falha de teste B"));
            t.Executar("wait Falha de teste B");
            // Same 10-second polling, this time on the local table. Exactly one row is expected,
            // so error A, which was sent successfully, must not also be stored.
            for (int i = 0; i < 50 && ExcecoesGuardadas(t) == 0; i++) await Task.Delay(200);
            Assert.Equal(1L, ExcecoesGuardadas(t));

            // The servers come back without the session: a call answers 401 and the app logs off.
            await using var novo = await Servidores.Iniciar(porta);
            // A direct call through LibHttpApi's client to the restarted servers is expected to
            // raise an HttpException with status 401.
            var erro = await Assert.ThrowsAsync<HttpException>(async () => await (await LibHttpApi.NewClient()).GetAsync<object>("mobile/configuracao"));
            Assert.Equal(401, erro.StatusCode);
            // That 401 goes to the same handler as the other faults, which is expected to show the
            // re-login message and return to the login page.
            Falha(erro);
            Assert.Contains("Faça o login novamente", t.Executar("wait Acessar"));
            // Log in again, refuse the update offer that follows login, then run a manual
            // synchronization, which is expected to send the stored error B.
            t.Executar("answer Ok", "type Usuário JOAO", "type Senha joao123", "pick Área de Trabalho / Filial Matriz - Curitiba/PR", "tap Acessar",
                "wait nova versão", "answer Recusar", "menu", "tap Sincronização", "wait Sincronizar com o Sistema", "tap Sincronizar com o Sistema",
                "wait você confirma", "answer Sim", "wait Sincronização concluída");
            Assert.Contains(novo.Armazem().Todos("excecao"), e => Jd.Str(e, "Mensagem") == "Falha de teste B");
            // Once synchronization has sent it, no error row remains on the device.
            Assert.Equal(0L, ExcecoesGuardadas(t));
        }

        [Fact]
        public async Task A_pagina_de_Debug_cria_clientes_e_pedidos_de_teste()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            // Two test clients are created first; the order form is then filled with a type,
            // client code 105, payment condition, product 1, price table and quantity 12 to create
            // two orders.
            t.Executar("menu", "tap Debug", "wait Criar Cadastros", "type Número de Clientes 2", "tap Criar Cadastros");
            Assert.Contains("Concluído!", t.Executar("wait Concluído!"));
            t.Executar("answer OK", "type Número de Pedidos 2", "pick Tipo do pedido Venda", "type Cliente 105", "pick Condição de Pagamento À vista",
                "type Produto 1", "pick Tabela de Preço Tabela Sul", "type Quantidade 12", "tap Criar Pedidos");
            Assert.Contains("Concluído!", t.Executar("wait Concluído!"));
            string pedidos = t.Executar("answer OK", "menu", "tap Pedidos", "wait Pedido");
            // The order list screen must show exactly two "row:" lines after the two orders are
            // created.
            Assert.Equal(2, Regex.Matches(pedidos, "row:").Count);
        }
    }
}
