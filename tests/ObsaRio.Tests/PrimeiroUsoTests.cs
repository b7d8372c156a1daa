/*
 * UI tests follow a first use of the app: API address, device registration, login, side menu,
 * synchronization and home page. Each runs on a fresh Telefone session and checks screen text, the
 * server store and the local database opened by Banco. Two tests run single pieces outside the UI.
 * CidadePaginada overrides the synchronizer base's API fetch and insert, so its paging loop runs
 * against 120 in-memory cities with at most 50 per page while offsets, the query and stored ids
 * are recorded. DownloadInterrompido is a stream that fails partway, used to show that FileService
 * leaves no partial file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CyleRa.Applications;
using CyleRa.DataBase;
using CyleRa.Services;
using CyleRa.Services.Sincronizacao;
using JaldaTo.Valmelor_Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ObsaRio.Droid;
using Servers;
using TaldaNo.Configuracoes;
using TaldaNo.Enderecos;
using Xunit;

namespace ObsaRio.Tests
{
    /// <summary>Jobs 1–6: first start, API address, device, login, side menu, synchronization and home page.</summary>
    [Collection("App")]
    public class PrimeiroUsoTests
    {
        /// <summary>
        /// Each call builds a new context through the app's DBContextFactory, so repeated reads in
        /// the polling loops don't reuse an earlier context.
        /// </summary>
        static NordaNor.DBContext Banco() => ApplicationService.GlobalServiceProvider.GetRequiredService<DBContextFactory>().NewDBContext(true);

        [Fact]
        public async Task Endereco_da_API_digitado_recusa_o_errado_com_a_mensagem_da_pagina_e_o_QR_code_leva_adiante()
        {
            await using var t = await Telefone.Ligar();
            // Text that isn't a URL is refused on the page itself.
            string tela = t.Executar("wait Endereço da API", "type Endereço da API: a b c", "tap Ok");
            Assert.Contains("URL Inválida!", tela);
            // A well-formed address on port 1 of the local machine is expected to fail to connect,
            // and the API address page stays open.
            tela = t.Executar("answer Ok", "type Endereço da API: http://127.0.0.1:1", "tap Ok");
            Assert.Contains("Não foi possível conectar ao servidor", tela);
            Assert.Contains("== Endereço da API", tela);

            // the QR-code button opens the ZXing scanner page; the person types what the camera reads
            tela = t.Executar("answer Ok", "tap 4");
            // The button opens the scanner page, shown in the screen text as "-- scanner".
            Assert.Contains("-- scanner", tela);
            // The scanned value is given as an answer, and the address then has to appear in the
            // field.
            t.Executar("answer " + t.Servidores.Endereco(), "wait " + t.Servidores.Endereco());
            tela = t.Executar("tap Ok", "wait Informações do Dispositivo");
            Assert.Contains("== Informações do Dispositivo", tela);
        }

        [Fact]
        public async Task Endereco_da_API_pelo_CNPJ_da_empresa()
        {
            await using var t = await Telefone.Ligar();
            // the lookup (fv/consultar_ip.php) is on the vendor's portal, named by IP.txt in the program folder
            string ip = Path.Combine(JaldaTo.Utils.ProgramUtil.GetPathProgram(), "IP.txt");
            // IP.txt gets the test server's address, so the CNPJ lookup goes to it; the finally
            // block deletes the file so later tests don't find it.
            File.WriteAllText(ip, t.Servidores.Endereco());
            try
            {
                // Switch 2 changes the page from a typed address to the CNPJ field.
                t.Executar("wait Endereço da API", "toggle 2", "type CNPJ da Empresa 11.222.333/0001-81");
                string tela = t.Executar("tap Ok", "wait Informações do Dispositivo");
                Assert.Contains("== Informações do Dispositivo", tela);
            }
            finally
            {
                File.Delete(ip);
            }
        }

        [Fact]
        public async Task Registro_do_aparelho_envia_nome_e_email_e_o_aparelho_nao_liberado_e_recusado_na_sincronizacao()
        {
            // A device id other than the one the other tests use, so this device has to register
            // afresh.
            await using var t = await Telefone.Ligar("obsario-aparelho-02");
            t.Executar("wait Endereço da API", "type Endereço da API: " + t.Servidores.Endereco(), "tap Ok", "wait Informações do Dispositivo",
                "type Informe seu nome completo Tablet Dois", "type E-mail do responsável por este dispositivo dois@obsario.example",
                "tap Confirmar", "wait Acessar", "type Usuário JOAO", "type Senha joao123",
                "pick Área de Trabalho / Filial Matriz - Curitiba/PR", "tap Acessar", "wait Sincronização concluída", "answer Ok");

            // The server store keeps the device under its id, with the name and email typed on the
            // page.
            JsonObject aparelho = t.Servidores.Armazem().Buscar("aparelho", "obsario-aparelho-02");
            Assert.Equal("Tablet Dois", (string)aparelho["NomeAparelho"]);
            Assert.Equal("dois@obsario.example", (string)aparelho["EmailResponsavel"]);

            // After the update offer is refused, a manual synchronization is expected to stop with
            // the message that the device awaits release, even though the login synchronization
            // just finished.
            string tela = t.Executar("wait nova versão", "answer Recusar", "menu", "tap Sincronização", "tap Sincronizar com o Sistema");
            Assert.Contains("Aparelho Tablet Dois (obsario-aparelho-02) aguardando liberação do administrador.", tela);
        }

        [Fact]
        public async Task Login_com_senha_errada_mostra_a_recusa_do_servidor_e_mantem_a_pagina()
        {
            await using var t = await Telefone.Ligar();
            string tela = t.Executar("wait Endereço da API", "type Endereço da API: " + t.Servidores.Endereco(), "tap Ok",
                "wait Informações do Dispositivo", "tap Confirmar", "wait Acessar");
            // The work-area picker lists both branches before login.
            Assert.Contains("Matriz - Curitiba/PR | Filial - Joinville/SC", tela);
            tela = t.Executar("type Usuário JOAO", "type Senha errada", "pick Área de Trabalho / Filial Matriz - Curitiba/PR", "tap Acessar");
            Assert.Contains("Usuário ou senha inválidos!", tela);
            tela = t.Executar("answer Ok");
            // After the refusal the user field keeps its value, so only the password is typed
            // again.
            Assert.Contains("\"Usuário\": JOAO", tela);
            tela = t.Executar("type Senha joao123", "tap Acessar", "wait Sincronização concluída");
            Assert.Contains("Sincronização concluída", tela);
        }

        [Fact]
        public async Task ADMIN_escolhe_o_representante()
        {
            await using var t = await Telefone.Ligar();
            t.Executar("wait Endereço da API", "type Endereço da API: " + t.Servidores.Endereco(), "tap Ok",
                "wait Informações do Dispositivo", "tap Confirmar", "wait Acessar",
                "type Usuário ADMIN", "type Senha admin123", "pick Área de Trabalho / Filial Matriz - Curitiba/PR");
            string tela = t.Executar("tap Acessar", "wait Selecione um representante");
            Assert.Contains("JOAO", tela);
            Assert.DoesNotContain("PEDRO", tela); // FILIAL only
            // Picking a representative runs the synchronization for them; their full name is then
            // expected in the side menu.
            t.Executar("tap MARIA", "wait Sincronização concluída", "answer Ok", "wait nova versão", "answer Recusar");
            Assert.Contains("MARIA APARECIDA SOUZA", t.Executar("menu"));
        }

        [Fact]
        public async Task Menu_lateral_abre_cada_pagina_troca_o_nome_e_pergunta_antes_de_sair()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            // Each pair is a menu item and the page title expected after tapping it.
            var paginas = new (string Item, string Titulo)[]
            {
                ("Página Inicial", "Página Inicial"), ("Pedidos", "Pedido"), ("Clientes", "Cliente"), ("Produtos", "Produtos"),
                ("Sincronização", "Sincronização com o Sistema"), ("Saldo Flex", "Saldo Flex"), ("Indicadores", "Indicadores"),
                ("Recursos Diversos", "Recursos Diversos"), ("Configurações", "Configurações"), ("Debug", "Debug"),
            };
            foreach (var (item, titulo) in paginas)
            {
                // "wait == title" waits for that page's header line; the loop visits the pages in
                // the order listed.
                string pagina = t.Executar("menu", "tap " + item, "wait == " + titulo);
                Assert.Contains("== " + titulo, pagina);
            }

            // The pages left (a content page and a tabbed one) no longer follow the theme; the page on screen does.
            dynamic debug = Xamarin.Forms.Application.Current.GetCurrentPage();
            t.Executar("menu", "tap Clientes", "wait Pesquisar");
            dynamic clientes = Xamarin.Forms.Application.Current.GetCurrentPage();
            t.Executar("menu", "tap Página Inicial", "wait == Página Inicial");
            // The default theme is saved in the configuration and applied on the main thread, and
            // the page on screen must then hold that same instance.
            var tema = JaldaTo.Applications.TemaStyle.GetTemaDefault();
            await ApplicationService.GlobalServiceProvider.GetRequiredService<ConfigService>().Set(Config.APP_TEMA, tema);
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => ConfigTemas.Configurar(tema));
            t.Executar("show");
            Assert.Same(tema, ((dynamic)Xamarin.Forms.Application.Current.GetCurrentPage()).TemaStyle);
            // The Debug and Clientes pages captured earlier must not hold the new theme instance.
            Assert.NotSame(tema, debug.TemaStyle);
            Assert.NotSame(tema, clientes.TemaStyle);

            string tela = t.Executar("menu", "tap JOÃO CARLOS DA SILVA");
            Assert.Contains("-- prompt: Seu nome", tela);
            // Cancelling the name prompt keeps the old name on the menu label.
            Assert.Contains("tappable label: JOÃO CARLOS DA SILVA", t.Executar("answer Cancelar"));
            t.Executar("tap JOÃO CARLOS DA SILVA");
            Assert.Contains("Joãozinho", t.Executar("answer Joãozinho"));
            string nome = null;
            // The rename is saved asynchronously, so the user row is read again up to 50 times;
            // each delay runs after a read, 100 ms apart.
            for (int i = 0; i < 50 && nome != "Joãozinho"; i++, await Task.Delay(100))
                nome = (await Banco().Usuario.FirstAsync(u => u.Login == "JOAO")).Nome;
            Assert.Equal("Joãozinho", nome);

            // "Sim" ends the process (the test host here): only the question is checked
            tela = t.Executar("tap Sair");
            Assert.Contains("Você deseja finalizar este aplicativo?", tela);
            t.Executar("answer Não");
        }

        [Fact]
        public async Task Sincronizacao_pagina_os_registros_baixa_as_imagens_e_envia_os_clientes_novos()
        {
            await using var t = await Telefone.Ligar();
            t.Executar("wait Endereço da API", "type Endereço da API: " + t.Servidores.Endereco(), "tap Ok", "wait Informações do Dispositivo",
                "tap Confirmar", "wait Acessar", "type Usuário JOAO", "type Senha joao123", "pick Área de Trabalho / Filial Matriz - Curitiba/PR");
            string tela = t.Executar("tap Acessar", "wait Sincronização concluída", "answer Ok", "wait nova versão", "answer Recusar");
            // 64 cities on pages of at most 50
            Assert.Equal(t.Servidores.Armazem().Todos("cidade").Count(c => (bool)c["Ativo"]), await Banco().Cidade.CountAsync());
            // More than 50 cities means more than one page was fetched.
            Assert.True(await Banco().Cidade.CountAsync() > 50);
            string fotos = Path.Combine(t.Pasta, "files", "Valmelor", "Fotos");
            // Images arrive after the synchronization dialog, so the test waits up to 100 × 100 ms
            // for the attribute image to exist.
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(fotos, "produto-atributo", "cor_azul.png")); i++)
                await Task.Delay(100);
            Assert.True(File.Exists(Path.Combine(fotos, "produto", "produto_cam001.png")));
            Assert.True(File.Exists(Path.Combine(fotos, "produto-atributo", "cor_azul.png")));
            // A one-second pause gives the background saves time to raise a toast before the
            // screen is checked.
            await Task.Delay(1000);
            Assert.DoesNotContain("-- toast", t.Executar("show")); // the complements' saves (ProdutoAtributoSincronizador)

            // One test client is created through Debug, so the next synchronization has a new
            // client to send.
            t.Executar("menu", "tap Debug", "wait Número de Clientes", "type Número de Clientes 1", "tap Criar Cadastros", "wait Concluído", "answer OK");
            var pedido = t.Servidores.Armazem().Buscar("pedido-fv", "5003").DeepClone().AsObject();
            pedido["Itens"][0]["Id_Produto"] = "99"; // a product the server no longer has: asked for once, not forever
            t.Servidores.Armazem().Gravar("pedido-fv", pedido);
            tela = t.Executar("menu", "tap Sincronização", "wait Sincronizar com o Sistema", "tap Sincronizar com o Sistema", "answer Sim");
            // The manual synchronization reports its steps by entity, starting with Cidade.
            Assert.Contains("Sincronizando Cidade...", tela);
            tela = t.Executar("wait Sincronização concluída", "answer Ok", "wait Imagens dos Atributos");
            Assert.Contains("Sincronizando as Imagens dos Produtos... | 100% | Finalizado!",
                t.Executar("wait Sincronizando as Imagens dos Produtos... | 100% | Finalizado!"));
            Assert.Contains("Sincronizando os produtos complementares... | 100% | Finalizado!",
                t.Executar("wait Sincronizando os produtos complementares... | 100% | Finalizado!"));
            // The created client has to reach the server store under its generated name.
            Assert.Contains(t.Servidores.Armazem().Todos("cliente"), c => (string)c["Nome"] == "Cliente teste 1");
            // No toast may appear on the screen up to the end of the synchronization, including
            // for the order whose product the server no longer has.
            Assert.DoesNotContain("-- toast", tela);
        }

        [Fact]
        public async Task Sincroniza_sozinho_ao_entrar_quando_passaram_as_horas_configuradas()
        {
            await using var t = await Telefone.Ligar();
            t.Entrar();
            var config = ApplicationService.GlobalServiceProvider.GetRequiredService<ConfigService>();
            await config.Set<DateTime?>(Config.FV_DATA_ULTIMA_SINCRONIZACAO, DateTime.Now.AddHours(-25)); // FV_TEMPO_PROXIMA_SINCRONIZACAO: 24
            t.Executar("menu", "tap Configurações", "wait == Configurações", "tap Sair", "wait Acessar",
                "type Usuário JOAO", "type Senha joao123", "pick Área de Trabalho / Filial Matriz - Curitiba/PR");
            // Logging in again after 25 hours is expected to start the synchronization on its own.
            Assert.Contains("Sincronização concluída", t.Executar("tap Acessar", "wait Sincronização concluída"));
            t.Executar("answer Ok");
            // The stored last-synchronization time must now fall within the last five minutes.
            Assert.True(await config.Get<DateTime?>(Config.FV_DATA_ULTIMA_SINCRONIZACAO) > DateTime.Now.AddMinutes(-5));
        }

        [Fact]
        public async Task Pagina_inicial_mostra_o_HTML_configurado()
        {
            await using var t = await Telefone.Ligar();
            // The home page HTML is stored as an active configuration in the server store before
            // login, so the app has it after the login synchronization.
            t.Servidores.Armazem().Gravar("configuracao", new JsonObject
            {
                ["Id"] = "FV_PAGINA_INICIAL", ["ValueString"] = "<html><body><h1>Metas da semana</h1></body></html>", ["Ativo"] = true,
            });
            string tela = t.Entrar();
            Assert.Contains("== Página Inicial", tela);
            Assert.Contains("Metas da semana", tela);
        }

        [Fact]
        public async Task Pagina_inicial_sem_HTML_configurado_mostra_a_pagina_embutida()
        {
            await using var t = await Telefone.Ligar();
            // With no such configuration, login lands on the orders page, and the home page shows
            // its built-in content.
            Assert.Contains("== Pedido", t.Entrar());
            string tela = t.Executar("menu", "tap Página Inicial", "wait == Página Inicial");
            Assert.Contains("Força de Vendas", tela);
        }

        /// <summary>The synchronizer asks for pages until the server's total is reached, with the server's page size.</summary>
        sealed class CidadePaginada : SincronizadorIntegradorBase<CidadeModel>
        {
            public override string FriendlyName { get; set; } = "Cidade";
            /// <summary>
            /// 120 records, so pages of 50 start at offsets 0, 50 and 100, and the last page holds
            /// 20.
            /// </summary>
            public List<CidadeModel> Servidor = Enumerable.Range(1, 120).Select(i => new CidadeModel { Id = i.ToString() }).ToList();
            /// <summary>
            /// The offset of each fetch, in the order the fetches were asked for.
            /// </summary>
            public List<int> Offsets = new List<int>();
            public List<string> Gravados = new List<string>();
            /// <summary>
            /// The last query string the base passed in.
            /// </summary>
            public string Consulta;

            public CidadePaginada(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/cidade") { }

            /// <summary>
            /// Returns no latest update date, as an empty local table would.
            /// </summary>
            protected override Task<DateTime?> GetMaxDtAtualizDB() => Task.FromResult<DateTime?>(null);

            protected override Task<QueryRetornoModel<CidadeModel>> GetRegistrosApi(string query, int apiOffsetAtual)
            {
                Consulta = query;
                Offsets.Add(apiOffsetAtual);
                // Whatever page size the base asks for, at most 50 records come back, and
                // Pagination reports that limit, so the base must advance by the server's limit
                // and not by its own.
                int limite = Math.Min(LimitPadrao, 50); // the server caps the page
                return Task.FromResult(new QueryRetornoModel<CidadeModel>
                {
                    Results = Servidor.Skip(apiOffsetAtual).Take(limite).ToList(),
                    Pagination = new PaginationModel { Limit = limite, Offset = apiOffsetAtual, Total = Servidor.Count },
                });
            }

            public override Task InsertRegistrosDB(List<CidadeModel> registrosAlterados, int pOffsetAtual, int pTotalRegistros)
            {
                // Each insert is done under a lock in case inserts run concurrently. Every id is
                // recorded, so a record stored twice would fail the comparison in the test.
                lock (Gravados) Gravados.AddRange(registrosAlterados.Select(c => c.Id));
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task Sincronizador_pede_as_paginas_ate_o_total_e_grava_cada_registro_uma_vez()
        {
            // A unique temporary folder serves as the platform's data root; the finally block
            // removes it.
            string pasta = Path.Combine(Path.GetTempPath(), "obsario-pag-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The service provider holds only the DBContextFactory, built on a platform rooted
                // in the temporary folder.
                var plataforma = new AndroidSpecificPlatform(new Settings(pasta, "obsario-aparelho-01"));
                var servicos = new ServiceCollection()
                    .AddSingleton(sp => new DBContextFactory(new ObsaRio.Configuration.DBConfig(), sp, plataforma)).BuildServiceProvider();
                var sincronizador = new CidadePaginada(servicos);

                await sincronizador.SincronizarBuscas();

                // Exactly three fetches, at 0, 50 and 100; a fourth would mean the loop didn't
                // stop at the total of 120.
                Assert.Equal(new[] { 0, 50, 100 }, sincronizador.Offsets);
                // Every one of the 120 ids is stored once; both lists are sorted, so the order in
                // which pages are stored doesn't matter.
                Assert.Equal(sincronizador.Servidor.Select(c => c.Id).OrderBy(i => i), sincronizador.Gravados.OrderBy(i => i));
                // The query has to carry the active filter and sort by update date.
                Assert.Contains("filter.Ativo=true", sincronizador.Consulta);
                Assert.Contains("sort=DateUpdated", sincronizador.Consulta);
                // When the fetching ends, progress must show 100% and the completion message.
                Assert.Equal(100.0, sincronizador.Progresso.Percentual);
                Assert.Equal("Buscas concluídas!", sincronizador.Progresso.MensagemProgresso);
            }
            finally
            {
                // An IOException during cleanup is ignored, so a file still in use doesn't fail
                // the test.
                try { Directory.Delete(pasta, true); } catch (IOException) { }
            }
        }

        /// <summary>A download whose connection drops after the first blocks.</summary>
        sealed class DownloadInterrompido : MemoryStream
        {
            /// <summary>
            /// 200,000 zero bytes, of which only the first 100,000 can be read.
            /// </summary>
            public DownloadInterrompido() : base(new byte[200000]) { }

            /// <summary>
            /// This ReadAsync overload returns data while the position is below 100,000 and throws
            /// from there on, like a dropped connection.
            /// </summary>
            public override ValueTask<int> ReadAsync(Memory<byte> pBuffer, System.Threading.CancellationToken pCancelamento = default)
                => Position < 100000 ? base.ReadAsync(pBuffer, pCancelamento) : throw new IOException("Conexão interrompida.");
        }

        [Fact]
        public async Task Imagem_com_o_download_interrompido_falha_e_nao_fica_pela_metade()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "obsario-arq-" + Guid.NewGuid().ToString("N"));
            try
            {
                // FileService gets a platform rooted in the temporary folder and null for its
                // other dependencies.
                var arquivos = new FileService(null, new AndroidSpecificPlatform(new Settings(pasta, "obsario-aparelho-01")), null);
                // The IOException from the stream must reach the caller of SalvarArquivo.
                await Assert.ThrowsAsync<IOException>(() => arquivos.SalvarArquivo(new DownloadInterrompido(), "produto_cam001.png", "Fotos/produto"));
                // No file may be left at the target path after the failed save, not even a partial
                // one.
                Assert.False(File.Exists(arquivos.GetPathFile("produto_cam001.png", "Fotos/produto")));
            }
            finally
            {
                try { Directory.Delete(pasta, true); } catch (IOException) { }
            }
        }
    }
}
