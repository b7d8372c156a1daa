/*
 * Synchronizes products through the base integrator on the "mobile/produto" route and then
 * downloads their images as a complement step. The complement step picks the image rows still
 * pending, downloads each missing file with at most 30 downloads at once, and stamps each row with
 * the download date or the error. The row changes are saved in one batch at the end. Locally
 * removed products are deleted by id in a separate context.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Files;
using JaldaTo.Valmelor_Api;
using TaldaNo.Configuracoes;
using TaldaNo.Produtos;
using CyleRa.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyleRa.Services.Sincronizacao
{
    public class ProdutoSincronizador : SincronizadorIntegradorBase<ProdutoModel>
    {
        public override string FriendlyName { get; set; } = "Produtos";
        private readonly FileService FileService;
        private readonly ConfigService ConfigService;
        public ProdutoSincronizador(IServiceProvider pServiceProvider, FileService pFileService, ConfigService pConfigService) : base(pServiceProvider, "mobile/produto")
        {
            PossuiComplementos = true;
            FileService = pFileService;
            ConfigService = pConfigService;
        }

        public override async Task SincronizarComplementos()
        {
            ProgressoComplemento.MensagemTitulo = "Sincronizando as Imagens dos Produtos...";
            using var dbContext = DBContextFactory.NewDBContext();
            var maxCount = 30;
            var semaphoro = new SemaphoreSlim(maxCount);
            var client = await LibHttpApi.NewClient();
            var apenasPrincipal = await ConfigService.Get(Config.APP_APENAS_IMAGEM_PRINCIPAL, false);
            // Tracking is needed so the date and error set on each row are saved at the end. A row
            // is pending if it has a file name and was never downloaded or was updated after the
            // last download (updated 10:05, downloaded 10:00 → fetched again). With the config
            // flag on, only main images count.
            var imagens = await dbContext.ProdutoImagem.AsTracking().Where(imagem => (!apenasPrincipal || imagem.Principal) && ((imagem.DataDownloadImagem == null || imagem.DateUpdated > imagem.DataDownloadImagem) && !string.IsNullOrEmpty(imagem.Imagem))).ToListAsync();
            var count = 1;
            var countTotal = imagens.Count;
            async Task baixarImagem(ProdutoImagemModel imagem)
            {
                await semaphoro.WaitAsync();
                try
                {
                    string pathLocal = FileService.GetPathFile(imagem.Imagem, "Fotos/produto");
                    if (!await FileAsync.ExistsAsync(pathLocal))
                    {
                        ProgressoComplemento.MensagemProgresso = "Baixando a imagem do produto " + imagem.Id_Produto;
                        await FileService.DownloadImagemServidor(imagem.Imagem, imagem.Imagem, 1280, "Fotos/produto");
                        // Progress only moves up: with count 3 of 10 it becomes 30, and it is left
                        // alone if already higher.
                        if (count * 100 / countTotal > ProgressoComplemento.Percentual)
                            ProgressoComplemento.Percentual = count * 100 / countTotal;
                    }
                    // Files already on disk are also stamped, so they drop out of the next run's
                    // filter.
                    imagem.DataDownloadImagem = DateTime.Now;
                }
                catch (HttpException http) when (http.StatusCode == 400)
                {
                    // A 400 answer is stamped as done, so it is not retried, but the error is
                    // still kept.
                    imagem.DataDownloadImagem = DateTime.Now;
                    imagem.ErroDownloadImagem = http.ToString();
                }
                catch (Exception ex)
                {
                    // Without a date the row still matches the filter and is retried next time.
                    imagem.ErroDownloadImagem = ex.ToString();
                }

                semaphoro.Release();
                count++;
            }

            try
            {
                await imagens.ForEachParallelAsync(baixarImagem);
                ProgressoComplemento.Percentual = 100;
                ProgressoComplemento.MensagemProgresso = "Finalizado!";
            }
            catch (Exception ex)
            {
                await ex.HandleException();
            }
            finally
            {
                // Runs even after a failure, so rows handled before it keep their dates and
                // errors.
                await dbContext.SaveChangesAsync();
            }
        }

        protected override async Task RemoveRegistrosLocais(IEnumerable<string> registros)
        {
            using var dbContext = DBContextFactory.NewDBContext();
            // Only products matching both the removal query and the given ids are loaded and
            // deleted.
            dbContext.RemoveRange(await dbContext.Produto.QueryRemoveRegistrosSincronizador().AsTracking().Where(c => registros.Contains(c.Id)).ToListAsync());
            await dbContext.SaveChangesAsync();
        }
    }
}
