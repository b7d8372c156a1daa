/*
 * Syncs configuration properties from the "mobile/configuracao" endpoint using the shared
 * integrator base. Before the base stores a batch, it acts on two specific properties. It
 * downloads the splash screen image when that record is in the batch, and it test-parses the theme
 * JSON. A failure in either step goes to Error.HandleException and does not stop the batch from
 * being saved. After the fetch, the config cache is cleared and reloaded, and the theme is applied
 * on the main thread from the fresh values.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using JaldaTo.Applications;
using JaldaTo.Exceptions;
using TaldaNo.Configuracoes;
using CyleRa.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using System.Threading.Tasks;
using JaldaTo.Json.NewtonsoftMigrate;
using CyleRa.Util;
using Xamarin.Forms;

namespace CyleRa.Services.Sincronizacao
{
    public class PropriedadeSincronizador: SincronizadorIntegradorBase<PropriedadeModel>
    {
        public override string FriendlyName { get; set; } = "Configurações";
        private readonly ConfigService ConfigService;
        private readonly FileService FileService;
        private readonly ISpecificPlatform SpecificPlatform;

        public PropriedadeSincronizador(IServiceProvider pServiceProvider, ConfigService pConfigService, FileService pFileService, ISpecificPlatform pSpecificPlatform) : base(pServiceProvider, "mobile/configuracao")
        {
            ConfigService = pConfigService;
            FileService = pFileService;
            SpecificPlatform = pSpecificPlatform;
        }

        /// <summary>
        /// Uses the app context factory, NewDBContextApp, where the representative and user
        /// synchronizers call NewDBContext.
        /// </summary>
        public override DBContextBase NewDBContext(bool createScope = false)
        {
            return DBContextFactory.NewDBContextApp(createScope);
        }

        public async override Task SincronizarBuscas()
        {
            await base.SincronizarBuscas();

            // Clearing first drops earlier cached values, so the reload reads the properties that
            // base.SincronizarBuscas has just stored.
            ConfigService.ClearCache();
            await ConfigService.CarregaPropriedadesCache();

            // Theme configuration is marshalled to the main thread.
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                ConfigTemas.Configurar(await ConfigService.Get<TemaStyle>(Config.APP_TEMA, false));
            });
        }


        public async override Task InsertRegistrosDB(List<PropriedadeModel> registrosAlterados, int pOffsetAtual, int pTotalRegistros)
        {
            try
            {
                var propriedadeAtualizada = registrosAlterados.FirstOrDefault(p => p.Id == Config.APP_SPLASH_SCREEN.Id);
                if (propriedadeAtualizada != null)
                {
                    // A null ValueString is passed as an empty string. The image is written to a
                    // fixed relative path, so each new value overwrites the previous splash
                    // screen.
                    await FileService.DownloadArquivoServidor(propriedadeAtualizada.ValueString ?? "", "Fotos/background/splash_screen.jpg", "", false);
                }
            }
            catch (Exception ex) { await Error.HandleException(ex); }


            try
            {
                var propriedadeAtualizada = registrosAlterados.FirstOrDefault(p => p.Id == Config.APP_TEMA.Id);

                // Parses only when the theme value is present and not empty.
                if (propriedadeAtualizada != null && !propriedadeAtualizada.ValueString.IsEmpty()) {
                    // The parsed object is discarded, so this call only throws on malformed theme
                    // JSON. The catch below then reports the error.
                    JsonConvert.DeserializeObject<TemaStyle>(propriedadeAtualizada.ValueString);
                }

            }
            catch (Exception ex) { await Error.HandleException(ex); }

            // Runs after both checks whatever their outcome, because each check sits in its own
            // try/catch.
            await base.InsertRegistrosDB(registrosAlterados, pOffsetAtual, pTotalRegistros);
        }

        private async Task CarregarTemaEConfiguracoes()
        {
             ConfigTemas.Configurar(await ConfigService.Get<TemaStyle>(Config.APP_TEMA, false));
            
        }

    }
}
