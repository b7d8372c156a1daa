/*
 * Page that lets the user start a full data synchronisation. Sincronizar first runs a server check
 * for the device and then asks for confirmation. It then opens SincronizacaoProgressoPage modally,
 * waits for it to close and reloads the components.
 */
using JaldaTo;
using JaldaTo.Valmelor_Api;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static TaldaNo.Configuracoes.Config;
using Microsoft.Extensions.DependencyInjection;
using CyleRa.Configuration;
using CyleRa.Services.Sincronizacao;
using CyleRa.Components;

namespace CyleRa.Pages {
    public class SincronizacaoPage : BaseContentPage {

		public GerenciadorSincronizacaoBase Gerenciador {
			get => gerenciador;
			set {
				if (object.Equals(gerenciador, value)) {
					return;
				}
				gerenciador = value;
				OnPropertyChanged();
			}
		}

		GerenciadorSincronizacaoBase gerenciador;

		public SincronizacaoPage(GerenciadorSincronizacaoBase pGerenciadorSincronizacao, IServiceProvider pServiceProvider) : base(pServiceProvider) {
			Gerenciador = pGerenciadorSincronizacao;
		}

		public async Task Sincronizar() {

			// Runs before the dialog, so any exception from the check ends Sincronizar without
			// asking the user.
			await VerificarSeBloqueado();

			if (await CyleRa.Components.Alert.DisplayAlert("Atenção!", $"Você confirma a execução do proceso de sincronização dos dados locais com o sistema ERP?{Environment.NewLine}{Environment.NewLine}Considere que este processo poderá demorar vários minutos e deve ser preferencialmente executado em uma rede wireless(WIFI) para evitar o consumo da franquia de dados.", "Sim", "Não")) {

				var page = PageFactory.GetPage<SincronizacaoProgressoPage>(false);
                await page.Show(TipoAberturaEnum.Modal);
                await page.WaitClose();

                ReloadComponents();


            }

		}

		async Task VerificarSeBloqueado() {

			var ISpecificPlatform = ServiceProvider.GetRequiredService<ISpecificPlatform>();

			var httpClient = await LibHttpApi.NewClient();

			var loginApi = await ConfigService.Get<Valmelor_Authentication_Interfaces.LoginApiModel>(AUTHENTICACAO_LOGIN, false);

			// The response is not inspected here. The query carries the device ID, the module enum
			// name and the login's Area.
			await httpClient.GetAsync($"login/VerificaSeLiberado?pIdAparelho={ISpecificPlatform.GetUniqueID()}&pModulo={Valmelor_Authentication_Interfaces.ModulosApiEnum.AppSincronizacao}&pAreaLogando={loginApi.Area}");
		}

		/// <summary>
		/// The complement list is filled once from the synchronisers with PossuiComplementos, not
		/// bound as the progress page's list is. SincronizacaoProgressoPage runs the complements
		/// after closing itself, so their progress appears here.
		/// </summary>
		protected override void InitializeComponent() {

			Title = "Sincronização com o Sistema";

			Content = new StackLayout {

				Children = {

					new Frame {

						Content =  new StackLayout {

							Children = {

								new Label {

									Text = "Utilize a opção abaixo para sincronizar as informações com o banco de dados do Sistema.",

									Padding = new Thickness(10, 5, 10, 5) }

								,

								new Button{

									Text =  "Sincronizar com o Sistema",

									Margin = new Thickness(10, 5, 10 , 10)}

								.SetTapCommand(Sincronizar)

								,

								new ListTyped<ISincronizadorIntegradorBase>()

								.SetItemsSource(Gerenciador.Sincronizadores.Where(s => s.PossuiComplementos).ToObservableCollection())

								.SetItemTemplate(async (pSincronizador) => new ProgressoComponent(pSincronizador.ProgressoComplemento)

								)

							}

						}

					}
				}

			};


        }
    }
}
