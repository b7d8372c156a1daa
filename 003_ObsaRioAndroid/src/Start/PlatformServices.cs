using CyleRa.Components;
using CyleRa.Services;
using SkiaSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: JaldaTo.Applications.Versions.CustomVersion("1.0.0", 1)]

namespace ObsaRio.Droid
{
    /// <summary>
    /// The phone's location switch and settings. The stand-in phone keeps its location on: the person at the screen
    /// answers where it is when the app asks (Xamarin.Essentials.Geolocation).
    /// </summary>
    public class AndroidGeolocationService : IGeolocationService
    {
        public Task<bool> VerificarLocalizacaoAtiva()
        {
            return Task.FromResult(true);
        }

        /// <summary>Opens the phone's location settings (android.settings.LOCATION_SOURCE_SETTINGS).</summary>
        public async Task AbrirConfiguracaoLocalizacao()
        {
            await Launcher.OpenAsync("android.settings.LOCATION_SOURCE_SETTINGS");
        }
    }

    /// <summary>Android's speech recognizer: the person says (types, on the text screen) what they want to find.</summary>
    public class AndroidSpeechToText : ISpeechToText
    {
        public async Task<string> StartSpeechToText(string fraseInformativa)
        {
            string texto = await Alert.DisplayPromptAsync("Fale agora", fraseInformativa, "OK", "Cancelar");
            return string.IsNullOrWhiteSpace(texto) ? null : texto.Trim();
        }
    }

    /// <summary>
    /// The image cropper: crops the picture to the asked aspect ratio around its centre (SkiaSharp, JPEG).
    /// </summary>
    public class AndroidImageCropperService : IImageCropperService
    {
        public async Task<Stream> ShowCropFromFile(Stream imageFile, CropShapeType pCropShapeType, string title = null, int aspectRatioX = 1, int aspectRatioY = 1)
        {
            using SKBitmap original = await Decodifica(imageFile);
            if (original == null)
                return null;

            double proporcao = aspectRatioX > 0 && aspectRatioY > 0 ? (double)aspectRatioX / aspectRatioY : (double)original.Width / original.Height;
            int largura = original.Width;
            int altura = (int)Math.Round(largura / proporcao);
            if (altura > original.Height)
            {
                altura = original.Height;
                largura = (int)Math.Round(altura * proporcao);
            }

            var area = SKRectI.Create((original.Width - largura) / 2, (original.Height - altura) / 2, largura, altura);
            using var recorte = new SKBitmap(largura, altura);
            if (!original.ExtractSubset(recorte, area))
                return Codifica(original, 90);

            return Codifica(recorte, 90);
        }

        private static async Task<SKBitmap> Decodifica(Stream pStream)
        {
            if (pStream == null)
                return null;

            using var memoria = new MemoryStream();
            await pStream.CopyToAsync(memoria);
            memoria.Position = 0;
            return SKBitmap.Decode(memoria);
        }

        private static Stream Codifica(SKBitmap pBitmap, int pQualidade)
        {
            using SKImage imagem = SKImage.FromBitmap(pBitmap);
            using SKData dados = imagem.Encode(SKEncodedImageFormat.Jpeg, pQualidade);
            return new MemoryStream(dados.ToArray());
        }
    }

    /// <summary>
    /// The APK installer: downloads go to the phone's download folder and installing asks Android's package installer
    /// to open the APK (an ACTION_VIEW of its file).
    /// </summary>
    public class AndroidAtualizador : IAtualizador
    {
        private readonly AndroidSpecificPlatform Platform;

        public AndroidAtualizador(AndroidSpecificPlatform pPlatform)
        {
            Platform = pPlatform;
        }

        public bool PermiteAtualizacao => true;

        public async Task<string> GetDownloadFolder()
        {
            string pasta = Path.Combine(Platform.Settings.DataFolder, "Download");
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        public async Task<string> GetPackageName()
        {
            return AppInfo.PackageName;
        }

        public async Task IniciarInstalacao(string pPath)
        {
            await Launcher.OpenAsync(new Uri(Path.GetFullPath(pPath)).AbsoluteUri);
        }
    }
}
