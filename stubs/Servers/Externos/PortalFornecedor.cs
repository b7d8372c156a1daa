// Stand-in for the software vendor's services that JaldaTo calls:
//   https://www.fornecedor-sistemas.example/servidor.ip  → the vendor portal's address (IpValmelor)
//   http://{ip}:81/portalcliente/webcontrole.asmx/RegistraFalhaPrograma  (multipart: pImagem, pChaveValidacao, pExcecao)
//   http://{ip}:81/portalcliente/webcontrole.asmx/RegistraPcInfo         (JSON {"listaPcInformations": [...]})
// Route prefix: /fornecedor. What is received is stored (collections portal-falha, portal-pc).
using System.Text;
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Externos;

public class PortalFornecedor : ServicoExterno
{
    public override string Prefixo => "fornecedor";
    public override string[] Hosts => new[] { "www.fornecedor-sistemas.example", "fornecedor-sistemas.example", "fornecedor-adm.example" };
    public override string[] Raizes => new[] { "/portalcliente/", "/servidor.ip" };

    public override void Mapear(WebApplication app)
    {
        var g = Grupo(app);

        // The address that IpValmelor puts in front of ":81"; config.json "IpPortalFornecedor".
        g.MapGet("/servidor.ip", (Armazem a) => Texto(Jd.Str(a.Config.Dados, "IpPortalFornecedor") ?? "127.0.0.1"));

        g.MapPost("/portalcliente/webcontrole.asmx/RegistraFalhaPrograma", async (HttpContext ctx, Armazem a) =>
        {
            if (!ctx.Request.HasFormContentType) return Asmx("Requisição inválida: esperado multipart/form-data.", 500);
            var form = await ctx.Request.ReadFormAsync();
            string chave64 = form["pChaveValidacao"].ToString();
            string json = form["pExcecao"].ToString();
            if (string.IsNullOrEmpty(json) && form.Files["pExcecao"] is IFormFile fj)
                json = await new StreamReader(fj.OpenReadStream()).ReadToEndAsync();
            if (string.IsNullOrEmpty(chave64)) return Asmx("Parâmetro pChaveValidacao ausente.", 500);
            string[] chave;
            try { chave = Encoding.UTF8.GetString(Convert.FromBase64String(chave64)).Split('^'); }
            catch (FormatException) { return Asmx("Chave de validação inválida (base64).", 500); }
            if (chave.Length < 9) return Asmx($"Chave de validação inválida: {chave.Length} campos, esperados 9.", 500);
            JsonObject dados;
            try { dados = Jd.Obj(json); }
            catch (System.Text.Json.JsonException ex) { return Asmx("pExcecao não é um JSON válido: " + ex.Message, 500); }
            if (dados == null) return Asmx("Parâmetro pExcecao ausente.", 500);

            byte[] imagem = Array.Empty<byte>();
            if (form.Files["pImagem"] is IFormFile fi)
            {
                using var ms = new MemoryStream();
                await fi.CopyToAsync(ms);
                imagem = ms.ToArray();
            }
            var registro = a.Gravar("portal-falha", new JsonObject
            {
                ["DataRecebimento"] = Jd.Agora(),
                ["Cnpj"] = chave[0], ["IpExterno"] = chave[1], ["UsuarioSO"] = chave[2], ["Empresa"] = chave[3],
                ["IdPrograma"] = chave[4], ["VersaoPrograma"] = chave[5], ["DataPrograma"] = chave[6], ["Area"] = chave[7],
                ["NumeroLicencas"] = chave[8],
                ["Mensagem"] = Jd.Str(dados, "Exception.Message") ?? "",
                ["TipoExcecao"] = Jd.Str(dados, "Exception.ExceptionType") ?? "",
                ["TamanhoImagem"] = imagem.Length,
                ["DadosExcecao"] = dados,
            });
            if (imagem.Length > 0) a.GravarArquivo($"portal/falhas/{Jd.Str(registro, "Id")}.jpg", imagem);
            return Asmx(Jd.Str(registro, "Id"));
        });

        g.MapPost("/portalcliente/webcontrole.asmx/RegistraPcInfo", async (HttpContext ctx, Armazem a) =>
        {
            string json = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            JsonObject corpo;
            try { corpo = Jd.Obj(json); }
            catch (System.Text.Json.JsonException ex) { return AsmxJson(null, "JSON inválido: " + ex.Message); }
            if (Jd.Get(corpo, "listaPcInformations") is not JsonArray lista)
                return AsmxJson(null, "Parâmetro listaPcInformations ausente.");
            int n = 0;
            foreach (var info in lista.OfType<JsonObject>())
            {
                string cnpj = Jd.Str(info, "CnpjEmpresa"), mac = Jd.Str(info, "Mac"), maquina = Jd.Str(info, "NomeComputador");
                var atual = a.Todos("portal-pc").FirstOrDefault(p => Jd.Str(p, "CnpjEmpresa") == cnpj && Jd.Str(p, "Mac") == mac && Jd.Str(p, "NomeComputador") == maquina);
                var doc = Jd.Clone(info);
                Jd.Set(doc, "Id", Jd.Str(atual, "Id"));
                doc["DataRecebimento"] = Jd.Agora();
                a.Gravar("portal-pc", doc);
                n++;
            }
            return AsmxJson(n, null);
        });
    }

    /// <summary>An ASMX answer (XML string), or the plain-text error an ASMX service gives with status 500.</summary>
    private static IResult Asmx(string pValor, int pStatus = 200) =>
        pStatus == 200
            ? Texto($"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<string xmlns=\"http://tempuri.org/\">{H(pValor)}</string>", 200, "text/xml; charset=utf-8")
            : Texto("System.InvalidOperationException: " + pValor, pStatus);

    /// <summary>
    /// ASP.NET's JSON error for a script service also carries a StackTrace field next to Message
    /// and ExceptionType. This stub leaves that field out.
    /// </summary>
    private static IResult AsmxJson(int? pValor, string pErro) =>
        pErro == null
            ? Texto(Jd.Serializar(new JsonObject { ["d"] = pValor }), 200, "application/json; charset=utf-8")
            : Texto(Jd.Serializar(new JsonObject { ["Message"] = pErro, ["ExceptionType"] = "System.InvalidOperationException" }), 500, "application/json; charset=utf-8");
}
