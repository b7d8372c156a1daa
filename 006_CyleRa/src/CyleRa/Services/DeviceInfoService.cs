/*
 * Fills a DeviceInformationModel with the platform's unique device id and a JSON summary of app
 * version, OS version, model name and manufacturer, and posts that model to the server for access
 * control. AtualizaDadosAparelho only fills the model in memory. AtualizarRegistroAcessoApi sends
 * the model as it is given, and only when a user is logged in and network access is available.
 */
using Xamarin.Essentials;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyleRa.Configuration;
using JaldaTo;
using JaldaTo.Utils;
using Valmelor_Authentication_Interfaces;
using JaldaTo.Utils.HttpClients;
using JaldaTo.Valmelor_Api;
using JaldaTo.Json.NewtonsoftMigrate;

namespace CyleRa.Services {

	public class DeviceInfoService {
		ISpecificPlatform SpecificPlatform;
		LoginService LoginService;

		public DeviceInfoService(ISpecificPlatform SpecificPlatform, LoginService LoginService) {
			this.SpecificPlatform = SpecificPlatform;
			this.LoginService = LoginService;
		}

		public async Task AtualizaDadosAparelho(DeviceInformationModel deviceInformationModel) {
			deviceInformationModel.IdAparelho = SpecificPlatform.GetUniqueID();

			Dictionary<string, string> dicVersoes = new Dictionary<string, string> {
				{ "VersaoSistema", ProgramUtil.GetProgramCustomStringVersion() ?? "" },
				{ "VersaoSistemaCodigo", ProgramUtil.GetProgramCustomIntVersion().To<string>() },
				{ "VersaoSO", DeviceInfo.VersionString },
				{ "NomeModelo", DeviceInfo.Name },
				{ "Fabricante", DeviceInfo.Manufacturer }
			};

			//informacoes diversas
			deviceInformationModel.InfosDiversas = JsonConvert.SerializeObject(dicVersoes);
		}

		public async Task AtualizarRegistroAcessoApi(DeviceInformationModel deviceInformationModel) {

			//verifica se esta logado
			if (await LoginService.IsLogged() && Connectivity.NetworkAccess != NetworkAccess.None) {
				//pega o login atual que esta logado para verificar o modulo
				var login = await LoginService.GetLoginAtual();

				// The logged-in user's module replaces the model's module; a null module keeps the
				// value the caller already set.
				deviceInformationModel.Modulo = login.Modulo ?? deviceInformationModel.Modulo;

				//adminm nao precisa salvar informações de dispositivo
				if (login.Login.ToUpper() != "ADMIN") {
					//posta no servidor para controle de acesso
					var httpClient = await LibHttpApi.NewClient();
					await httpClient.PostAsync("login/AtualizarDeviceInfo", deviceInformationModel);
				}
			}

		}
	}
}
