/*
 * Sends locally stored exception records to the server, with fetching switched off and sending
 * switched on. Each record is reloaded in its own scoped context and has its screenshot attached.
 * It is then posted, and if that throws, it is sent through RegistraExcecao.EnviarValmelor
 * instead. Only a successful send deletes the row and its screenshot file, so failures stay for
 * the next upload.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Exceptions.RegistraValmelor;
using JaldaTo.Files;
using JaldaTo.Valmelor_Api;
using TaldaNo;
using CyleRa.DataBase;
using CyleRa.Entidades;
using CyleRa.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace CyleRa.Services.Sincronizacao
{
    /// <summary>
    /// Responsável por sincronizar a tabela de exceções
    /// </summary>
    public class ExcecaoSincronizador : SincronizadorIntegradorBase<ExceptionModel>
    {
        public override string FriendlyName { get; set; } = "Exceção";

        private readonly ExcecaoService ExcecaoService;
        private readonly FileService FileService;

        public ExcecaoSincronizador(IServiceProvider pServiceProvider, ExcecaoService pExcecaoService, FileService pFileService) : base(pServiceProvider, "manutencao/excecao")
        {
            PossuiBuscas = false;
            PossuiEnvios = true;
            ExcecaoService = pExcecaoService;
            FileService = pFileService;
        }
        protected override async Task<List<ExceptionModel>> GetRegistrosNovos()
        {
            // Takes every row in the app database's Excecoes set with no pending filter, because a
            // row is removed once it has been sent.
            return await DBContextFactory.NewDBContextApp().Excecoes.ToListAsync();
        }
        protected override async Task EnviaRegistroApi(ExceptionModel pRegistro, HttpClient httpClient)
        {
            // A fresh scoped context reloads the row by Id, so the Remove below acts on an entity
            // tracked by this context.
            DBContextApp dbContext = DBContextFactory.NewDBContextApp(createScope: true);
            ExceptionModel registro = await dbContext.Excecoes.GetAsync(pRegistro.Id);
            DadosExcecao dadosExececoes = registro.DadosExcecao;

            // The screenshot is attached before either send attempt, so both paths carry it.
            dadosExececoes.Screenshot = await ExcecaoService.GetScreenshotException(registro.Id);
            bool sucesso = false;
            try
            {
                //Tenta enviar para o servidor
                await ExcecaoService.EnviaExcecaoApi(registro);
                sucesso = true;
            }
            catch (Exception)
            {
                //Tenta enviar para o suporte
                try
                {
                    // This is the fallback send. Its own failure is swallowed, which leaves
                    // sucesso false and keeps the row.
                    await RegistraExcecao.EnviarValmelor(registro.DadosExcecao);
                    sucesso = true;
                }
                catch { }
            }

            if (sucesso)
            {
                dbContext.Excecoes.Remove(registro);
                await dbContext.SaveChangesAsync();

                // The file under "Excecoes" named by the record Id is deleted only when a
                // screenshot was loaded.
                if (registro.DadosExcecao.Screenshot != null)
                    await FileService.GetPathFile(registro.Id, "Excecoes").DeleteAsync();
            }
        }

        /// <summary>
        /// Points the base's scoped contexts at the app database, where Excecoes lives, instead of
        /// the default one.
        /// </summary>
        public override DBContextBase NewDBContext(bool createScope = false)
        {
            return DBContextFactory.NewDBContextApp(createScope);
        }
    }
}
