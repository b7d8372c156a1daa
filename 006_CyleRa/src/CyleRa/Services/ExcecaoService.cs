/*
 * Records exception data, trying remote destinations first and the local app database as a
 * fallback. EnviarDadosValmelor first tries the base class's sender, marking EnviadoValmelor on
 * success, then posts the model and screenshot as multipart form data to the API. The model is
 * saved locally only when there is no network or that post throws, with the screenshot stored as a
 * file under "Excecoes" keyed by the model id, where GetScreenshotException reads it back.
 */
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using JaldaTo.Exceptions.RegistraValmelor;
using JaldaTo.Json.NewtonsoftMigrate;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.HttpClients;
using TaldaNo;
using CyleRa.Applications;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyleRa.Services {

	public class ExcecaoService : RegistraExceptionService {
		private readonly FileService FileService;

		public ExcecaoService(FileService fileService, IServiceProvider pServiceProvider) : base(pServiceProvider) {
			FileService = fileService;
		}

		/// <summary>
		/// Envia dados de erro para o banco do Valmelor caso não consiga para no banco da aplicação
		/// </summary>
		/// <param name="pDadosExcecao"></param>
		/// <returns></returns>
		public override async Task EnviarDadosValmelor(DadosExcecao pDadosExcecao) {
			ExceptionModel exceptionModel = new ExceptionModel { DadosExcecao = pDadosExcecao };

			if (Connectivity.NetworkAccess != NetworkAccess.None) {
				// A failure here is swallowed so the API post is still attempted; EnviadoValmelor
				// then stays false in the payload.
				try {
					await base.EnviarDadosValmelor(pDadosExcecao);
					exceptionModel.EnviadoValmelor = true;
				}
				catch (Exception) {
				}

				try {
					await EnviaExcecaoApi(exceptionModel);
					// Returning here skips the local save, so the local database only holds
					// exceptions whose API post threw or was never attempted.
					return;
				}
				catch (Exception) {
				}
			}

			//tenta enviar para o banco da aplicação
			try {
				var dbContext = ApplicationService.GlobalServiceProvider.GetRequiredService<CyleRa.DataBase.DBContextFactory>().NewDBContextApp(false);
				dbContext.Excecoes.Add(exceptionModel);
				await dbContext.SaveChangesAsync();
				if (exceptionModel.DadosExcecao.Screenshot.IsEmpty() == false)
					await FileService.SalvarArquivo(exceptionModel.DadosExcecao.Screenshot, exceptionModel.Id, "Excecoes");
			}
			catch {
			}
		}

		public async Task<Stream> GetScreenshotException(string pIdException) {
			Stream screenshot = FileService.GetFile(pIdException, "Excecoes");
			return screenshot ?? Stream.Null;
		}

		public async Task EnviaExcecaoApi(ExceptionModel exceptionModel) {
			var httpClient = await LibHttpApi.NewClient();

			string sJson = JsonConvert.SerializeObject(exceptionModel);

			// A missing screenshot becomes an empty stream, so the pImagem part is still included
			// in the form.
			Stream screenshotStream = exceptionModel.DadosExcecao.Screenshot ?? Stream.Null;
			screenshotStream = await screenshotStream.CreateMemoryStream();

			var content = new MultipartFormDataContent
				{
					{ new StringContent(sJson), "pExcecao" },
					{ new StreamContent(screenshotStream), "pImagem", "img.jpg" }
				};

			var res = await httpClient.PostAsync("manutencao/excecao/multpart", content);
		}
	}
}
