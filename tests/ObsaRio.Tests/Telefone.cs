using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using ObsaRio.Droid;
using Servers;
using Xamarin.Forms;

namespace ObsaRio.Tests
{
    /// <summary>One phone for one test: the servers on 127.0.0.1:0, a new data folder and the real App on the text screen.</summary>
    public sealed class Telefone : IAsyncDisposable
    {
        public WebApplication Servidores { get; private set; }
        public TextScreen Tela { get; private set; }
        /// <summary>
        /// A unique folder per instance, so each test starts with no data from any other test.
        /// </summary>
        public string Pasta { get; } = Path.Combine(Path.GetTempPath(), "obsario-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The caller owns the returned phone and must dispose it to stop the servers and delete
        /// the folder.
        /// </summary>
        public static async Task<Telefone> Ligar(string pAparelho = "obsario-aparelho-01")
        {
            var telefone = new Telefone();
            telefone.Servidores = await Servers.Servidores.Iniciar(0);
            AndroidSpecificPlatform platform = MainActivity.OnCreate(new Settings(telefone.Pasta, pAparelho));
            telefone.Tela = new TextScreen(TextWriter.Null);
            telefone.Tela.Start(() => new App(platform));
            return telefone;
        }

        /// <summary>
        /// Only the screen after the last command is returned; with no commands the result is "".
        /// </summary>
        public string Executar(params string[] pComandos)
        {
            string tela = "";
            foreach (string comando in pComandos)
                tela = Tela.Execute(comando);
            return tela;
        }

        /// <summary>Runs the commands, declining the update offer (and, with <paramref name="pFecharToasts"/>, closing the toasts) that the app raises meanwhile.</summary>
        public string Fazer(bool pFecharToasts, params string[] pComandos)
        {
            string tela = "";
            foreach (string comando in pComandos)
            {
                tela = Executar(comando);
                // The screen is checked again after every answer, so stacked dialogs are all
                // answered before the next command. Unlike in Entrar, there is no limit on rounds.
                while (tela.Contains("nova versão") || (pFecharToasts && tela.Contains("-- toast")))
                    tela = Executar(tela.Contains("nova versão") ? "answer Recusar" : "answer OK");
            }
            return tela;
        }

        /// <summary>API address, device, login and the first synchronization, as a new user does them.</summary>
        public string Entrar(string pUsuario = "JOAO", string pSenha = "joao123", string pArea = "Matriz - Curitiba/PR")
        {
            Executar("wait Endereço da API", "type Endereço da API: " + Servidores.Endereco(), "tap Ok",
                "wait Informações do Dispositivo", "tap Confirmar", "wait Acessar",
                "type Usuário " + pUsuario, "type Senha " + pSenha, "pick Área de Trabalho / Filial " + pArea, "tap Acessar");
            string tela = Executar("wait Sincronização concluída");
            // At most five dialogs are answered after the sync. An update offer is declined, a
            // toast gets "OK", and any other alert gets "Ok" with a lowercase k.
            for (int i = 0; i < 5 && (tela.Contains("-- alert") || tela.Contains("-- toast")); i++)
                tela = Executar(tela.Contains("nova versão") ? "answer Recusar" : tela.Contains("-- toast") ? "answer OK" : "answer Ok");
            return tela;
        }

        public async ValueTask DisposeAsync()
        {
            // The servers are stopped before the folder is deleted.
            await Servidores.DisposeAsync();
            try { Directory.Delete(Pasta, true); } catch (IOException) { }
        }
    }
}
