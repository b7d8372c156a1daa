using System;
using Xamarin.Forms;

namespace ObsaRio.Droid
{
    /// <summary>
    /// The MainActivity's part: initialise Forms and Essentials, create the platform, create the App on the phone's
    /// UI thread and hand the screen to the person (the text screen reads their commands from standard input).
    /// </summary>
    public static class MainActivity
    {
        /// <summary>The package name that the manifest would give.</summary>
        public const string PackageName = "br.com.obsario.fv";

        public static int Main(string[] args)
        {
            Settings settings;
            try
            {
                settings = Settings.FromArgs(args);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }

            AndroidSpecificPlatform platform = OnCreate(settings);
            return TextScreen.Run(() => new App(platform), Console.In, Console.Out);
        }

        /// <summary>What OnCreate does before LoadApplication: Forms (with this head's renderers), Essentials, the platform.</summary>
        public static AndroidSpecificPlatform OnCreate(Settings pSettings)
        {
            Forms.Init(typeof(MainActivity).Assembly);
            JaldaTo.Utils.ProgramUtil.CustomEntryAssembly = typeof(MainActivity).Assembly;
            Xamarin.Essentials.Platform.Init(pSettings.DataFolder, PackageName);
            return new AndroidSpecificPlatform(pSettings);
        }
    }
}
