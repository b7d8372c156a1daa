// Stand-in for IBPT's "De Olho no Imposto" site that JaldaTo's IbptImportadorService uses:
//   GET  Site/Entrar                      login form with __RequestVerificationToken (+ its cookie)
//   POST Usuario/Login                    Email, Senha → 302 + auth cookie
//   GET  Empresa                          "Última versão disponível: <strong>versão</strong>"
//   GET  TabelaAliquota/Historico?cnpj=   requests: "Em processamento" or a "Download" link
//   GET/POST TabelaAliquota/Solicitar?cnpj= (FinalidadeArquivo, Estados...) → a new request
//   GET  TabelaAliquota/Download/{id}     ZIP with TabelaIBPTax{UF}{versão}.csv per state
// Route prefix: /ibpt. Accounts, version and tax items from Dados/externos/ibpt.json.
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Servers.Infra;

namespace Servers.Externos;

public class Ibpt : ServicoExterno
{
    public override string Prefixo => "ibpt";
    public override string[] Hosts => new[] { "deolhonoimposto.ibpt.org.br" };
    public override string[] Raizes => new[] { "/Site/Entrar", "/Usuario/Login", "/Empresa", "/TabelaAliquota/" };

    private class Solicitacao
    {
        public string Id = "", Cnpj = "", Versao = "", Finalidade = "";
        public List<string> Estados = new();
        public DateTime Criada, Pronta;
    }

    private readonly ConcurrentDictionary<string, string> Tokens = new();   // form token → cookie token
    private readonly ConcurrentDictionary<string, string> Logados = new();  // auth cookie → e-mail
    private readonly ConcurrentDictionary<string, Solicitacao> Solicitacoes = new();
    private const string CookieToken = "__RequestVerificationToken", CookieAuth = ".AspNet.ApplicationCookie";

    private static string Aleatorio() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    private static string Cookie(HttpContext ctx, string pNome)
    {
        var m = Regex.Match(ctx.Request.Headers.Cookie.ToString(), Regex.Escape(pNome) + @"=([^;,\s]+)");
        return m.Success ? m.Groups[1].Value : null;
    }

    private string FormToken(HttpContext ctx)
    {
        string cookie = Cookie(ctx, CookieToken);
        if (cookie == null)
        {
            cookie = Aleatorio();
            ctx.Response.Headers.Append("Set-Cookie", $"{CookieToken}={cookie}; path=/; HttpOnly");
        }
        string form = Aleatorio();
        Tokens[form] = cookie;
        return form;
    }

    /// <summary>
    /// Each form token is removed from Tokens when it is checked, so a token pair passes only once
    /// here. ASP.NET's own antiforgery check keeps no such record, so there a matching cookie and
    /// form token pair passes again on a later post.
    /// </summary>
    private bool TokenValido(HttpContext ctx, string pForm) =>
        pForm != null && Tokens.TryRemove(pForm, out string cookie) && cookie == Cookie(ctx, CookieToken);

    private string Usuario(HttpContext ctx) => Cookie(ctx, CookieAuth) is string c && Logados.TryGetValue(c, out string e) ? e : null;

    private static JsonObject Dados(Armazem a) => a.LerSemente("externos/ibpt.json") as JsonObject ?? new JsonObject();

    private static JsonObject Conta(Armazem a, string pEmail) =>
        (Jd.Get(Dados(a), "Usuarios") as JsonArray)?.OfType<JsonObject>()
        .FirstOrDefault(u => string.Equals(Jd.Str(u, "Email"), pEmail, StringComparison.OrdinalIgnoreCase));

    private static IResult Redirecionar(string pDestino) => Results.Text("", "text/html", null, 302).ComCabecalho("Location", pDestino);

    private static string Pagina(string pTitulo, string pCorpo) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{pTitulo} - De Olho no Imposto</title></head><body>{pCorpo}</body></html>";

    public override void Mapear(WebApplication app)
    {
        var g = Grupo(app);

        g.MapGet("/Site/Entrar", (HttpContext ctx) => Html(Pagina("Entrar",
            "<form method=\"post\" action=\"Usuario/Login\">" +
            $"<input name=\"__RequestVerificationToken\" type=\"hidden\" value=\"{FormToken(ctx)}\" />" +
            "<input name=\"Email\" type=\"email\" /><input name=\"Senha\" type=\"password\" /><button>Entrar</button></form>")));

        g.MapPost("/Usuario/Login", async (HttpContext ctx, Armazem a) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            if (!TokenValido(ctx, form[CookieToken].ToString()))
                return Html(Pagina("Erro", "<p>Token de verificação inválido. Recarregue a página de entrada.</p>"), 400);
            var conta = Conta(a, form["Email"].ToString());
            if (conta == null || !Sessoes.Confere(form["Senha"].ToString(), Jd.Str(conta, "SenhaHash")))
                return Html(Pagina("Entrar", "<p class=\"erro\">E-mail ou senha inválidos.</p>" +
                                             $"<input name=\"__RequestVerificationToken\" type=\"hidden\" value=\"{FormToken(ctx)}\" />"));
            string sessao = Aleatorio();
            Logados[sessao] = Jd.Str(conta, "Email");
            ctx.Response.Headers.Append("Set-Cookie", $"{CookieAuth}={sessao}; path=/; HttpOnly");
            return Redirecionar("Empresa");
        });

        g.MapGet("/Empresa", (HttpContext ctx, Armazem a) =>
        {
            string email = Usuario(ctx);
            if (email == null) return Redirecionar("Site/Entrar");
            var conta = Conta(a, email);
            var sb = new StringBuilder($"<h2>Empresas de {H(email)}</h2><p>Última versão disponível: <strong>{H(Jd.Str(Dados(a), "Versao"))}</strong></p><ul>");
            foreach (var c in (Jd.Get(conta, "Cnpjs") as JsonArray)?.Select(Jd.Texto) ?? Enumerable.Empty<string>())
                sb.Append($"<li>{H(c)} <a href=\"TabelaAliquota/Historico?cnpj={H(c)}\">Histórico</a></li>");
            return Html(Pagina("Empresas", sb + "</ul>"));
        });

        g.MapGet("/TabelaAliquota/Historico", (string cnpj, HttpContext ctx, Armazem a) =>
        {
            var erro = Autorizar(ctx, a, cnpj);
            if (erro != null) return erro;
            var sb = new StringBuilder("<table class=\"table\"><thead><tr><th>Data</th><th>Versão</th><th>Situação</th></tr></thead><tbody>");
            foreach (var s in Solicitacoes.Values.Where(s => s.Cnpj == Digitos(cnpj)).OrderByDescending(s => s.Criada))
            {
                string situacao = DateTime.Now >= s.Pronta
                    ? $"<a href=\"TabelaAliquota/Download/{s.Id}\">Download</a>"
                    : "Em processamento";
                sb.Append($"<tr><td>{s.Criada:dd/MM/yyyy HH:mm}</td><td>{H(s.Versao)}</td><td>{situacao}</td></tr>");
            }
            return Html(Pagina("Histórico", sb + "</tbody></table>"));
        });

        g.MapGet("/TabelaAliquota/Solicitar", (string cnpj, HttpContext ctx, Armazem a) =>
        {
            var erro = Autorizar(ctx, a, cnpj);
            if (erro != null) return erro;
            var estados = string.Concat(((Jd.Get(Dados(a), "Estadual") as JsonObject)?.Select(kv => kv.Key) ?? Enumerable.Empty<string>())
                .Select(uf => $"<label><input type=\"checkbox\" name=\"Estados\" value=\"{uf}\" />{uf}</label>"));
            return Html(Pagina("Solicitar", $"<form method=\"post\" action=\"TabelaAliquota/Solicitar?cnpj={H(cnpj)}\">" +
                                            $"<input name=\"__RequestVerificationToken\" type=\"hidden\" value=\"{FormToken(ctx)}\" />" +
                                            "<select name=\"FinalidadeArquivo\"><option>Tabela</option></select>" + estados + "</form>"));
        });

        g.MapPost("/TabelaAliquota/Solicitar", async (string cnpj, HttpContext ctx, Armazem a) =>
        {
            var erro = Autorizar(ctx, a, cnpj);
            if (erro != null) return erro;
            var form = await ctx.Request.ReadFormAsync();
            if (!TokenValido(ctx, form[CookieToken].ToString()))
                return Html(Pagina("Erro", "<p>Token de verificação inválido.</p>"), 400);
            var validos = (Jd.Get(Dados(a), "Estadual") as JsonObject)?.Select(kv => kv.Key).ToHashSet() ?? new HashSet<string>();
            var estados = form["Estados"].Where(e => e != null && validos.Contains(e)).Distinct().ToList();
            if (estados.Count == 0) return Html(Pagina("Solicitar", "<p class=\"erro\">Selecione ao menos um estado.</p>"), 400);
            var s = new Solicitacao
            {
                Id = Aleatorio(), Cnpj = Digitos(cnpj), Versao = Jd.Str(Dados(a), "Versao"), Finalidade = form["FinalidadeArquivo"].ToString(),
                Estados = estados, Criada = DateTime.Now,
                Pronta = DateTime.Now.AddSeconds((double)Jd.Dec(Dados(a), "SegundosProcessamento", 2)),
            };
            Solicitacoes[s.Id] = s;
            return Redirecionar($"TabelaAliquota/Historico?cnpj={s.Cnpj}");
        });

        g.MapGet("/TabelaAliquota/Download/{id}", (string id, Armazem a) =>
        {
            if (!Solicitacoes.TryGetValue(id, out var s)) return Html(Pagina("Erro", "<p>Arquivo não encontrado.</p>"), 404);
            if (DateTime.Now < s.Pronta) return Html(Pagina("Erro", "<p>Arquivo em processamento.</p>"), 409);
            return Results.File(Zip(Dados(a), s), "application/zip", $"IBPT_{s.Cnpj}_{s.Versao}.zip");
        });
    }

    private IResult Autorizar(HttpContext ctx, Armazem a, string pCnpj)
    {
        string email = Usuario(ctx);
        if (email == null) return Redirecionar("Site/Entrar");
        var cnpjs = (Jd.Get(Conta(a, email), "Cnpjs") as JsonArray)?.Select(x => Digitos(Jd.Texto(x))) ?? Enumerable.Empty<string>();
        if (!cnpjs.Contains(Digitos(pCnpj))) return Html(Pagina("Erro", $"<p>A empresa {H(pCnpj)} não pertence a este usuário.</p>"), 403);
        return null;
    }

    private static string Digitos(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

    private static string Dia(string s) => Jd.Data(s) is DateTime d ? d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : s;

    private static byte[] Zip(JsonObject d, Solicitacao s)
    {
        var ci = CultureInfo.GetCultureInfo("pt-BR");
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            foreach (string uf in s.Estados)
            {
                var entrada = zip.CreateEntry($"TabelaIBPTax{uf}{s.Versao}.csv");
                using var w = new StreamWriter(entrada.Open(), new UTF8Encoding(false));
                w.WriteLine("codigo;ex;tipo;descricao;nacionalfederal;importadosfederal;estadual;municipal;vigenciainicio;vigenciafim;chave;versao;fonte");
                // Every item in a state's CSV gets this one estadual rate, read from
                // Estadual.{UF}. The per-state tables IBPT publishes give each item its own
                // estadual rate.
                decimal estadual = Jd.Dec(d, "Estadual." + uf);
                foreach (var item in (Jd.Get(d, "Itens") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    w.WriteLine(string.Join(";",
                        Jd.Str(item, "codigo"), Jd.Str(item, "ex") ?? "", Jd.Str(item, "tipo") ?? "0", Jd.Str(item, "descricao"),
                        Jd.Dec(item, "nacionalfederal").ToString("0.00", ci), Jd.Dec(item, "importadosfederal").ToString("0.00", ci),
                        estadual.ToString("0.00", ci), Jd.Dec(item, "municipal").ToString("0.00", ci),
                        Dia(Jd.Str(d, "VigenciaInicio")), Dia(Jd.Str(d, "VigenciaFim")), Jd.Str(d, "Chave"), s.Versao, Jd.Str(d, "Fonte")));
            }
        }
        return ms.ToArray();
    }
}

public static class ResultadoExtensao
{
    /// <summary>Adds a response header to a result.</summary>
    public static IResult ComCabecalho(this IResult r, string pNome, string pValor) => new ComCabecalhoResult(r, pNome, pValor);

    private sealed class ComCabecalhoResult : IResult
    {
        private readonly IResult Interno; private readonly string Nome, Valor;
        public ComCabecalhoResult(IResult r, string n, string v) { Interno = r; Nome = n; Valor = v; }
        public Task ExecuteAsync(HttpContext ctx) { ctx.Response.Headers[Nome] = Valor; return Interno.ExecuteAsync(ctx); }
    }
}
