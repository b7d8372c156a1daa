using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo.Applications;
using JaldaTo.Valmelor_Api;
using TaldaNo.Configuracoes;
using Valmelor_Authentication_Interfaces;
using CyleRa.Components;
using CyleRa.DataBase;
using CyleRa.Https;
using CyleRa.Pages;
using CyleRa.Services;
using CyleRa.Util;
using Xamarin.Forms;

namespace CyleRa.Applications
{
    /// <summary>
    /// Conduz a aplicacao depois que o container foi montado: bancos de dados, configuracoes, tema,
    /// endereco da API, dados do aparelho, login, menu lateral e pagina principal.
    /// Registrada como singleton (002 troca pela ApplicationFVService).
    /// </summary>
    public class ApplicationService
    {
        /// <summary>Endpoint que recebe o backup (multipart, campo "file") dos bancos de dados.</summary>
        public const string EndpointBackupBanco = "manutencao/backup";

        /// <summary>Container raiz da aplicacao, definido pela BaseApplication.</summary>
        public static IServiceProvider GlobalServiceProvider { get; set; }

        /// <summary>Escopo unico da aplicacao, criado junto com o container raiz (ColetorExcecao).</summary>
        public static IServiceProvider ScopedServiceProvider { get; set; }

        protected readonly IServiceProvider ServiceProvider;

        /// <summary>Tipo da pagina principal devolvido por BaseApplication.ConfigureApplication.</summary>
        public Type MainPageType { get; set; }

        private PageFactory _PageFactory;
        protected PageFactory PageFactory => _PageFactory ??= ServiceProvider.GetRequiredService<PageFactory>();

        private ConfigService _ConfigService;
        protected ConfigService ConfigService => _ConfigService ??= ServiceProvider.GetRequiredService<ConfigService>();

        private DBContextFactory _DBContextFactory;
        protected DBContextFactory DBContextFactory => _DBContextFactory ??= ServiceProvider.GetRequiredService<DBContextFactory>();

        /// <summary>LoginService e transiente e depende desta classe: resolvido a cada uso.</summary>
        protected LoginService LoginService => ServiceProvider.GetRequiredService<LoginService>();

        private AtualizadorService _AtualizadorService;
        public AtualizadorService AtualizadorService => _AtualizadorService ??= ServiceProvider.GetRequiredService<AtualizadorService>();

        private CancellationTokenSource ExecucaoAtual;
        private readonly object LockExecucao = new object();

        public ApplicationService(IServiceProvider pServiceProvider)
        {
            ServiceProvider = pServiceProvider;
        }

        #region Inicializacao

        /// <summary>
        /// Passo a passo da inicializacao (tambem usado pelo RestartApplication).
        /// Uma nova execucao cancela a anterior, que para no proximo passo.
        /// </summary>
        public virtual async Task StartApplication()
        {
            CancellationToken token;
            lock (LockExecucao)
            {
                ExecucaoAtual?.Cancel();
                ExecucaoAtual = new CancellationTokenSource();
                token = ExecucaoAtual.Token;
            }

            await ConfigureThreadEvents();

            while (true)
            {
                try
                {
                    await MigrateDBApp();
                    await CarregaConfiguracoes();
                    token.ThrowIfCancellationRequested();

                    await VerificaUrlApi(token);
                    await VerificaInformacoesAparelho(token);
                    await VerificaLogin(token);

                    await CarregaDadosIniciais();
                    token.ThrowIfCancellationRequested();

                    await ShowSideMenu();
                    token.ThrowIfCancellationRequested();

                    await GoMainPage();
                    return;
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    // outra inicializacao (RestartApplication) assumiu a tela
                    return;
                }
                catch (Exception ex)
                {
                    // registra a falha e deixa a pessoa tentar de novo ou corrigir o endereco da API
                    await Error.HandleException(ex, false, true);
                    if (token.IsCancellationRequested) return;

                    bool tentarNovamente = await Alert.DisplayAlert("Falha ao iniciar",
                        JaldaTo.Exceptions.ValmelorException.CreateInstance(ex).Message,
                        "Tentar novamente", "Alterar endereço da API");
                    if (token.IsCancellationRequested) return;

                    if (!tentarNovamente)
                    {
                        UrlApiPage page = PageFactory.GetPage<UrlApiPage>();
                        await page.Show(TipoAberturaEnum.Root);
                        await page.WaitClose();
                    }
                }
            }
        }

        /// <summary>Recarrega o cache de configuracoes e aplica o tema salvo.</summary>
        protected virtual async Task CarregaConfiguracoes()
        {
            ConfigService.ClearCache();
            await ConfigService.CarregaPropriedadesCache();
            await AplicaTema();
        }

        protected virtual async Task AplicaTema()
        {
            TemaStyle tema = await ConfigService.Get(Config.APP_TEMA) ?? TemaStyle.GetTemaDefault();
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                ConfigTemas.Configurar(tema);
                await Task.CompletedTask;
            });
        }

        /// <summary>Sem endereco da API nada funciona (nem a lista de areas do login): pede ate ser informado.</summary>
        protected virtual async Task VerificaUrlApi(CancellationToken pToken)
        {
            while (string.IsNullOrWhiteSpace(await ConfigService.Get(Config.GERAL_URL_API, true)))
            {
                pToken.ThrowIfCancellationRequested();
                UrlApiPage page = PageFactory.GetPage<UrlApiPage>();
                await page.Show(TipoAberturaEnum.Root);
                await page.WaitClose();
            }
        }

        /// <summary>O login envia as informacoes do aparelho: pede o nome e o e-mail do responsavel ate serem informados.</summary>
        protected virtual async Task VerificaInformacoesAparelho(CancellationToken pToken)
        {
            while (await ConfigService.Get(Config.DEVICE_INFORMATION, true) == null)
            {
                pToken.ThrowIfCancellationRequested();
                DeviceInfoPage page = PageFactory.GetPage<DeviceInfoPage>();
                await page.Show(TipoAberturaEnum.Root);
                await page.WaitClose();
            }
        }

        /// <summary>Sem login abre a LoginPage (o Logar migra o banco da area); logado, migra o banco da area.</summary>
        protected virtual async Task VerificaLogin(CancellationToken pToken)
        {
            if (await LoginService.IsLogged())
            {
                await MigrateDBArea();
                return;
            }

            while (!await LoginService.IsLogged())
            {
                pToken.ThrowIfCancellationRequested();
                LoginPage page = PageFactory.GetPage<LoginPage>();
                await page.Show(TipoAberturaEnum.Root);
                await page.WaitClose();
            }
        }

        /// <summary>
        /// Dados carregados apos o login, antes do menu: registra o acesso do aparelho na API
        /// (sem travar a entrada quando offline).
        /// </summary>
        protected virtual async Task CarregaDadosIniciais()
        {
            DeviceInformationModel deviceInformation = await ConfigService.Get(Config.DEVICE_INFORMATION);
            if (deviceInformation != null)
            {
                try
                {
                    await ServiceProvider.GetRequiredService<DeviceInfoService>().AtualizarRegistroAcessoApi(deviceInformation);
                }
                catch (Exception ex)
                {
                    await Error.HandleException(ex, true, true);
                }
            }
        }

        /// <summary>Monta o FlyoutPage com o menu lateral (ISideMenuList) no Flyout.</summary>
        protected virtual async Task ShowSideMenu()
        {
            SideMenuListPage menu = PageFactory.GetPage<SideMenuListPage>();
            await menu.Show(TipoAberturaEnum.Flyout);
        }

        /// <summary>Abre a pagina principal informada pela aplicacao no Detail do menu.</summary>
        public virtual async Task GoMainPage()
        {
            if (MainPageType == null)
                throw new InvalidOperationException("A aplicação não informou a página principal.");

            IBasePage page = PageFactory.GetPage(MainPageType);
            await page.Show(TipoAberturaEnum.Root);
        }

        /// <summary>
        /// Volta para a tela inicial e refaz a inicializacao (apos logoff ou HTTP 401).
        /// Retorna assim que a tela inicial esta aberta: o restante segue em segundo plano.
        /// </summary>
        public virtual async Task RestartApplication()
        {
            await ShowStartPage();
            TaskUtil.RunNoWait(StartApplication);
        }

        /// <summary>Fecha os modais, desfaz o menu lateral e mostra a StartPage como raiz.</summary>
        public virtual async Task ShowStartPage()
        {
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                await NavegacaoBasePage.FechaModais();
                if (Application.Current.MainPage is FlyoutPage)
                {
                    // a StartPage com Root trocaria somente o Detail do menu
                    Application.Current.MainPage = new ContentPage();
                }
            });

            StartPage startPage = PageFactory.GetPage<StartPage>();
            await startPage.Show(TipoAberturaEnum.Root);
        }

        #endregion

        #region Bancos de dados

        public virtual async Task MigrateDBApp()
        {
            using var dbContext = DBContextFactory.NewDBContextApp(true);
            await dbContext.Database.MigrateAsync();
        }

        public virtual async Task MigrateDBArea()
        {
            using var dbContext = DBContextFactory.NewDBContext(true);
            await dbContext.Database.MigrateAsync();
        }

        public virtual async Task RemoveDBApp()
        {
            await DBContextFactory.RemoveDBContextApp();
        }

        public virtual async Task RemoveDBArea()
        {
            await DBContextFactory.RemoveDBContext();
        }

        public virtual async Task BackupBancoApp()
        {
            await EnviaBackup(await DBContextFactory.ArquivosApp());
        }

        public virtual async Task BackupBancoArea()
        {
            await EnviaBackup(await DBContextFactory.ArquivosArea());
        }

        /// <summary>
        /// Copia cada arquivo do banco (o original segue aberto pelo SQLite) e envia a copia para a API.
        /// </summary>
        protected virtual async Task EnviaBackup(List<string> pArquivos)
        {
            foreach (string arquivo in pArquivos ?? new List<string>())
            {
                if (!File.Exists(arquivo)) continue;

                string pasta = Path.Combine(Path.GetTempPath(), "valmelor-backup-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(pasta);
                string copia = Path.Combine(pasta, Path.GetFileName(arquivo));
                try
                {
                    File.Copy(arquivo, copia, true);
                    var httpClient = await LibHttpApi.NewClient();
                    using var response = await httpClient.PostUploadAsync(EndpointBackupBanco, copia);
                    if (!response.IsSuccessStatusCode)
                        throw new JaldaTo.Exceptions.ValmelorException(
                            $"Não foi possível enviar o backup de {Path.GetFileName(arquivo)} (HTTP {(int)response.StatusCode}).");
                }
                finally
                {
                    try { Directory.Delete(pasta, true); } catch (IOException) { }
                }
            }
        }

        #endregion

        #region Threads

        private static int EventosGlobaisRegistrados;

        /// <summary>
        /// Chamado no inicio de cada callback assincrono da interface: garante a cultura da aplicacao
        /// (pt-BR, definida pelo JaldaTo) na thread atual e registra uma unica vez o tratamento das
        /// excecoes nao observadas.
        /// </summary>
        public static Task ConfigureThreadEvents()
        {
            CultureInfo cultura = CultureInfo.DefaultThreadCurrentCulture;
            if (cultura != null && !Equals(CultureInfo.CurrentCulture, cultura))
            {
                CultureInfo.CurrentCulture = cultura;
                CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture ?? cultura;
            }

            if (Interlocked.Exchange(ref EventosGlobaisRegistrados, 1) == 0)
            {
                TaskScheduler.UnobservedTaskException += (sender, e) =>
                {
                    e.SetObserved();
                    if (GlobalServiceProvider != null)
                        _ = Error.HandleException(e.Exception.Flatten().InnerExceptions.Count == 1
                            ? e.Exception.InnerException
                            : e.Exception, true, true);
                };
            }

            return Task.CompletedTask;
        }

        #endregion
    }
}
