// Stand-in for the company's API: the CEP lookup that the app's client page calls. The API asks the Correios
// site (the stand-in in Externos/CorreiosSite.cs) on the app's behalf: a CEP it already knows is answered at
// once; otherwise it answers with CAPTCHA_REQUIRED (the Correios captcha and its session cookie) and the app
// sends the typed text back to correios/consulta-cep-captcha.
using System.Text.Json.Nodes;
using Servers.Externos;
using Servers.Infra;

namespace Servers.Api;

public static class ApiCorreios
{
    public static void Mapear(WebApplication app)
    {
        var g = app.Protegido();

        g.MapGet("/correios/consulta-cep", (string pCep, Armazem a, Saida s, Captchas captchas) =>
        {
            string cep = ApiCadastros.Digitos(pCep);
            if (cep.Length != 8) return Erro.Http(400, $"CEP {pCep} inválido: informe os 8 dígitos.");
            var conhecido = a.Buscar("cep-consultado", cep);
            if (conhecido != null) return s.Json(conhecido, "cep-consultado");
            return Erro.Http(400, "Captcha necessário!", new JsonObject { ["CAPTCHA_REQUIRED"] = s.Preparar(NovoCaptcha(captchas)) });
        });

        g.MapGet("/correios/reload-captcha", (Saida s, Captchas captchas) => s.Json(NovoCaptcha(captchas)));

        g.MapPut("/correios/consulta-cep-captcha", async (string pCep, HttpContext ctx, Armazem a, Saida s, Captchas captchas) =>
        {
            string cep = ApiCadastros.Digitos(pCep);
            if (cep.Length != 8) return Erro.Http(400, $"CEP {pCep} inválido: informe os 8 dígitos.");
            var captcha = await ApiLogin.Corpo(ctx);
            string cookie = string.Join("; ", (Jd.Get(captcha, "Headers.Cookie") as JsonArray)?.Select(Jd.Texto) ?? Enumerable.Empty<string>());
            string sessao = Captchas.SessaoDoCookie(cookie);
            if (!captchas.Conferir(sessao, Jd.Str(captcha, "Captcha")))
                return Erro.Http(400, "Captcha incorreto, digite novamente os caracteres da imagem.",
                    new JsonObject { ["CAPTCHA_REQUIRED"] = s.Preparar(NovoCaptcha(captchas)) });
            var achado = CorreiosSite.Pesquisar(a, cep).FirstOrDefault();
            if (achado == null) return Erro.NaoEncontrado($"CEP {cep} não encontrado nos Correios.");
            var (rua, complemento) = CorreiosSite.SepararComplemento(Jd.Str(achado, "logradouroDNEC") ?? "");
            var endereco = new JsonObject
            {
                ["Id"] = cep,
                ["Bairro"] = Jd.Str(achado, "bairro") ?? "",
                ["Cep"] = cep,
                ["Cidade"] = Jd.Str(achado, "localidade") ?? "",
                ["Complemento2"] = complemento,
                ["End"] = rua,
                ["Uf"] = Jd.Str(achado, "uf") ?? "",
            };
            return s.Json(a.Gravar("cep-consultado", endereco), "cep-consultado");
        });
    }

    /// <summary>JaldaTo's CaptchaModel: Type SECURIMAGE (0), Key = the PNG in base64, Headers.Cookie = the session.</summary>
    public static JsonObject NovoCaptcha(Captchas captchas)
    {
        var c = captchas.Criar();
        return new JsonObject
        {
            ["Type"] = 0,
            ["Key"] = Convert.ToBase64String(c.Png),
            ["Captcha"] = null,
            ["Headers"] = new JsonObject { ["Cookie"] = new JsonArray($"PHPSESSID={c.Sessao}; path=/") },
        };
    }
}
