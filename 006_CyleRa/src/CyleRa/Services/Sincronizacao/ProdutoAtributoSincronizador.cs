/*
 * Downloads the images of product attributes and records the outcome on each attribute row.
 * SincronizarComplementos loads the attributes whose image still needs fetching. It processes them
 * in parallel, with at most 100 at once through the semaphore, and downloads only files not
 * already on disk. Each attribute is then saved with a download date or an error text, while
 * progress is reported.
 */
using TaldaNo.Produtos;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Files;
using JaldaTo.Valmelor_Api;

namespace CyleRa.Services.Sincronizacao
{
	public class ProdutoAtributoSincronizador : SincronizadorIntegradorBase<ProdutoAtributoModel>
	{
		public override string FriendlyName { get; set; } = "Atributos dos Produtos";
		private readonly FileService FileService;

		public ProdutoAtributoSincronizador(IServiceProvider pServiceProvider, FileService pFileService) : base(pServiceProvider, "mobile/produto-atributo")
		{
			PossuiComplementos = true;
			FileService = pFileService;
		}

		public override async Task SincronizarComplementos()
		{
			//Atualizando as imagens do Produto-Atributo
			ProgressoComplemento.MensagemTitulo = "Sincronizando as Imagens dos Atributos...";

			var dbContext = DBContextFactory.NewDBContext();
			SemaphoreSlim semaphoro = new SemaphoreSlim(100);
			await LibHttpApi.NewClient();

			// Only rows with an image whose download date is unset or older than DateUpdated are
			// picked, so a stamped row is skipped until it is updated again.
			var atributos = await dbContext.ProdutoAtributo.Where(atributo => !string.IsNullOrEmpty(atributo.Imagem) &&
																			  (atributo.DataDownloadImagem == null ||
																			   atributo.DateUpdated > atributo.DataDownloadImagem)).ToListAsync();

			int count = 1;
			int countTotal = atributos.Count;

			try
			{
				await atributos.ForEachParallelAsync(async atributo =>
				{
					await semaphoro.WaitAsync();

					// count starts at 1 and rises after each save, so when count is 5 of 20 this
					// shows 25. An empty list never runs this, so countTotal is never zero here.
					ProgressoComplemento.Percentual = count * 100 / countTotal;
					var fotoPath = FileService.GetPathFile(atributo.Imagem, "Fotos/produto-atributo");
					try
					{
						if (!await fotoPath.ExistsAsync())
						{
							ProgressoComplemento.MensagemProgresso = "Baixando a imagem do atributo " + atributo.Descricao;

							await FileService.DownloadImagemServidor(atributo.Imagem, atributo.Imagem, 1280, "Fotos/produto-atributo");
						}

						// A file already on disk counts as downloaded, so only the date is
						// stamped.
						atributo.DataDownloadImagem = DateTime.Now;
					}
					catch (HttpException httpException) when (httpException.StatusCode == 400)
					{
						// A 400 response still stamps the date, so the query above drops the row
						// until it is updated. Other failures only record the error, which leaves
						// the row for the next run.
						atributo.DataDownloadImagem = DateTime.Now;
						atributo.ErroDownloadImagem = httpException.ToString();
					}
					catch (Exception exception)
					{
						atributo.ErroDownloadImagem = exception.ToString();
					}

					// A context of its own: the saves run in parallel, and a shared context would track the other saves' entries.
					var context = DBContextFactory.NewDBContext(true);
					context.ProdutoAtributo.Update(atributo);

					await context.SaveChangesAsync();

					semaphoro.Release();

					Interlocked.Increment(ref count);
				});

				ProgressoComplemento.Percentual = 100;
				ProgressoComplemento.MensagemProgresso = "Finalizado!";
			}
			catch (Exception e)
			{
				await Error.HandleException(e);
			}
		}
	}
}
