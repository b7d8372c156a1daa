/*
 * Builds the error report for an exception. It takes the data the base collector produces, tags it
 * with the program identifier, then adds the database tracking state, a screenshot, company and
 * user details, the external IP, version strings and the device platform. GetDadosExcecao awaits
 * each filling step in turn, and all of them write into the same DadosExcecao object. Most steps
 * catch their own exceptions and store the error text in the field they were filling, so one
 * failure does not stop the rest of the report.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using JaldaTo.Applications;
using JaldaTo.Exceptions.RegistraValmelor;
using JaldaTo.Utils;
using JaldaTo.Utils.DI;
using JaldaTo.Utils.Http;
using TaldaNo.Pessoas;
using CyleRa.Applications;
using CyleRa.DataBase;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyleRa.Services.Internal
{
    [Injectable]
    public class ColetorExcecao: LibColetorExcecao
    {
        /// <summary>
        /// PreencheInformacoesEmpresa uses the factory and the login service to read the company
        /// and the logged-in user, and the image service supplies the screenshot.
        /// </summary>
        private readonly DBContextFactory DBContextFactory;
        private readonly LoginService LoginService;
        private readonly ImagemService ImagemService;

        public ColetorExcecao(DBContextFactory pDBContextFactory, LoginService pLoginService, ImagemService ImagemService)
        {
            this.DBContextFactory = pDBContextFactory;
            this.LoginService = pLoginService;
            this.ImagemService = ImagemService;
        }

        public override async Task<DadosExcecao> GetDadosExcecao(Exception ex)
        {
            // The base call runs first so that the returned object, with its sub-objects, exists
            // before each step below writes into it.
            var mDadosExcecao = await base.GetDadosExcecao(ex);
            mDadosExcecao.Id_Programa = ProgramasEnum.Caronte;

            await this.PreencheDadosColetados(mDadosExcecao);
            await this.PreencheScreenshot(mDadosExcecao);
            await this.PreencheInformacoesEmpresa(mDadosExcecao);
            await this.PreencheInformacoesInternet(mDadosExcecao);
            await this.PreencheInformacoesSistema(mDadosExcecao);
            await this.PreencheInformacoesProcesso(mDadosExcecao);

            return mDadosExcecao;
        }

        private async Task PreencheScreenshot(DadosExcecao pDadosExcecao)
        {
            try
            {
                pDadosExcecao.Screenshot = await this.ImagemService.ScreenShot();
            }
            catch (Exception mEx)
            {
                // On failure the Screenshot field is left as it was, and the exception text goes
                // into ScreenshotError instead.
                pDadosExcecao.ScreenshotError = mEx.ToString();
            }
        }

        private async Task PreencheDadosColetados(DadosExcecao pDadosExcecao)
        {
            string mEstadoBD;
            try
            {
                // Resolves the factory from the scoped provider rather than the injected field and
                // opens a new context, which the using declaration disposes when the try block
                // ends.
                using var mDbContext = ApplicationService.ScopedServiceProvider.GetRequiredService<DBContextFactory>().NewDBContext(false);
                // EF Core's text dump of every entity this context tracks, with its state.
                mEstadoBD = mDbContext.ChangeTracker.DebugView.LongView;
            }
            catch (Exception e)
            {
                mEstadoBD = e.ToString();
            }

            // Empty text adds no entry, but a caught exception's text is never empty, so failures
            // are still recorded under the same key.
            if (!mEstadoBD.IsEmpty())
            {
                pDadosExcecao.DadosExtras.Add("Estado do banco de dados", mEstadoBD);
            }
        }

        private async Task PreencheInformacoesEmpresa(DadosExcecao pDadosExcecao)
        {
            // Writes into the Empresa object the report already holds rather than replacing it.
            var empresaRetorno = pDadosExcecao.Empresa;
            try
            {
                var usuarioLogado = await this.LoginService.GetLoginAtual();
                using var dbContext = this.DBContextFactory.NewDBContext(false);
                var empresaDb = await dbContext.Empresa.FirstOrDefaultAsync();
                var usuarioDb = await dbContext.Usuario.GetAsync(usuarioLogado.Id_Usuario);

                // Each ?? gives a readable message when a lookup returns null; for example, with
                // no Empresa row, both Cnpj and Nome get the "no company found" text.
                empresaRetorno.Cnpj = empresaDb?.Documento ?? "Nenhuma empresa localizada!";
                empresaRetorno.Nome = empresaDb?.Nome ?? "Nenhuma empresa localizada!";
                empresaRetorno.Usuario = usuarioDb?.Nome ?? "Nenhum usuário localizado!";
                empresaRetorno.Area = usuarioLogado?.Area ?? "Nenhuma área localizada!";
            }
            catch (Exception e)
            {
                // On failure only Nome receives the error message, and Cnpj, Usuario and Area keep
                // whatever they held.
                empresaRetorno.Nome = "Não foi possível obter os dados da empresa: " + e.Message;
            }
        }

        private async Task PreencheInformacoesInternet(DadosExcecao pDadosExcecao)
        {
            var internet = pDadosExcecao.Internet;
            try
            {
                // Network call whose failure, such as no connection, is caught, and its message is
                // stored in the same field.
                internet.IpExterno = await HttpUtil.GetMyIpAddress();
            }
            catch (Exception mEx)
            {
                internet.IpExterno = "Não foi possível obter o IP " + mEx.Message;
            }
        }

        private async Task PreencheInformacoesSistema(DadosExcecao pDadosExcecao)
        {
            var pSistema = pDadosExcecao.Sistema;
            // These three assignments are outside any try, so an exception here propagates out of
            // GetDadosExcecao.
            pSistema.NomePrograma = AppInfo.PackageName;
            pSistema.VersaoExecutavel = ProgramUtil.GetProgramCustomIntVersion().To<string>();
            pSistema.VersaoPrograma = ProgramUtil.GetProgramCustomStringVersion() ?? "";

            // Labels whatever VersaoDotNet already held; the Xamarin and Entity lines are then
            // appended after it with newline separators.
            pSistema.VersaoDotNet = "Dotnet: " + (pSistema.VersaoDotNet);
            try
            {
                var xamarinAssembly = typeof(ContentPage).Assembly;
                // Reads the Xamarin.Forms assembly's file version, passing its assembly version
                // and then ImageRuntimeVersion to OrValue as alternatives.
                var versaoXamarin = xamarinAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version.OrValue(xamarinAssembly.GetCustomAttribute<AssemblyVersionAttribute>()?.Version ?? "").OrValue(xamarinAssembly.ImageRuntimeVersion);
                pSistema.VersaoDotNet = pSistema.VersaoDotNet.StrCat("\n", "Xamarin: " + versaoXamarin);
            }
            catch (Exception e)
            {
                pSistema.VersaoDotNet += "\nNão foi possível obter a versão do Xamarin: " + e.ToString();
            }

            try
            {
                // Same lookup for the Entity Framework Core assembly, located through DbContext.
                var entityAssembly = typeof(DbContext).Assembly;
                var versaoEntity = entityAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version.OrValue(entityAssembly.GetCustomAttribute<AssemblyVersionAttribute>()?.Version ?? "").OrValue(entityAssembly.ImageRuntimeVersion);
                pSistema.VersaoDotNet = pSistema.VersaoDotNet.StrCat("\n", "Entity: " + versaoEntity);
            }
            catch (Exception e)
            {
                pSistema.VersaoDotNet += "\nNão foi possível obter a versão do Entity: " + e.ToString();
            }
        }

        private async Task PreencheInformacoesProcesso(DadosExcecao pDadosExcecao)
        {
            // Platform name followed by the OS version string; there is no try here, so an
            // exception propagates to the caller.
            pDadosExcecao.Processo.SOInformation = DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString;
        }
    }
}
