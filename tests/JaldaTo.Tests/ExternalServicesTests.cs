/*
 * Runs the library's clients for outside services against local servers started for each test. The
 * tests check both what the clients return and what the servers recorded in their store.
 * InitializeAsync starts the servers with port 0, reads the real port back, and adds to the global
 * LibHttp.NestedHandlers list a factory whose handler rewrites matching requests to that port.
 * DisposeAsync removes that same factory before stopping the servers, so clients built later are
 * not redirected. The class shares the http collection with HttpTests, which also edits that list,
 * so xUnit does not run the two in parallel.
 */
using System.Text.Json;
using JaldaTo.Applications;
using JaldaTo.Exceptions;
using JaldaTo.Exceptions.RegistraValmelor;
using JaldaTo.Integrations.Captcha;
using JaldaTo.Integrations.Confaz;
using JaldaTo.Integrations.Correios;
using JaldaTo.Integrations.Correios.Providers;
using JaldaTo.Integrations.Gov_BR;
using JaldaTo.Integrations.Ibpt;
using JaldaTo.Integrations.IBPT.Model;
using JaldaTo.Integrations.Ipea;
using JaldaTo.Integrations.WhatsApp;
using JaldaTo.Integrations.WhatsApp.Models;
using JaldaTo.Integrations.WhatsApp.Providers;
using JaldaTo.Utils;
using JaldaTo.Valmelor;
using JaldaTo.Valmelor.PcInformations;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Servers;
using Servers.Externos;
using Servers.Infra;

namespace JaldaTo.Tests;

/// <summary>
/// The library's jobs that call outside services (JOBS.md 20, 21, 28–31), each against the stand-ins of
/// stubs/Servers started here on 127.0.0.1:0. A nested handler sends the requests for the real hosts to it,
/// keeping the real host in the Host header, as the servers' README describes.
/// </summary>
[Collection("http")]
public class ExternalServicesTests : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync; null! only quiets the nullable check until then.
    /// </summary>
    private WebApplication Servidor = null!;
    /// <summary>
    /// Kept so that DisposeAsync removes the very delegate it added; a newly built lambda would not
    /// be equal to it, and Remove would find nothing.
    /// </summary>
    private Func<IHttpNestedClientHandler> Fabrica = null!;

    public async Task InitializeAsync()
    {
        Servidor = await Servidores.Iniciar(0);
        int porta = Servidor.Porta();
        // The port is captured in a local, so every handler the factory makes points at this
        // test's servers.
        Fabrica = () => new ParaServidorLocal(porta);
        lock (LibHttp.NestedHandlers) LibHttp.NestedHandlers.Add(Fabrica);
    }

    public async Task DisposeAsync()
    {
        lock (LibHttp.NestedHandlers) LibHttp.NestedHandlers.Remove(Fabrica);
        await Servidor.StopAsync();
        await Servidor.DisposeAsync();
    }

    /// <summary>Points requests for the outside services' hosts (and the vendor portal on :81) at the local servers.</summary>
    private sealed class ParaServidorLocal : IHttpNestedClientHandler
    {
        /// <summary>
        /// Only requests to these hosts, or to the loopback address on port 81, are rewritten; all
        /// others pass through unchanged.
        /// </summary>
        private static readonly string[] Hosts =
        {
            "buscacepinter.correios.com.br", "apps.correios.com.br", "olinda.bcb.gov.br", "ipeadata.gov.br",
            "www.confaz.fazenda.gov.br", "deolhonoimposto.ibpt.org.br", "api.ultramsg.com", "app.whatsgw.com.br",
            "www.fornecedor-sistemas.example",
        };
        private readonly int Porta;
        public ParaServidorLocal(int pPorta) { Porta = pPorta; }
        /// <summary>
        /// HttpTests shows the handler with the lower Order entered first, so this high value puts
        /// the rewrite after lower-ordered handlers, right before sending.
        /// </summary>
        public decimal Order => 1000;

        public Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage, LibHttpConfig, CancellationToken, Task<HttpResponseMessage>> sendAsync,
            HttpRequestMessage request, LibHttpConfig httpConfig, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri!;
            if (Hosts.Contains(uri.Host) || (uri.Host == "127.0.0.1" && uri.Port == 81))
            {
                // The Host header takes the original authority before the URI is swapped, so the
                // local servers can still tell which outside service was asked for. Scheme, host
                // and port are then replaced, and the path and query are kept.
                request.Headers.Host = uri.Authority;
                request.RequestUri = new UriBuilder(uri) { Scheme = "http", Host = "127.0.0.1", Port = Porta }.Uri;
            }
            return sendAsync(request, httpConfig, cancellationToken);
        }
    }

    /// <summary>
    /// Read from the running servers on each use. The tests query it for the records the servers
    /// stored from accepted requests.
    /// </summary>
    private Armazem Dados => Servidor.Armazem();

    [Fact]
    public async Task Cep_lookup_asks_for_the_captcha_and_answers_with_the_typed_text()
    {
        var correios = new CorreiosService();
        // The first lookup throws and carries under CAPTCHA_REQUIRED a CaptchaModel. Its Key is
        // the base64 image, and its Headers hold the session cookie needed to answer it.
        var ex = await Assert.ThrowsAnyAsync<ValmelorException>(() => correios.ConsultaCEP("86010-000"));
        var captcha = Assert.IsType<CaptchaModel>(ex.Data["CAPTCHA_REQUIRED"]);
        Assert.Equal(CaptchaTypeEnum.SECURIMAGE, captcha.Type);
        // Only the first four decoded bytes are compared, against a fixed header.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Convert.FromBase64String(captcha.Key).Take(4));
        // The cookie values are joined with semicolons into one header line before the session is
        // read from it.
        string sessao = Captchas.SessaoDoCookie(string.Join(";", captcha.Headers["Cookie"]))!;

        // a wrong text is refused by Correios and spends the captcha
        captcha.Captcha = "ERRADO";
        // The code is passed here without the hyphen and later with it; both forms are accepted.
        var recusa = await Assert.ThrowsAnyAsync<ValmelorException>(() => correios.ConsultaCEPComCaptcha("86010000", captcha));
        Assert.Contains("Captcha inválido", recusa.Message);

        // the person reads the new image: here the servers tell the text they drew
        captcha = await correios.GetCaptcha();
        // A new captcha brings a new cookie, so the session is read again before the servers'
        // Captchas service is asked for the text it drew.
        sessao = Captchas.SessaoDoCookie(string.Join(";", captcha.Headers["Cookie"]))!;
        captcha.Captcha = Servidor.Services.GetRequiredService<Captchas>().TextoDaSessao(sessao)!;
        var endereco = await correios.ConsultaCEPComCaptcha("86010-000", captcha);
        Assert.Equal(("86010000", "Londrina", "PR", "Centro"), (endereco.Cep, endereco.Cidade, endereco.Uf, endereco.Bairro));
        Assert.StartsWith("Avenida Higienópolis", endereco.End);

        // the SOAP provider needs no captcha
        var soap = await new Correios_ViaWebService().ConsultaCEP("80020310", null!);
        Assert.Equal(("Curitiba", "Rua Marechal Deodoro"), (soap.Cidade, soap.End));
        // An unknown code comes back from the SOAP provider as a ValmelorException carrying the
        // service's own not-found text.
        var naoExiste = await Assert.ThrowsAnyAsync<ValmelorException>(() => new Correios_ViaWebService().ConsultaCEP("11111111", null!));
        Assert.Contains("CEP NAO ENCONTRADO", naoExiste.Message);
    }

    [Fact]
    public async Task WhatsApp_messages_go_out_through_the_three_providers()
    {
        var servico = new WhatsAppService();
        // The servers accept this user and key pair. The call below with another key shows a
        // rejected token ends in a ValmelorException.
        var ultra = new WhatsAppAuthentication { ApiUser = "instance1001", ApiKey = "ultra-token-1001" };
        // The phone is given formatted and without country code; the stored records expect digits
        // only with 55 in front, as the final assertion shows.
        await servico.SendMessage(new MessageTextRequestModel
        {
            Provider = ProviderWhatsAppEnum.UltraMsg, Authentication = ultra, PhoneNumber = "(41) 98888-7777", Message = "Pedido 5008 faturado",
        });
        await servico.SendImage(new MessageImageRequestModel
        {
            Provider = ProviderWhatsAppEnum.UltraMsg, Authentication = ultra, PhoneNumber = "41988887777",
            BodyBase64 = Convert.ToBase64String(new byte[] { 1, 2, 3 }), Caption = "Catálogo", FileName = "catalogo.png",
        });
        await Assert.ThrowsAnyAsync<ValmelorException>(() => servico.SendMessage(new MessageTextRequestModel
        {
            Provider = ProviderWhatsAppEnum.UltraMsg, PhoneNumber = "41988887777", Message = "x",
            Authentication = new WhatsAppAuthentication { ApiUser = "instance1001", ApiKey = "token-errado" },
        }));

        await servico.SendDocument(new MessageDocumentRequestModel
        {
            Provider = ProviderWhatsAppEnum.WhatsGW, PhoneNumber = "41977776666", FileName = "pedido.pdf", Caption = "Seu pedido",
            BodyBase64 = Convert.ToBase64String("%PDF-1.4"u8.ToArray()),
            Authentication = new WhatsAppAuthentication { ApiUser = "5541999990002", ApiKey = "whatsgw-key-2002" },
        });

        // This provider has no fixed host, so its address comes from ApiUrl: the local servers'
        // base address plus a path.
        var baileys = new WhatsAppAuthentication { ApiUrl = Servidor.Endereco() + "/baileys", ApiUser = "obsario", ApiKey = "baileys-key-3003" };
        // The session status is asked first, and Retorno.Active must come back true before a
        // message is sent through it.
        var status = await servico.StatusSession(new WhatsAppBaseRequest { Provider = ProviderWhatsAppEnum.BaileysApi, Authentication = baileys });
        Assert.True(status.Retorno!.Active);
        await servico.SendMessage(new MessageTextRequestModel
        {
            Provider = ProviderWhatsAppEnum.BaileysApi, Authentication = baileys, PhoneNumber = "41966665555", Message = "Olá pelo Baileys",
        });

        // One stored record per accepted send, in send order. The rejected call above left none,
        // so four are expected. Texto is used, or Arquivo where a record has no text.
        var enviadas = Dados.Todos("whatsapp-mensagem")
            .Select(m => (Jd.Str(m, "Provedor"), Jd.Str(m, "Para"), Jd.Str(m, "Tipo"), Jd.Str(m, "Texto") ?? Jd.Str(m, "Arquivo"))).ToList();
        Assert.Equal(new[]
        {
            ("UltraMsg", "5541988887777", "chat", "Pedido 5008 faturado"),
            ("UltraMsg", "5541988887777", "image", "imagem"),
            ("WhatsGW", "5541977776666", "document", "pedido.pdf"),
            ("Baileys", "5541966665555", "text", "Olá pelo Baileys"),
        }, enviadas);
    }

    [Fact]
    public async Task Dollar_rate_and_price_indices_come_from_BCB_and_IPEA()
    {
        // Ends on the last weekday before today, since the assertions below expect quotes only on
        // weekdays and one on the last day.
        var fim = DateTime.Today.AddDays(-1);
        while (fim.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) fim = fim.AddDays(-1);
        var inicio = fim.AddDays(-14);
        var dolar = await new BcbService().DolarComercial(inicio, fim);
        Assert.Equal("US$", dolar.Indice);
        Assert.Equal(fim, dolar.DataValor.Max(v => v.Data).Date); // the last day's quote (13:xx) is in
        // From a weekday back fourteen days to the same weekday spans eleven weekdays with both
        // ends, ten without the start; the lower bound of 8 leaves room for missing days.
        Assert.InRange(dolar.DataValor.Count, 8, 11);
        Assert.All(dolar.DataValor, v =>
        {
            // The upper bound is fim plus one day because quotes carry a time of day, so the last
            // quote is later than midnight of fim.
            Assert.InRange(v.Data, inicio, fim.AddDays(1));
            Assert.DoesNotContain(v.Data.DayOfWeek, new[] { DayOfWeek.Saturday, DayOfWeek.Sunday });
            Assert.InRange(v.Valor, 4m, 6m);
        });

        // A full year of a monthly series: twelve values, the first dated on the first day of its
        // first month.
        var igpm = await new IpeaService().IGPM(new DateTime(2023, 1, 1), new DateTime(2023, 12, 31));
        Assert.Equal("IGPM", igpm.Indice);
        Assert.Equal(12, igpm.DataValor.Count);
        Assert.Equal(0.21m, igpm.DataValor[0].Valor);
        Assert.Equal(new DateTime(2023, 1, 1), igpm.DataValor[0].Data);
        // Only a start date is given; six monthly values are expected back, in order.
        var ipca = await new IpeaService().IPCA(new DateTime(2024, 1, 1));
        Assert.Equal(new[] { 0.42m, 0.83m, 0.16m, 0.38m, 0.46m, 0.21m }, ipca.DataValor.Select(v => v.Valor));
    }

    [Fact]
    public async Task Cfop_table_is_read_from_the_Confaz_pages()
    {
        // The pages are fetched through the Confaz host, which the nested handler rewrites; the
        // argument passed is an empty string.
        var cfops = await new CfopImportadorService().ImportarCfops("");
        Assert.Contains(cfops, c => c.Codigo == 5102 && c.Descricao == "Venda de mercadoria adquirida ou recebida de terceiros");
        Assert.Contains(cfops, c => c.Codigo == 6108);
        Assert.DoesNotContain(cfops, c => c.Codigo % 100 == 0); // group headings (upper case) are left out
        Assert.Equal(17, cfops.Count);
    }

    [Fact]
    public async Task Ibpt_table_is_requested_waited_for_downloaded_and_read()
    {
        var ibpt = new IbptImportadorService();
        const string email = "fiscal@obsario.example", senha = "ibpt2024", cnpj = "11222333000181";
        // The current version label is read with the account; the same call with a wrong password
        // throws.
        Assert.Equal("24.2.A", await ibpt.GetVersaoAtual(email, senha));
        await Assert.ThrowsAnyAsync<ValmelorException>(() => ibpt.GetVersaoAtual(email, "senha-errada"));

        // The first request passes null! as the earlier order. Later calls pass back the last
        // returned order, so its status is polled instead of a new request being made.
        var pedido = await ibpt.SolicitarDownloadVersaoAtual(email, senha, cnpj, null!);
        Assert.Equal(Status_Solicitacao_enum.EM_PROCESSAMENTO, pedido.StatusSolicitacao);
        // Polls at most 20 times, 500 ms apart (about ten seconds), stopping once the file is
        // ready. The assertion after the loop fails if it never becomes ready.
        for (int i = 0; i < 20 && pedido.StatusSolicitacao != Status_Solicitacao_enum.DISPONIVEL_PARA_DOWNLOAD; i++)
        {
            await Task.Delay(500);
            pedido = await ibpt.SolicitarDownloadVersaoAtual(email, senha, cnpj, pedido);
        }
        Assert.Equal(Status_Solicitacao_enum.DISPONIVEL_PARA_DOWNLOAD, pedido.StatusSolicitacao);

        // The downloaded archive is read into one JSON text, which is then parsed here into rows.
        var json = await ibpt.ReadZipIbpts(await ibpt.DownloadVersaoAtual(pedido));
        var itens = JsonSerializer.Deserialize<List<IbptJsonModel>>(json)!;
        // Six rows for each of 27 states gives 162; the next line checks that all 27 states
        // appear.
        Assert.Equal(27 * 6, itens.Count);
        Assert.Equal(27, itens.Select(i => i.sigla_estado).Distinct().Count());
        var camisetaSP = itens.Single(i => i.codigo == "61091000" && i.sigla_estado == "SP");
        // Rates stay text with a comma as decimal separator, and each row carries the version
        // label.
        Assert.Equal(("13,45", "18,00", "24.2.A"), (camisetaSP.nacional_federal, camisetaSP.estadual, camisetaSP.versao));
    }

    [Fact]
    public async Task Crash_report_reaches_the_vendor_portal_found_through_IP_txt_or_servidor_ip()
    {
        // IP.txt in the program folder is used when present, so it is deleted first to reach the
        // other way of finding the address.
        var ipFile = Path.Combine(ProgramUtil.GetPathProgram(), "IP.txt");
        File.Delete(ipFile);
        // without IP.txt (and with the fixed addresses allowed) the address comes from the vendor's servidor.ip
        IpValmelor.UsarEnderecosFixos = true;
        try { Assert.Equal("127.0.0.1", await IpValmelor.GetIpValmelor()); }
        finally { IpValmelor.UsarEnderecosFixos = false; }

        // Now IP.txt names the local servers' base address, where the report must arrive.
        await File.WriteAllTextAsync(ipFile, Servidor.Endereco() + "\n");
        try
        {
            Exception erro;
            // Throwing sets the stack trace, which an exception that was only constructed would
            // lack.
            try { throw new InvalidOperationException("estoque negativo no pedido 77"); }
            catch (Exception e) { erro = e; }
            var dados = await ColetorExcecaoJaldaTo.GetDadosExcecao(erro);
            dados.Empresa.Cnpj = "11222333000181";
            dados.Empresa.Nome = "OBSARIO";
            // These three bytes go as the picture; the servers save them as a .jpg file named
            // after the stored failure's Id, read back below.
            await RegistraExcecao.EnviarValmelor(dados, new MemoryStream(new byte[] { 0xFF, 0xD8, 0xFF }));

            var falha = Assert.Single(Dados.Todos("portal-falha"));
            // The CNPJ is set as bare digits but stored formatted, and TamanhoImagem is the byte
            // count, 3.
            Assert.Equal(("11.222.333/0001-81", "OBSARIO", "3"), (Jd.Str(falha, "Cnpj"), Jd.Str(falha, "Empresa"), Jd.Str(falha, "TamanhoImagem")));
            Assert.Contains("estoque negativo no pedido 77", Jd.Serializar(falha));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, Dados.LerArquivo($"portal/falhas/{Jd.Str(falha, "Id")}.jpg"));
        }
        finally
        {
            File.Delete(ipFile);
        }
    }

    [Fact]
    public async Task Pc_information_is_registered_at_the_vendor_portal()
    {
        var ipFile = Path.Combine(ProgramUtil.GetPathProgram(), "IP.txt");
        // Host only: the library then uses port 81, which the nested handler's port-81 rule sends
        // to the local servers.
        await File.WriteAllTextAsync(ipFile, "127.0.0.1"); // the portal's usual form: host only, port 81
        var info = new PcInformation { IdPrograma = ProgramasEnum.Caronte, CnpjEmpresa = "11.222.333/0001-81", NomeEmpresa = "Obsario" };
        try
        {
            // Fills machine facts such as the computer name and .NET version, which the assertion
            // below reads back.
            ColetaPcInformation.PreencheInformations(info);
            await ColetaPcInformation.EnviarInformacoes(info);
            await ColetaPcInformation.EnviarInformacoes(info); // the same machine again: updated, not doubled
        }
        finally
        {
            File.Delete(ipFile);
        }

        var pc = Assert.Single(Dados.Todos("portal-pc"));
        Assert.Equal((info.NomeComputador, info.VersaoDotNet, "Obsario"),
            (Jd.Str(pc, "NomeComputador"), Jd.Str(pc, "VersaoDotNet"), Jd.Str(pc, "NomeEmpresa")));
    }
}
