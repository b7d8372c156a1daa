// Stand-in for the company's API: file downloads (download/{arquivo}, download/imagem/{arquivo}?width= drawn
// at the asked width from Dados/imagens.json), the app update (versao-disponivel, baixar-atualizacao, buscar-md5
// from Dados/apk/), the exception upload (manutencao/excecao/multpart) and the database backup upload (manutencao/backup).
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Api;

public static class ApiArquivos
{
    public static void Mapear(WebApplication app)
    {
        var g = app.Protegido();

        g.MapGet("/download/imagem/{arquivo}", (string arquivo, int? width, Armazem a) => Imagem(a, arquivo, width ?? 800));

        g.MapGet("/download/{**arquivo}", (string arquivo, Armazem a) =>
        {
            string caminho = Seguro(Path.Combine(a.PastaSementes, "arquivos"), arquivo);
            if (caminho != null && File.Exists(caminho)) return Results.File(File.ReadAllBytes(caminho), Tipo(arquivo));
            return Imagem(a, arquivo, 640);
        });

        app.MapGet("/mobile/versao-disponivel/{pacote}", (string pacote, Armazem a) =>
        {
            var v = Versao(a, pacote);
            if (v == null) return Erro.NaoEncontrado($"Nenhuma versão disponível para o pacote {pacote}.");
            return Results.Json(new { VersionCode = (int)Jd.Dec(v, "VersionCode"), VersionName = Jd.Str(v, "VersionName") });
        });

        app.MapGet("/mobile/baixar-atualizacao/{pacote}", (string pacote, Armazem a) =>
        {
            var bytes = Apk(a, pacote, out var v);
            if (bytes == null) return Erro.NaoEncontrado($"Nenhuma versão disponível para o pacote {pacote}.");
            return Results.File(bytes, "application/vnd.android.package-archive", $"{pacote}_{Jd.Str(v, "VersionCode")}.apk");
        });

        app.MapGet("/mobile/buscar-md5/{pacote}", (string pacote, Armazem a) =>
        {
            var bytes = Apk(a, pacote, out _);
            if (bytes == null) return Erro.NaoEncontrado($"Nenhuma versão disponível para o pacote {pacote}.");
            return Results.Text(Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(), "text/plain");
        });

        // Exceptions may be reported before any login: a token is used when present, not required.
        app.MapPost("/manutencao/excecao/multpart", async (HttpContext ctx, Armazem a, Saida s, Sessoes sessoes) =>
        {
            if (!ctx.Request.HasFormContentType) return Erro.Http(400, "Esperado multipart/form-data com pExcecao e pImagem.");
            var form = await ctx.Request.ReadFormAsync();
            string json = form["pExcecao"].ToString();
            if (string.IsNullOrEmpty(json) && form.Files["pExcecao"] is IFormFile fe)
                json = await new StreamReader(fe.OpenReadStream()).ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(json)) return Erro.Http(400, "Parte pExcecao ausente.");
            byte[] imagem = null;
            if (form.Files["pImagem"] is IFormFile fi && fi.Length > 0)
            {
                using var ms = new MemoryStream();
                await fi.CopyToAsync(ms);
                imagem = ms.ToArray();
            }
            return Excecao(ctx, a, s, sessoes, json, imagem);
        });

        app.MapPost("/manutencao/excecao", async (HttpContext ctx, Armazem a, Saida s, Sessoes sessoes) =>
        {
            string json = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(json)) return Erro.Http(400, "Corpo vazio: esperado o registro da exceção em JSON.");
            return Excecao(ctx, a, s, sessoes, json, null);
        });

        g.MapPost("/manutencao/backup", async (HttpContext ctx, Armazem a) =>
        {
            if (!ctx.Request.HasFormContentType) return Erro.Http(400, "Esperado multipart/form-data com o arquivo do banco de dados (campo file).");
            var form = await ctx.Request.ReadFormAsync();
            if (form.Files.Count == 0) return Erro.Http(400, "Nenhum arquivo recebido.");
            var sessao = ctx.Sessao();
            var recebidos = new JsonArray();
            foreach (var f in form.Files)
            {
                using var ms = new MemoryStream();
                await f.CopyToAsync(ms);
                byte[] bytes = ms.ToArray();
                string nome = Path.GetFileName(f.FileName ?? f.Name);
                string destino = $"backups/{sessao.Area}/{sessao.Login}/{DateTime.Now:yyyyMMdd_HHmmss}_{nome}";
                a.GravarArquivo(destino, bytes);
                var registro = a.Gravar("backup", new JsonObject
                {
                    ["Arquivo"] = destino, ["Nome"] = nome, ["TamanhoBytes"] = bytes.Length,
                    ["Md5"] = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(),
                    ["SQLite"] = bytes.Length >= 16 && System.Text.Encoding.ASCII.GetString(bytes, 0, 15) == "SQLite format 3",
                    ["Login"] = sessao.Login, ["Id_Usuario"] = sessao.IdUsuario, ["Area"] = sessao.Area,
                });
                recebidos.Add(registro.DeepClone());
            }
            return Results.Text(Jd.Serializar(recebidos), "application/json; charset=utf-8");
        });
    }

    private static IResult Excecao(HttpContext ctx, Armazem a, Saida s, Sessoes sessoes, string pJson, byte[] pImagem)
    {
        JsonObject registro;
        try { registro = Jd.Obj(pJson); }
        catch (System.Text.Json.JsonException ex) { return Erro.Http(400, "pExcecao não é um JSON válido: " + ex.Message); }
        if (registro == null) return Erro.Http(400, "pExcecao não é um objeto JSON.");
        var sessao = sessoes.Validar(Sessoes.TokenDaRequisicao(ctx.Request));
        string idLocal = Jd.Str(registro, "Id");
        var doc = new JsonObject
        {
            ["IdOrigem"] = idLocal,
            ["DateCreated"] = Jd.Agora(),
            ["Ativo"] = true,
            ["EnviadoValmelor"] = Jd.Bool(registro, "EnviadoValmelor"),
            ["Mensagem"] = Jd.Str(registro, "DadosExcecao.Exception.Message") ?? Jd.Str(registro, "DadosExcecao.ExcecaoJson") ?? "",
            ["Tipo"] = Jd.Str(registro, "DadosExcecao.Exception.ExceptionType") ?? "",
            ["Login"] = sessao?.Login ?? Jd.Str(registro, "DadosExcecao.Empresa.Usuario") ?? "",
            ["Area"] = sessao?.Area ?? Jd.Str(registro, "DadosExcecao.Empresa.Area") ?? "",
            ["DadosExcecao"] = Jd.Get(registro, "DadosExcecao")?.DeepClone(),
        };
        if (pImagem != null)
        {
            string arquivo = $"excecoes/{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid():N}.jpg";
            a.GravarArquivo(arquivo, pImagem);
            doc["Imagem"] = arquivo;
            doc["TamanhoImagem"] = pImagem.Length;
        }
        var gravado = a.Gravar("excecao", doc);
        return s.Json(gravado, "excecao");
    }

    private static IResult Imagem(Armazem a, string pArquivo, int pLargura)
    {
        var def = Jd.Prop(a.LerSemente("imagens.json"), pArquivo);
        if (def == null)
        {
            string caminho = Seguro(Path.Combine(a.PastaSementes, "arquivos"), pArquivo);
            if (caminho != null && File.Exists(caminho)) return Results.File(File.ReadAllBytes(caminho), Tipo(pArquivo));
            return Erro.Http(400, $"Arquivo {pArquivo} não encontrado no servidor.");
        }
        return Results.File(Infra.Imagem.Figura(Jd.Str(def, "Cor"), Jd.Str(def, "Texto") ?? pArquivo, pLargura), "image/png");
    }

    private static string Seguro(string pPasta, string pArquivo)
    {
        string caminho = Path.GetFullPath(Path.Combine(pPasta, pArquivo ?? ""));
        return caminho.StartsWith(Path.GetFullPath(pPasta) + Path.DirectorySeparatorChar) ? caminho : null;
    }

    private static string Tipo(string pArquivo) => Path.GetExtension(pArquivo).ToLowerInvariant() switch
    {
        ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".pdf" => "application/pdf", ".html" => "text/html",
        ".json" => "application/json", ".txt" => "text/plain", _ => "application/octet-stream",
    };

    private static JsonObject Versao(Armazem a, string pPacote) =>
        (a.LerSemente("apk/versoes.json") as JsonArray)?.OfType<JsonObject>()
        .Where(v => (Jd.Get(v, "Pacote") is JsonArray pacotes ? pacotes.Select(Jd.Texto) : new[] { Jd.Str(v, "Pacote") })
            .Any(x => string.Equals(x, pPacote, StringComparison.OrdinalIgnoreCase)))
        .OrderByDescending(v => Jd.Dec(v, "VersionCode")).FirstOrDefault();

    private static byte[] Apk(Armazem a, string pPacote, out JsonObject v)
    {
        v = Versao(a, pPacote);
        if (v == null) return null;
        string caminho = Seguro(Path.Combine(a.PastaSementes, "apk"), Jd.Str(v, "Arquivo"));
        return caminho != null && File.Exists(caminho) ? File.ReadAllBytes(caminho) : null;
    }
}
