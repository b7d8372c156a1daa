using CyleRa.Components;
using CyleRa.Configuration;
using CyleRa.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;

namespace ObsaRio.Droid
{
    /// <summary>
    /// The Android head's part of the framework (ISpecificPlatform): folders on the phone's storage, its unique id,
    /// the APK's assets, and the platform services that the shared code only knows by interface.
    /// </summary>
    public class AndroidSpecificPlatform : ISpecificPlatform
    {
        public Settings Settings { get; }

        /// <summary>Where the APK's assets are: the Assets folder shipped beside the program.</summary>
        public string AssetsFolder { get; }

        public AndroidSpecificPlatform(Settings pSettings)
        {
            Settings = pSettings ?? throw new ArgumentNullException(nameof(pSettings));
            AssetsFolder = Path.Combine(AppContext.BaseDirectory, "Assets");
            Directory.CreateDirectory(Settings.DataFolder);
        }

        public string GetDatabaseFolder()
        {
            return CriaPasta(Path.Combine(Settings.DataFolder, "databases"));
        }

        public string GetAppFolder()
        {
            return CriaPasta(Path.Combine(Settings.DataFolder, "files"));
        }

        public string GetUniqueID()
        {
            return Settings.DeviceId;
        }

        /// <summary>Copies the asset named like the path's file into the path, when it is not there yet.</summary>
        public void ExtraiAssets(string path)
        {
            if (string.IsNullOrEmpty(path) || File.Exists(path))
                return;

            string origem = Path.Combine(AssetsFolder, Path.GetFileName(path));
            if (!File.Exists(origem))
                return;

            string pasta = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(pasta))
                Directory.CreateDirectory(pasta);

            File.Copy(origem, path, false);
        }

        public void ConfigurePlatformServices(IServiceCollection services)
        {
            services.AddSingleton<IGeolocationService, AndroidGeolocationService>();
            services.AddTransient<ISpeechToText, AndroidSpeechToText>();
            services.AddTransient<IImageCropperService, AndroidImageCropperService>();
            services.AddSingleton<IAtualizador>(_ => new AndroidAtualizador(this));
        }

        private static string CriaPasta(string pPasta)
        {
            Directory.CreateDirectory(pPasta);
            return pPasta;
        }
    }
}
