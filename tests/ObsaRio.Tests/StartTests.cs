/*
 * Starts local servers and an app instance on a throwaway data folder, then drives the first-run
 * screens through a text-only screen driver. The test checks that a fresh install lands on the API
 * address screen and has created its local database. It then checks that entering the servers'
 * address and confirming moves on to the device information screen. The temporary folder is
 * removed afterwards whatever the outcome.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObsaRio.Droid;
using Servers;
using Xunit;

namespace ObsaRio.Tests
{
    /// <summary>The app holds global state (Application.Current, the DI container): its tests run one at a time.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    [Collection("App")]
    public class StartTests
    {
        [Fact]
        public async Task The_start_brings_a_new_phone_to_the_API_address_screen_and_on_to_the_device_screen()
        {
            // await using disposes the servers when the test method ends, including when an
            // assertion fails.
            await using var servidores = await Servidores.Iniciar(0);
            // A new GUID per run gives each run its own empty folder, so the app always starts as
            // on a phone with no prior data.
            string pasta = Path.Combine(Path.GetTempPath(), "obsario-start-" + Guid.NewGuid().ToString("N"));
            try
            {
                AndroidSpecificPlatform platform = MainActivity.OnCreate(new Settings(pasta, "aparelho-teste"));
                // TextWriter.Null discards the driver's output; the test reads screen text only
                // from the strings Execute returns.
                var tela = new Xamarin.Forms.TextScreen(TextWriter.Null);
                tela.Start(() => new App(platform));

                string primeiraTela = tela.Execute("wait Endereço da API");
                Assert.Contains("Endereço da API", primeiraTela);
                // The local database file already exists once the first screen is shown, under the
                // databases subfolder of the settings folder.
                Assert.True(File.Exists(Path.Combine(pasta, "databases", "Valmelor_FV_App.db")));

                tela.Execute("type Endereço da API: " + servidores.Endereco());
                tela.Execute("tap Ok");
                string segundaTela = tela.Execute("wait Informações do Dispositivo");
                Assert.Contains("Informações do Dispositivo", segundaTela);
            }
            finally
            {
                // An IOException during cleanup is ignored so that a locked file cannot turn a
                // passing test into a failure.
                try { Directory.Delete(pasta, true); } catch (IOException) { }
            }
        }
    }
}
