using System;
using Xamarin.Forms;

namespace ObsaRio.Droid
{
    /// <summary>
    /// The MainActivity's part: initialise Forms, create the platform, create the App on the phone's UI thread
    /// and hand the screen to the person (the text screen reads their commands from standard input).
    /// </summary>
    public static class MainActivity
    {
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

            Forms.Init();
            var platform = new AndroidSpecificPlatform(settings);
            TextScreen.Run(() => new App(platform), Console.In, Console.Out);
            return 0;
        }
    }
}
