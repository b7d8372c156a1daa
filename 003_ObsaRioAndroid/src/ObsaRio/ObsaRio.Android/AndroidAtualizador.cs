using CyleRa.Services;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: JaldaTo.Applications.Versions.CustomVersion("1.0.0", 1)]

namespace ObsaRio.Droid
{
    /// <summary>
    /// The APK installer: downloads go to the phone's download folder and installing asks Android's package installer
    /// to open the APK (an ACTION_VIEW of its content URI, as other apps take no plain file URI).
    /// </summary>
    public class AndroidAtualizador : IAtualizador
    {
        private readonly AndroidSpecificPlatform Platform;

        public AndroidAtualizador(AndroidSpecificPlatform pPlatform)
        {
            Platform = pPlatform;
        }

        /// <summary>
        /// Always true for this platform.
        /// </summary>
        public bool PermiteAtualizacao => true;

        /// <summary>
        /// Nothing here is awaited, so these methods complete synchronously.
        /// </summary>
        public async Task<string> GetDownloadFolder()
        {
            // Kept under the app's DataFolder; CreateDirectory does nothing when the folder
            // already exists.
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
            await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(pPath) });
        }
    }
}
