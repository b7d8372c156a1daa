using System.Globalization;
using JaldaTo.Applications;
using JaldaTo.Configuration;
using JaldaTo.Email;
using JaldaTo.Exceptions;
using JaldaTo.Exceptions.Log;
using JaldaTo.Exceptions.RegistraValmelor;
using JaldaTo.UI;
using JaldaTo.Utils;
using JaldaTo.Valmelor;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JaldaTo.Tests;

[Collection("http")]
public class ReportAndLogTests
{
    /// <summary>
    /// Throwing and catching gives a real stack trace with a "Thrown" frame and a Data entry.
    /// </summary>
    private static Exception Thrown()
    {
        try { throw new InvalidOperationException("falha <grave>") { Data = { ["pedido"] = "42" } }; }
        catch (Exception ex) { return ex; }
    }

    [Fact]
    public async Task Crash_data_html_and_company_key_are_built_from_this_machine()
    {
        var dados = await ColetorExcecaoJaldaTo.GetDadosExcecao(Thrown());
        Assert.Equal("falha <grave>", dados.Exception.Message);
        Assert.Equal("InvalidOperationException", dados.Exception.ExceptionType);
        Assert.Contains(dados.Exception.StackTrace, s => s.MethodName == "Thrown");
        var varios = new DadosExcecao();
        ColetorExcecaoJaldaTo.PreencheDadosExcecao(varios, Assert.Throws<FormatException>(() => int.Parse("x")));
        // Frames from framework code, such as int.Parse, are kept.
        Assert.Contains(varios.Exception.StackTrace, s => s.MethodName == "Parse");
        Assert.True(dados.DadosExtras.ContainsKey("Dados das exceções"));
        Assert.False(dados.Sistema.NomePrograma.IsEmpty());
        Assert.Equal(Environment.MachineName, dados.Processo.ComputerName);
        Assert.True(dados.Processo.RamTotalMB > 0 && dados.Processo.RamDisponivelMB > 0);
        Assert.NotEmpty(dados.ProcessosEmExecucao);
        Assert.NotEmpty(dados.ArquivosNaPasta);

        var html = await HtmlExcecao.GetHtmlExcecao(dados);
        Assert.StartsWith("<!DOCTYPE html>", html);
        // The exception message is HTML-escaped in the page.
        Assert.Contains("falha &lt;grave&gt;", html);
        Assert.Contains("<td>Thrown</td>", html);
        // No |NAME| template placeholder may be left unfilled.
        Assert.DoesNotMatch(@"\|[A-Za-z ]+\|", html);

        var chave = await PortalCliente.GenerateChaveEmpresa(ProgramasEnum.Caronte, "12345678000195", "Empresa X", "vendas", 2,
            "PC # ana", "1.2.3", new DateTime(2024, 3, 15, 8, 30, 0), "10.1.2.3");
        // The CNPJ is masked and the fields are joined with ^ in an order different from the
        // parameters. Caronte comes out as 3 and the date as ISO 8601 without a zone.
        Assert.Equal("12.345.678/0001-95^10.1.2.3^PC # ana^Empresa X^3^1.2.3^2024-03-15T08:30:00^vendas^2", chave);
    }

    [Fact]
    public async Task Without_IP_txt_the_portal_address_is_refused_not_guessed()
    {
        // the sending itself is tested against stubs/Servers (ExternalServicesTests)
        var ipFile = Path.Combine(ProgramUtil.GetPathProgram(), "IP.txt");
        // Removes the shared program-folder file, which is why this class runs serially.
        File.Delete(ipFile);
        Assert.False(IpValmelor.UsarEnderecosFixos);
        // Without IP.txt the portal address is refused, and the message names the missing file.
        var semEndereco = await Assert.ThrowsAsync<ValmelorException>(() => IpValmelor.GetIpValmelor());
        Assert.Contains("IP.txt", semEndereco.Message);
        Assert.False(await Interno.IsInterno());
        await Assert.ThrowsAsync<ValmelorException>(() => RegistraExcecao.EnviarValmelor(new DadosExcecao()));
    }

    [Fact]
    public void File_logger_writes_errors_with_exceptions_only()
    {
        var provider = new CustomLoggerProvider(new CustomLoggerProviderConfiguration());
        var logger = provider.CreateLogger("Teste");
        // A unique marker, because the daily log file also holds earlier runs.
        var marca = Guid.NewGuid().ToString("N");
        // Only errors that carry an exception are written. Warnings, errors without an exception
        // and ValmelorException below are left out.
        logger.LogError(new Exception("erro-" + marca), "contexto-{0}", marca);
        logger.LogWarning(new Exception("aviso-" + marca), "ignorado");
        logger.LogError("sem-excecao-" + marca);
        logger.LogError(new ValmelorException("usuario-" + marca), "ignorado");
        Logs.Log("linha-" + marca);
        Logs.Log(new Exception("logs-" + marca), "ctx");

        var file = Path.Combine(ProgramUtil.GetPathProgram(), "Logs", $"log_{DateTime.Now:yyyy-MM-dd}.log");
        var text = File.ReadAllText(file);
        Assert.Contains("erro-" + marca, text);
        Assert.Contains("contexto-" + marca, text);
        Assert.Contains("linha-" + marca, text);
        Assert.Contains("logs-" + marca, text);
        Assert.DoesNotContain("aviso-" + marca, text);
        Assert.DoesNotContain("sem-excecao-" + marca, text);
        Assert.DoesNotContain("usuario-" + marca, text);
        Assert.IsType<CustomLogger>(provider.CreateLogger("Teste"));
#pragma warning disable CS0618 // the obsolete logger only reacts to Critical
        Assert.True(new ExceptionLogger<object>().IsEnabled(LogLevel.Critical));
        Assert.False(new ExceptionLoggerProvider().CreateLogger("x").IsEnabled(LogLevel.Error));
#pragma warning restore CS0618
    }

    private class Conexao : IEmailConnection
    {
        public SmtpConfigModel SmtpConfig { get; set; } = null!;
        /// <summary>
        /// Pendentes decides whether the factory reuses this connection.
        /// </summary>
        public int Pendentes;
        public int GetEmailsPendentes() => Pendentes;
    }

    [Fact]
    public async Task Start_configuration_registers_services_sets_culture_and_email_pool()
    {
        // ConfigureJaldaTo changes process-wide culture and LibDI state, so they are saved and
        // restored in finally.
        var savedCulture = CultureInfo.DefaultThreadCurrentCulture;
        var savedUi = CultureInfo.DefaultThreadCurrentUICulture;
        var savedProvider = LibDI.GlobalServiceProvider;
        try
        {
            var services = new ServiceCollection();
            services.AddTransient<IEmailConnection, Conexao>();
            var early = services.BuildServiceProvider();
            services.ConfigureJaldaTo(early);
            // The provider passed in becomes LibDI.ServiceProvider right away.
            Assert.Same(early, LibDI.ServiceProvider);
            Assert.Equal("pt-BR", CultureInfo.DefaultThreadCurrentCulture!.Name);
            Assert.Equal(",", CultureInfo.DefaultThreadCurrentCulture.NumberFormat.NumberDecimalSeparator);

            var provider = services.BuildServiceProvider();
            Assert.IsType<LibColetorExcecao>(provider.GetRequiredService<IColetorExcecaoService>());
            Assert.NotNull(provider.GetRequiredService<RegistraExceptionService>());

            var factory = provider.GetRequiredService<EmailConnectionFactory>();
            var smtp = new SmtpConfigModel { Host = "smtp.local", MaxConnections = 2, MaxEmailsPendentes = 1 };
            var c1 = (Conexao)factory.NewConnection(smtp);
            // Reused while its pending count (0) is below MaxEmailsPendentes (1).
            Assert.Same(c1, factory.NewConnection(smtp));
            c1.Pendentes = 1;
            // At 1 pending the limit is reached, so a new connection is created. It still receives
            // the same SmtpConfigModel instance.
            var c2 = factory.NewConnection(smtp);
            Assert.NotSame(c1, c2);
            Assert.Same(smtp, c2.SmtpConfig);

            LibDI.GlobalServiceProvider = null;
            // TravarTela still returns an object when no global provider is set.
            await using var tela = await AppUi.TravarTela();
            Assert.NotNull(tela);

            var aviso = new RegistraExceptionService(provider);
            await aviso.EnviarExcecaoValmelor(new ValmelorException("só um aviso")); // warnings are not reported
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = savedCulture;
            CultureInfo.DefaultThreadCurrentUICulture = savedUi;
            LibDI.GlobalServiceProvider = savedProvider;
        }
    }
}
