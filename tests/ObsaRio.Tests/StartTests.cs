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
        public async Task The_start_brings_a_new_phone_to_the_API_address_screen()
        {
            await using var servidores = await Servidores.Iniciar(0);
            string pasta = Path.Combine(Path.GetTempPath(), "obsario-start-" + Guid.NewGuid().ToString("N"));
            try
            {
                var platform = new AndroidSpecificPlatform(new Settings(pasta, "aparelho-teste"));
                using var tela = new Xamarin.Forms.TextScreen(() => new App(platform));

                string primeiraTela = tela.Execute("wait Endereço da API");

                Assert.Contains("Endereço da API", primeiraTela);
                Assert.True(File.Exists(Path.Combine(pasta, "databases", "Valmelor_FV_App.db")));
            }
            finally
            {
                try { Directory.Delete(pasta, true); } catch (IOException) { }
            }
        }
    }
}
