/*
 * Start-up page that picks a splash image. It prefers the file under Fotos/background, falls back
 * to a platform asset, and otherwise keeps showing a spinner.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Markup;
using CyleRa.Services;
using CyleRa.Components;

namespace CyleRa.Pages {
    public class StartPage : BaseContentPage {
		readonly FileService FileService;
		public System.IO.Stream ImagemSplashScreen {
			get => imagemSplashScreen;
			private set {
				if (object.Equals(imagemSplashScreen, value)) {
					return;
				}
				imagemSplashScreen = value;
				OnPropertyChanged();
			}
		}

		System.IO.Stream imagemSplashScreen = System.IO.Stream.Null;

		public StartPage(IServiceProvider pServiceProvider, FileService pFileService) : base(pServiceProvider) {
			SemLoadInicializacao = true;
			FileService = pFileService;
		}

		protected override async Task OnInitAsync() {

			var ImagemSplash = FileService.GetFile("Fotos/background/splash_screen.jpg");

			if (ImagemSplash is null) {

				ImagemSplash = FileService.GetFilePlatformAssets("splash_logo.png");

			}

			if (ImagemSplash is not null) {
				ImagemSplashScreen = ImagemSplash;
			}

		}

		/// <summary>
		/// Empty override, so this page does not run the base theme loading.
		/// </summary>
		protected override async Task CarregaTemaAtual() {

		}

		/// <summary>
		/// IsVisible values are computed once from ImagemSplashScreen when the layout is built.
		/// While it is Stream.Null, the spinner shows and the image stays hidden.
		/// </summary>
		protected override void InitializeComponent() {

			Title = "Iniciando...";

			Content = new StackLayout {

				VerticalOptions = LayoutOptions.CenterAndExpand,

				Children = {

					new FlexLayout {

						JustifyContent = FlexJustify.Center
						,
						Children = {

							new Grid {

								Children = {

									new ActivityIndicator{

										IsRunning = true

										, Color = Color.Black

										, Margin = new Thickness(0,0,0,50),
										
										IsVisible = ImagemSplashScreen == System.IO.Stream.Null
										
									}.Column(0),

									new Image {
										
										IsVisible = ImagemSplashScreen != System.IO.Stream.Null,
										
										Aspect = Aspect.AspectFit,

										HeightRequest = 150

									}.Column(0)

									.SetImageSource(ImagemSplashScreen)

								}

							}.FlexSize(0.8, true)

						}

					}

				}

			};

        }
    }
}
