/*
 * Modal page that runs a synchronisation as soon as it first appears and shows send progress plus
 * fetch progress for each synchroniser.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static TaldaNo.Configuracoes.Config;
using CyleRa.Util;
using CyleRa.Services.Sincronizacao;
using CyleRa.Components;

namespace CyleRa.Pages {
    public class SincronizacaoProgressoPage : BaseContentPage {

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

		public SincronizacaoProgressoPage(GerenciadorSincronizacaoBase pGerenciadorSincronizacao, IServiceProvider pServiceProvider) : base(pServiceProvider) {
			Gerenciador = pGerenciadorSincronizacao;


		}

		protected override async Task OnAfterFirstAppearingAsync() {

			await Abrir();

		}

		public async Task Abrir() {

			try {
				await Gerenciador.Sincronizar();

				await DeviceUtil.InvokeOnMainThreadAsync(async () => {

					await CyleRa.Components.Alert.DisplayAlert("Atenção", $"Sincronização concluída", "Ok");

				});

				// The last-sync time is saved only when Sincronizar and the alert finish without
				// throwing.
				await ConfigService.Set<DateTime?>(FV_DATA_ULTIMA_SINCRONIZACAO, DateTime.Now);

			} finally {
				// Closes the page on both success and failure. On failure the exception propagates
				// and the complements are skipped.
				await Close(false);
			}

			// Runs after the page has closed, so its progress is not shown on this page.
			await Gerenciador.SincronizarComplementos();

        }

		protected override void InitializeComponent() {

			Content = new StackLayout {

				Children = {

					new Frame {

						BackgroundColor = TemaStyle.NavigationBarColor,

						Content = new Label{

							TextColor = TemaStyle.NavigationBarTextColor,

							FontSize = 20,

							FontAttributes = FontAttributes.Bold,

							VerticalOptions = LayoutOptions.Center,

							Text = "Sincronização" }

					},

					new Frame {

						Content =  new StackLayout { Children = {

							new ProgressoComponent(Gerenciador.ProgressoEnvio)

							,

							new ListTyped<ISincronizadorIntegradorBase>()

							.Bind(Gerenciador, (c) => c.Sincronizadores, (s) => s.Where(si => si.PossuiBuscas), null, ListView.ItemsSourceProperty)

							.SetItemTemplate(async (pSincronizador) => new ProgressoComponent(pSincronizador.Progresso) { Margin = new Thickness(0, 0, 0, 5) })
							

						} }

					}
				}

			};


        }
    }
}
