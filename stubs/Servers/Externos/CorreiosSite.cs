// Stand-in for the Correios services that JaldaTo's CorreiosService providers call:
//   https://buscacepinter.correios.com.br/core/securimage/securimage_show.php  (captcha image + PHPSESSID cookie)
//   https://buscacepinter.correios.com.br/app/cep/carrega-cep.php             (form cep + captcha → JSON)
//   https://apps.correios.com.br/SigepMasterJPA/AtendeClienteService/AtendeCliente (SOAP consultaCEP)
// Route prefix: /correios-site. Addresses come from Dados/externos/correios-ceps.json.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml;
using Servers.Infra;

namespace Servers.Externos;

/// <summary>Captchas handed out, by session id; each answer can be checked once.</summary>
public class Captchas
{
    private const string Alfabeto = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private readonly ConcurrentDictionary<string, (string Texto, DateTime Expira)> Ativos = new();
    private readonly Random Aleatorio = new();

    public (string Sessao, string Texto, byte[] Png) Criar(string pSessao = null)
    {
        string sessao = string.IsNullOrEmpty(pSessao) ? Convert.ToHexString(RandomNumberGenerator.GetBytes(13)).ToLowerInvariant() : pSessao;
        string texto;
        byte[] png;
        lock (Aleatorio)
        {
            texto = new string(Enumerable.Range(0, 5).Select(_ => Alfabeto[Aleatorio.Next(Alfabeto.Length)]).ToArray());
            png = Imagem.Captcha(texto, Aleatorio);
        }
        Ativos[sessao] = (texto, DateTime.Now.AddMinutes(15));
        return (sessao, texto, png);
    }

    /// <summary>Checks the typed text; the captcha is spent either way, as securimage does.</summary>
    public bool Conferir(string pSessao, string pTexto)
    {
        if (string.IsNullOrEmpty(pSessao) || !Ativos.TryRemove(pSessao, out var c)) return false;
        return c.Expira > DateTime.Now && string.Equals(c.Texto, (pTexto ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The text shown in a session's captcha (for tests that play the person reading the image).</summary>
    public string TextoDaSessao(string pSessao) => Ativos.TryGetValue(pSessao ?? "", out var c) ? c.Texto : null;

    public static string SessaoDoCookie(string pCookie)
    {
        var m = Regex.Match(pCookie ?? "", @"PHPSESSID=([^;,\s]+)");
        return m.Success ? m.Groups[1].Value : null;
    }
}

public class CorreiosSite : ServicoExterno
{
    public override string Prefixo => "correios-site";
    public override string[] Hosts => new[] { "buscacepinter.correios.com.br", "apps.correios.com.br", "www2.correios.com.br" };
    public override string[] Raizes => new[] { "/core/securimage/", "/app/cep/", "/SigepMasterJPA/" };

    /// <summary>Addresses by CEP (digits), from Dados/externos/correios-ceps.json.</summary>
    public static List<JsonObject> Enderecos(Armazem a) =>
        (a.LerSemente("externos/correios-ceps.json") as JsonArray)?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();

    public static List<JsonObject> Pesquisar(Armazem a, string pTermo)
    {
        string digitos = new string((pTermo ?? "").Where(char.IsDigit).ToArray());
        var todos = Enderecos(a);
        if (digitos.Length == 8) return todos.Where(e => Jd.Str(e, "cep") == digitos).ToList();
        string termo = (pTermo ?? "").Trim();
        if (termo.Length < 3) return new List<JsonObject>();
        return todos.Where(e => (Jd.Str(e, "logradouroDNEC") + " " + Jd.Str(e, "bairro") + " " + Jd.Str(e, "localidade"))
            .Contains(termo, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    public override void Mapear(WebApplication app)
    {
        var g = Grupo(app);

        g.MapGet("/core/securimage/securimage_show.php", (HttpContext ctx, Captchas captchas) =>
        {
            var c = captchas.Criar(Captchas.SessaoDoCookie(ctx.Request.Headers.Cookie.ToString()));
            ctx.Response.Headers.Append("Set-Cookie", $"PHPSESSID={c.Sessao}; path=/");
            ctx.Response.Headers.CacheControl = "no-store";
            return Results.Bytes(c.Png, "image/png");
        });

        g.MapPost("/app/cep/carrega-cep.php", async (HttpContext ctx, Captchas captchas, Armazem armazem) =>
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            string termo = form?["endereco"].ToString();
            if (string.IsNullOrEmpty(termo)) termo = form?["cep"].ToString();
            string sessao = Captchas.SessaoDoCookie(ctx.Request.Headers.Cookie.ToString());
            if (!captchas.Conferir(sessao, form?["captcha"].ToString()))
                return Resposta(true, "Captcha inválido, digite novamente os caracteres da imagem.", new List<JsonObject>());
            var achados = Pesquisar(armazem, termo);
            return achados.Count == 0
                ? Resposta(true, "Dados não encontrado", achados)
                : Resposta(false, "DADOS ENCONTRADOS COM SUCESSO.", achados);
        });

        g.MapPost("/SigepMasterJPA/AtendeClienteService/AtendeCliente", async (HttpContext ctx, Armazem armazem) =>
        {
            string xml = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            string cep = "";
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(xml);
                cep = doc.SelectSingleNode("//*[local-name()='cep']")?.InnerText ?? "";
            }
            catch (XmlException) { return Soap(Falha("Requisição SOAP inválida"), 500); }
            cep = new string(cep.Where(char.IsDigit).ToArray());
            if (cep.Length != 8) return Soap(Falha("CEP INVÁLIDO"), 500);
            var e = Pesquisar(armazem, cep).FirstOrDefault();
            if (e == null) return Soap(Falha("CEP NAO ENCONTRADO"), 500);
            var (rua, compl) = SepararComplemento(Jd.Str(e, "logradouroDNEC") ?? "");
            string corpo = "<ns2:consultaCEPResponse xmlns:ns2=\"http://cliente.bean.master.sigep.bsb.correios.com.br/\"><return>" +
                           $"<bairro>{H(Jd.Str(e, "bairro"))}</bairro><cep>{cep}</cep><cidade>{H(Jd.Str(e, "localidade"))}</cidade>" +
                           $"<complemento2>{H(compl)}</complemento2><end>{H(rua)}</end><uf>{H(Jd.Str(e, "uf"))}</uf>" +
                           "</return></ns2:consultaCEPResponse>";
            return Soap(corpo, 200);
        });
    }

    private static IResult Resposta(bool pErro, string pMensagem, List<JsonObject> pDados)
    {
        var dados = new JsonArray();
        foreach (var e in pDados)
        {
            var d = Jd.Clone(e);
            d["logradouroTexto"] = "";
            d["tipoCep"] = "2";
            d["situacao"] = "";
            dados.Add(d);
        }
        var o = new JsonObject { ["erro"] = pErro, ["mensagem"] = pMensagem, ["total"] = pDados.Count, ["dados"] = dados };
        return Texto(Jd.Serializar(o), 200, "application/json; charset=utf-8");
    }

    private static string Falha(string pMensagem) =>
        $"<soap:Fault><faultcode>soap:Server</faultcode><faultstring>{H(pMensagem)}</faultstring></soap:Fault>";

    private static IResult Soap(string pCorpo, int pStatus) =>
        Texto("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + pCorpo + "</soap:Body></soap:Envelope>",
            pStatus, "text/xml; charset=utf-8");

    /// <summary>"Rua X - até 610 - lado par" → ("Rua X", "até 610 - lado par"), as the Correios answer is read.</summary>
    public static (string Rua, string Complemento) SepararComplemento(string pLogradouro)
    {
        int i = pLogradouro.IndexOf(" - ", StringComparison.Ordinal);
        if (i < 0) return (pLogradouro.Trim(), "");
        return (pLogradouro[..i].Trim(), pLogradouro[(i + 3)..].Trim());
    }
}
