/*
 * Checks a server API for a newer APK of the running package, streams it into a .temp file with
 * progress, compares its MD5 with the server's, renames it to .apk and offers to install it.
 * AtualizadorService holds the bindable state (progress, new version, pending download,
 * downloading), while the injected IAtualizador supplies the permission flag, download folder and
 * install step. Downloaded versions are found only by file name, "{package}_{version}.apk", so
 * GetCaminhoCompletoApkBaixado and BuscarVersaoBaixada must agree on that format. With
 * AppAtualizadorFakeService, VerificarVersao and VerificarAtualizacao return at once.
 */
using JaldaTo;
using JaldaTo.Cryptos;
using JaldaTo.Utils.HttpClients;
using CyleRa.Util;
using JaldaTo.Reflection;
using CyleRa.Services.Sincronizacao;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils;
using JaldaTo.Utils.DI;
using CyleRa.Components;
using Xamarin.Essentials;
using TaldaNo.Geral.Model;

namespace CyleRa.Services
{
	public class AtualizadorService : NotifyPropertyChanged<AtualizadorService>
	{
		//Propriedades
		public IAtualizador Atualizador { get; }
		/// <summary>
		/// The same instance is passed to FileService.SalvarArquivoComProgresso and its
		/// MensagemProgresso is edited in place, so only replacing the whole object raises a change
		/// here.
		/// </summary>
		public StatusProgresso ProgressoDownload
		{
			get => _ProgressoDownload;
			set
			{
				// Each setter returns early on an equal value, so bindings only hear real changes.
				if (Equals(_ProgressoDownload, value))
					return;

				_ProgressoDownload = value;
				OnPropertyChanged(nameof(ProgressoDownload));
			}
		}
		public bool NovaVersaoDisponivel
		{
			get => _NovaVersaoDisponivel;
			internal set
			{
				if (_NovaVersaoDisponivel == value)
					return;

				_NovaVersaoDisponivel = value;
				OnPropertyChanged(nameof(NovaVersaoDisponivel));
			}
		}
		public bool DownloadPendente
		{
			get => _DownloadPendente;
			internal set
			{
				if (_DownloadPendente == value)
					return;

				_DownloadPendente = value;
				OnPropertyChanged(nameof(DownloadPendente));
			}

		}
		public bool BaixandoApk
		{
			get => _BaixandoApk;
			internal set
			{
				if (_BaixandoApk == value)
					return;

				_BaixandoApk = value;
				OnPropertyChanged(nameof(BaixandoApk));
			}
		}

		private StatusProgresso _ProgressoDownload = new StatusProgresso();
		private bool _NovaVersaoDisponivel;
		private bool _DownloadPendente;
		private bool _BaixandoApk;
		/// <summary>
		/// Last answer from the versao-disponivel endpoint; its VersionCode names the temp and
		/// final files in every later download step.
		/// </summary>
		private ApkInfoModel apkInfo = new ApkInfoModel();
		//Campos
		private readonly FileService FileService;
		
		//Construtores
		public AtualizadorService(FileService pFileService, IAtualizador pIAtualizador)
		{
			FileService = pFileService;
			Atualizador = pIAtualizador;
		}

		public async Task<string> VersaoApkAtual()
		{
			string version = ProgramUtil.GetProgramCustomStringVersion();
			return version ?? "";
		}

		public async Task<int> BuildVersionAtual()
		{
			int? version = ProgramUtil.GetProgramCustomIntVersion();
			
			// With no build number this is 0, so any positive server or downloaded version counts
			// as newer.
			return version ?? 0;
		}
		
		private async Task<bool> PossuiConexaoInternet()
		{
			// Local, constrained and unknown access also pass; only None fails.
			return Connectivity.NetworkAccess != NetworkAccess.None;
		}

		private async Task<bool> ConexaoWifi()
		{
			return Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
		}

		private async Task<bool> ConexaoDisponivel()
		{
			bool permiteDownload = false;
			// Wi-Fi or Ethernet allows the download without asking; otherwise a cellular or
			// unknown profile asks the user, and with none of these the result is false.
			if (Connectivity.ConnectionProfiles.Any(c => c.InList(ConnectionProfile.WiFi, ConnectionProfile.Ethernet)))
			{
				permiteDownload = true;
			}
			else if (Connectivity.ConnectionProfiles.Any(c => c.InList(ConnectionProfile.Cellular, ConnectionProfile.Unknown)))
			{
				permiteDownload = await Alert.DisplayAlert("Atenção!", $"Uma nova versão está disponível para download! {Environment.NewLine}{Environment.NewLine}Você confirma o download da atualização?{Environment.NewLine}" +
																		   $"{Environment.NewLine}Considere que este processo poderá demorar vários minutos e deve ser preferencialmente executado em uma rede wireless (WIFI) para evitar o consumo da franquia de dados.", "Sim", "Não");
			}
			return permiteDownload;
		}

		private async Task<string> GetCaminhoCompletoApkBaixado(int? pVersao = null, bool pTemp = false)
		{
			// With no version given, the highest downloaded APK is used, or 0 when there is none;
			// BuscarVersaoBaixada also deletes older APKs here.
			pVersao ??= await BuscarVersaoBaixada() ?? 0;
			var diretorio = await Atualizador.GetDownloadFolder();

			if (pTemp)
			{
				// Example: version 15 gives "{folder}/{package}_15.temp"; that name does not
				// contain ".apk", so BuscarVersaoBaixada ignores unfinished downloads.
				return $"{diretorio}/{AppInfo.PackageName}_{pVersao}.temp";
			}

			return $"{diretorio}/{AppInfo.PackageName}_{pVersao}.apk";
		}

		/// <summary>
		/// Verifica em segundo plano se ha versao nova (VerificarAtualizacao), sem travar quem chamou;
		/// falhas (sem conexao, API fora) so ficam registradas e deixam o download pendente.
		/// </summary>
		public void VerificarVersao()
		{
			if (!Atualizador.PermiteAtualizacao)
				return;

			CyleRa.Util.TaskUtil.RunNoWait(async () =>
			{
				try
				{
					await VerificarAtualizacao();
				}
				catch (Exception ex)
				{
					DownloadPendente = true;
					await Error.HandleException(ex, true, true);
				}
			});
		}

		public async Task VerificarAtualizacao()
		{
			var packageName = AppInfo.PackageName;

			if(!Atualizador.PermiteAtualizacao)
				return;
			
			// Without network the download is skipped, but the check at the end still offers an
			// APK downloaded earlier.
			if (await PossuiConexaoInternet())
			{
				//Verificar se existe nova versão
				ProgressoDownload.MensagemProgresso = $"Buscando uma nova versão...";
				try
				{
					apkInfo = await BuscaInfosDisponivelApi(packageName);
				}
				catch
				{
					DownloadPendente = true;
					throw;
				}
				ProgressoDownload.MensagemProgresso = "";
				
				int versaoDisponivel = apkInfo.VersionCode;
				// Example: server 15 and no APK on disk gives 0 here, so 15 is compared with the
				// installed build; with 15.apk already on disk, 15 > 15 is false and nothing is
				// downloaded.
				int versaoBaixada = await BuscarVersaoBaixada() ?? 0;

				if (await VerificarVersaoSuperior(versaoDisponivel, versaoBaixada))
				{
					// The method returns here, so the install prompt below is not reached.
					if(!await ConexaoDisponivel())
					{
						DownloadPendente = true;
						return;
					}

					ProgressoDownload.MensagemProgresso = "Baixando atualização...";
					BaixandoApk = true;
					DownloadPendente = false;
					var sCaminhoCompleto = await GetCaminhoCompletoApkBaixado(apkInfo.VersionCode, true);
					
					var httpClient = await LibHttpApi.NewClient();
					// ResponseHeadersRead lets the body be streamed to disk instead of buffered;
					// ContentLength is null when the server sends no length.
					var requestResult = await httpClient.GetAsync($"mobile/baixar-atualizacao/{packageName}", HttpCompletionOption.ResponseHeadersRead);
					var contentLength = requestResult.Content.Headers.ContentLength;

					var content = await requestResult.Content.ReadAsStreamAsync();

					//Verificar se arquivo temporário tem tamanho inferior ao original
					await VerificarDownloadInterrompido(contentLength);
					
					try
					{
						// Failure marks the download pending and rethrows; finally clears the
						// message and the downloading flag either way.
						await FileService.SalvarArquivoComProgresso(content, sCaminhoCompleto, contentLength, ProgressoDownload);
					}
					catch (Exception)
					{
						DownloadPendente = true;
						throw;
					}
					finally
					{
						ProgressoDownload.MensagemProgresso = "";
						BaixandoApk = false;
					}
					
					//Verificar se o arquivo do server é igual ao baixado
					if (await VerificarIntegridadeArquivo(packageName))
					{
						//Renomear arquivo com sucesso
						await RenomearArquivoBaixado();
					}
					else
					{
						// A hash mismatch deletes the temp file and reruns the whole check,
						// querying the API and downloading again.
						await ReiniciarDownload();
					}
				}
			}

			//buscar a versão do último apk que foi baixado
			int? versaoJaBaixada = await BuscarVersaoBaixada();

			// The single-argument call compares the newest downloaded APK with the installed
			// build: 15.apk with build 14 prompts, while no APK gives 0 > 14, false.
			if (await VerificarVersaoSuperior(versaoJaBaixada ?? 0))
			{
				ProgressoDownload.MensagemProgresso = "Nova versão disponível!";
				NovaVersaoDisponivel = true;
				DownloadPendente = false;

				if (await Alert.DisplayAlert("Atenção", "Uma nova versão está disponível para atualização, deseja atualizar agora?", "Aceitar", "Recusar"))
					await Atualizar();
			}
		}

		private async Task ReiniciarDownload()
		{
			var sCaminhoCompleto = await GetCaminhoCompletoApkBaixado(apkInfo.VersionCode, true);
			
			if (File.Exists(sCaminhoCompleto))
				File.Delete(sCaminhoCompleto);

			await VerificarAtualizacao();
		}
		
		private async Task VerificarDownloadInterrompido(long? pTamanhoOriginal)
		{
			var sCaminhoCompleto = await GetCaminhoCompletoApkBaixado(apkInfo.VersionCode, true);
			if (File.Exists(sCaminhoCompleto))
			{
				FileInfo arquivo = new FileInfo(sCaminhoCompleto);

				// Only a known length with a strictly shorter file deletes it.
				if (arquivo.Length < pTamanhoOriginal && pTamanhoOriginal is not null)
					File.Delete(sCaminhoCompleto);
			}
		}

		private async Task RenomearArquivoBaixado()
		{
			var sNomeOficial = await GetCaminhoCompletoApkBaixado(apkInfo.VersionCode);
			var sCaminhoCompleto = await GetCaminhoCompletoApkBaixado(apkInfo.VersionCode, true);

			// The old file is removed first because File.Move without overwrite fails when the
			// destination exists.
			if (File.Exists(sNomeOficial))
				File.Delete(sNomeOficial);

			if (File.Exists(sCaminhoCompleto))
				File.Move(sCaminhoCompleto, sNomeOficial);
		}

		private async Task<bool> VerificarIntegridadeArquivo(string pPackageName)
		{
			var httpClient = await LibHttpApi.NewClient();
			var requestResult = await httpClient.GetAsync($"mobile/buscar-md5/{pPackageName}");
			var md5Retornado = await requestResult.ReadStringResponse();
			// Exact string equality, so any textual difference in the returned hash counts as a
			// mismatch and triggers ReiniciarDownload.
			var md5ArquivoCalculado = await Crypto.HashMd5FromFile(await GetCaminhoCompletoApkBaixado(apkInfo.VersionCode, true));
			return (md5Retornado == md5ArquivoCalculado);
		}

		private async Task<int?> BuscarVersaoBaixada()
		{
			var packageName = AppInfo.PackageName;
			var caminhoDirApks = await Atualizador.GetDownloadFolder();

			//buscar a versão do último apk que foi baixado
			var versoesApkBaixadas = Directory.GetFiles(caminhoDirApks).Where(f => f.Contains(packageName) && f.Contains(".apk")).Select(f => Path.GetFileNameWithoutExtension(f));
			// The text after the last underscore is ordered numerically, so pkg_9 and pkg_10 give
			// "10", not the string-wise larger "9".
			var maiorVersao = versoesApkBaixadas.Select(f => f.Split('_').LastOrDefault()).OrderByDescending(v => v.To<int>()).FirstOrDefault();

			//Deletar apk antigos
			await versoesApkBaixadas.ForEachAsync(async versao =>
			{
				// APKs whose name lacks the highest version text are deleted; delete errors are
				// swallowed so cleanup does not stop the check.
				if (!versao.Contains(maiorVersao ?? ""))
					try
					{
						File.Delete(Path.Combine(await Atualizador.GetDownloadFolder(), versao + ".apk"));
					}
					catch
                    {
					}
			});


			return maiorVersao.To<int>();
		}

		private async Task<bool> VerificarVersaoSuperior(int pVersaoRetornada, int pVersaoAtual = 0)
		{
			//Recuperar a versão atual
			if (pVersaoAtual == 0)
				pVersaoAtual = await BuildVersionAtual();

			// Zero means "compare with the installed build".
			return pVersaoRetornada > pVersaoAtual;
		}

		private async Task<ApkInfoModel> BuscaInfosDisponivelApi(string pPackageName)
		{
			var httpClient = await LibHttpApi.NewClient();
			return await httpClient.GetAsync<ApkInfoModel>($"mobile/versao-disponivel/{pPackageName}");
		}

		public async Task Atualizar()
		{
			// The installer is only called when the highest downloaded .apk exists.
			var sCaminhoCompleto = await GetCaminhoCompletoApkBaixado();

			if (File.Exists(sCaminhoCompleto))
				await Atualizador.IniciarInstalacao(sCaminhoCompleto);
		}
	}
	
	[Injectable]
	class AppAtualizadorFakeService : IAtualizador
	{
		public bool PermiteAtualizacao => false;
		
		public async Task<string> GetDownloadFolder()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		}

		public async Task<string> GetPackageName()
		{
			return "";
		}
		
		public async Task IniciarInstalacao(string pPath)
		{
			throw new NotSupportedException();
		}
	}
}
