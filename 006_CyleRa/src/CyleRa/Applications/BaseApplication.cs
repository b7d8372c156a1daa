using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using CyleRa.Configuration;
using CyleRa.Pages;
using CyleRa.Services;
using Xamarin.Forms;

namespace CyleRa.Applications
{
    /// <summary>
    /// Aplicacao Xamarin.Forms do framework. A plataforma cria a aplicacao (<c>new App(platform)</c>); o construtor:
    /// <list type="number">
    /// <item>registra o <see cref="ISpecificPlatform"/> como singleton;</item>
    /// <item>roda <c>ConfigurarCyleRa</c> e depois o <see cref="ConfigureApplication"/> da aplicacao (que pode trocar registros);</item>
    /// <item>deixa a plataforma registrar os seus servicos (<see cref="ISpecificPlatform.ConfigurePlatformServices"/>);</item>
    /// <item>monta o container e o define em ApplicationService.GlobalServiceProvider, LibDI e no escopo global;</item>
    /// <item>aplica o tema inicial e liga o <see cref="SharedNavigationRenderer"/> aos eventos de modal;</item>
    /// <item>em segundo plano: mostra a StartPage e roda o <see cref="ApplicationService.StartApplication"/>.</item>
    /// </list>
    /// </summary>
    public abstract class BaseApplication : Application
    {
        public ISpecificPlatform SpecificPlatform { get; }

        /// <summary>Container raiz montado no construtor.</summary>
        public IServiceProvider ServiceProvider { get; }

        /// <summary>Pagina principal que a aplicacao informou em ConfigureApplication.</summary>
        public Type MainPageType { get; }

        /// <summary>Ponte entre o renderer de navegacao da plataforma e as paginas (IBasePage).</summary>
        public SharedNavigationRenderer SharedNavigationRenderer { get; }

        /// <summary>Inicializacao em andamento (StartPage e ApplicationService); termina quando a pagina principal abriu.</summary>
        public Task Inicializacao { get; }

        protected BaseApplication(ISpecificPlatform pSpecificPlatform)
        {
            SpecificPlatform = pSpecificPlatform ?? throw new ArgumentNullException(nameof(pSpecificPlatform));

            IServiceCollection services = new ServiceCollection();
            services.AddSingleton<ISpecificPlatform>(pSpecificPlatform);

            services.ConfigurarCyleRa();
            MainPageType = ConfigureApplication(services);
            pSpecificPlatform.ConfigurePlatformServices(services);

            ServiceProvider = services.BuildServiceProvider();
            DefineProvedoresGlobais(ServiceProvider);

            ApplicationService applicationService = ServiceProvider.GetRequiredService<ApplicationService>();
            applicationService.MainPageType = MainPageType;

            ConfigTemas.InitialConfig();
            SharedNavigationRenderer = new SharedNavigationRenderer();

            Inicializacao = Task.Run(() => Inicializar(applicationService));
        }

        /// <summary>
        /// Registros da aplicacao; roda depois do ConfigurarCyleRa. Retorna o tipo da pagina principal (uma IBasePage).
        /// </summary>
        protected abstract Type ConfigureApplication(IServiceCollection serviceCollection);

        /// <summary>
        /// O ConfigureJaldaTo guardou em LibDI um container montado antes dos registros terminarem:
        /// todos os acessos globais passam a usar o container final.
        /// </summary>
        protected virtual void DefineProvedoresGlobais(IServiceProvider pServiceProvider)
        {
            ApplicationService.GlobalServiceProvider = pServiceProvider;
            ApplicationService.ScopedServiceProvider = pServiceProvider.CreateScope().ServiceProvider;
            JaldaTo.LibDI.GlobalServiceProvider = pServiceProvider;
        }

        private async Task Inicializar(ApplicationService pApplicationService)
        {
            try
            {
                await ApplicationService.ConfigureThreadEvents();
                StartPage startPage = ServiceProvider.GetRequiredService<PageFactory>().GetPage<StartPage>();
                await startPage.Show(TipoAberturaEnum.Root);
                await pApplicationService.StartApplication();
            }
            catch (Exception ex)
            {
                await Error.HandleException(ex);
            }
        }
    }
}
