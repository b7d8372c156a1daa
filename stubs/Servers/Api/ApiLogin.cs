// Stand-in for the company's API: handshake, areas, login (password check, bearer token), the ADMIN's
// list of representatives, and the device register (BuscarAparelhoPeloID, AtualizarDeviceInfo, VerificaSeLiberado).
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Api;

public static class ApiLogin
{
    public static async Task<JsonObject> Corpo(HttpContext ctx)
    {
        using var r = new StreamReader(ctx.Request.Body);
        string texto = await r.ReadToEndAsync();
        try { return Jd.Obj(texto); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    public static void Mapear(WebApplication app)
    {
        app.MapGet("/home/handshake", (Armazem a) => Results.Json(new
        {
            Status = "OK",
            Servidor = "ObsaRio API (stand-in)",
            Empresa = Jd.Str(a.Todos("empresa").FirstOrDefault(), "Nome"),
            DataHora = Jd.Agora(),
        }));

        app.MapGet("/login/areas", (Armazem a, Saida s) =>
        {
            var lista = new JsonArray();
            foreach (var area in a.Todos("area").Where(x => Jd.Bool(x, "Ativo", true)))
                lista.Add(new JsonObject { ["Area"] = Jd.Str(area, "Area"), ["Descricao"] = Jd.Str(area, "Descricao") });
            return s.Json(lista);
        });

        app.MapPost("/mobile/login", async (HttpContext ctx, Armazem a, Saida s, Sessoes sessoes) =>
        {
            var login = await Corpo(ctx);
            if (login == null) return Erro.Http(400, "Informe o usuário e a senha.");
            var (usuario, erro) = Conferir(a, login);
            if (erro != null) return erro;

            bool admin = Jd.Bool(usuario, "_Admin");
            JsonObject alvo = usuario;
            if (admin)
            {
                string idUsuario = Jd.Str(login, "Id_Usuario");
                if (string.IsNullOrEmpty(idUsuario))
                    return Erro.Http(400, "Selecione o representante para acessar como ADMIN.");
                alvo = a.Buscar("usuario", idUsuario);
                if (alvo == null || !Jd.Bool(alvo, "Ativo", true) || string.IsNullOrEmpty(Jd.Str(alvo, "Id_Representante")))
                    return Erro.Http(400, $"Representante {idUsuario} não encontrado ou inativo.");
            }
            else if (string.IsNullOrEmpty(Jd.Str(usuario, "Id_Representante")))
                return Erro.Http(403, "Usuário sem representante vinculado: o acesso pelo aplicativo não é permitido.");

            string area = Jd.Str(login, "Area");
            string modulo = Jd.Str(login, "Modulo");
            var sessao = sessoes.Criar(Jd.Str(alvo, "Id"), Jd.Str(usuario, "Login"), area, Jd.Str(alvo, "Id_Representante"),
                modulo, admin, Jd.Bool(login, "PermanecerConectado"));

            if (!admin && Jd.Get(login, "DeviceInformation") is JsonObject aparelho)
                GravarAparelho(a, s, aparelho, area);

            var empresa = a.Todos("empresa").FirstOrDefault();
            var resposta = Jd.Clone(alvo);
            resposta["LoginModel"] = new JsonObject
            {
                ["Login"] = Jd.Str(usuario, "Login"),
                ["Senha"] = "",
                ["Area"] = area,
                ["Id_Usuario"] = Jd.Str(alvo, "Id"),
                ["Token"] = sessao.Token,
                ["PermanecerConectado"] = Jd.Bool(login, "PermanecerConectado"),
                ["Modulo"] = Jd.Get(login, "Modulo")?.DeepClone(),
                ["Empresa"] = new JsonObject
                {
                    ["Id"] = Jd.Str(empresa, "Id"), ["Nome"] = Jd.Str(empresa, "Nome"), ["Cnpj"] = Jd.Str(empresa, "Documento"),
                },
                ["DeviceInformation"] = Jd.Get(login, "DeviceInformation")?.DeepClone(),
            };
            ctx.Response.Headers["Authorization"] = sessao.Token;
            return s.Json(resposta, "usuario");
        });

        app.MapPost("/mobile/login/listaLogin", async (HttpContext ctx, Armazem a, Saida s) =>
        {
            var login = await Corpo(ctx);
            if (login == null) return Erro.Http(400, "Informe o usuário e a senha.");
            var (usuario, erro) = Conferir(a, login);
            if (erro != null) return erro;
            if (!Jd.Bool(usuario, "_Admin"))
                return Erro.Http(403, "Apenas o usuário ADMIN pode listar os representantes.");
            string area = Jd.Str(login, "Area");
            var lista = new JsonArray();
            foreach (var u in a.Todos("usuario").OrderBy(u => Jd.Str(u, "Login")))
            {
                if (!Jd.Bool(u, "Ativo", true) || Jd.Bool(u, "_Admin") || string.IsNullOrEmpty(Jd.Str(u, "Id_Representante"))) continue;
                if (!TemArea(u, area)) continue;
                lista.Add(new JsonObject
                {
                    ["Login"] = Jd.Str(u, "Login"), ["Senha"] = "", ["Area"] = area, ["Id_Usuario"] = Jd.Str(u, "Id"),
                    ["Token"] = "", ["PermanecerConectado"] = false,
                });
            }
            return s.Json(lista);
        });

        app.MapGet("/login/BuscarAparelhoPeloID", (string pIdAparelho, Armazem a, Saida s) =>
        {
            var aparelho = a.Buscar("aparelho", pIdAparelho ?? "");
            return aparelho == null ? Results.Text("null", "application/json") : s.Json(aparelho, "aparelho");
        });

        var protegido = app.Protegido();

        protegido.MapPost("/login/AtualizarDeviceInfo", async (HttpContext ctx, Armazem a, Saida s) =>
        {
            var aparelho = await Corpo(ctx);
            if (aparelho == null || string.IsNullOrWhiteSpace(Jd.Str(aparelho, "IdAparelho")))
                return Erro.Validacao("Informe a identificação do aparelho.", new() { ["IdAparelho"] = new() { "Obrigatório" } });
            if (string.IsNullOrWhiteSpace(Jd.Str(aparelho, "NomeAparelho")))
                return Erro.Validacao("Informe o nome do aparelho.", new() { ["NomeAparelho"] = new() { "Obrigatório" } });
            return s.Json(GravarAparelho(a, s, aparelho, ctx.Sessao().Area), "aparelho");
        });

        protegido.MapGet("/login/VerificaSeLiberado", (string pIdAparelho, string pModulo, string pAreaLogando, Armazem a) =>
        {
            var aparelho = a.Buscar("aparelho", pIdAparelho ?? "");
            if (aparelho == null)
                return Erro.Http(403, $"Aparelho {pIdAparelho} não registrado. Registre o aparelho nas configurações e solicite a liberação ao administrador.");
            if (!Jd.Bool(aparelho, "_Liberado"))
                return Erro.Http(403, $"Aparelho {Jd.Str(aparelho, "NomeAparelho")} ({pIdAparelho}) aguardando liberação do administrador.");
            if (Jd.Get(aparelho, "_Areas") is JsonArray areas && areas.Count > 0 && !string.IsNullOrEmpty(pAreaLogando)
                && !areas.Any(x => string.Equals(Jd.Texto(x), pAreaLogando, StringComparison.OrdinalIgnoreCase)))
                return Erro.Http(403, $"Aparelho {pIdAparelho} não liberado para a área {pAreaLogando}.");
            return Results.Json(new { Liberado = true, IdAparelho = pIdAparelho, Modulo = pModulo, Area = pAreaLogando });
        });
    }

    private static bool TemArea(JsonObject pUsuario, string pArea) =>
        Jd.Get(pUsuario, "_Areas") is not JsonArray areas || areas.Count == 0
        || areas.Any(x => string.Equals(Jd.Texto(x), pArea, StringComparison.OrdinalIgnoreCase));

    /// <summary>Checks login, password, area; returns the user or the error answer.</summary>
    private static (JsonObject, IResult) Conferir(Armazem a, JsonObject pLogin)
    {
        string nome = (Jd.Str(pLogin, "Login") ?? "").Trim();
        string senha = Jd.Str(pLogin, "Senha") ?? "";
        string area = Jd.Str(pLogin, "Area");
        if (nome.Length == 0 || senha.Length == 0) return (null, Erro.Http(400, "Informe o usuário e a senha."));
        var usuario = a.BuscarPor("usuario", "Login", nome);
        if (usuario == null || !Sessoes.Confere(senha, Jd.Str(usuario, "_SenhaHash")))
            return (null, Erro.Http(401, "Usuário ou senha inválidos!"));
        if (!Jd.Bool(usuario, "Ativo", true)) return (null, Erro.Http(403, $"Usuário {nome} está inativo."));
        if (string.IsNullOrWhiteSpace(area)) return (null, Erro.Http(400, "Selecione a área de trabalho."));
        if (a.BuscarPor("area", "Area", area) == null) return (null, Erro.Http(400, $"Área {area} não existe."));
        if (!TemArea(usuario, area)) return (null, Erro.Http(403, $"Usuário {nome} sem acesso à área {area}."));
        return (usuario, null);
    }

    /// <summary>Registers or updates a device; a new one waits for the administrator's release.</summary>
    private static JsonObject GravarAparelho(Armazem a, Saida s, JsonObject pAparelho, string pArea)
    {
        s.NormalizarEntrada(pAparelho, "aparelho");
        string id = Jd.Str(pAparelho, "IdAparelho");
        var atual = a.Buscar("aparelho", id);
        var doc = Jd.Clone(pAparelho);
        Jd.Set(doc, "Id", id);
        doc["_Liberado"] = atual != null ? Jd.Bool(atual, "_Liberado") : Jd.Bool(a.Config.Dados, "LiberarNovosAparelhos");
        if (atual != null && Jd.Get(atual, "_Areas") is JsonArray areas) doc["_Areas"] = areas.DeepClone();
        if (atual != null)
            foreach (string campo in new[] { "NomeAparelho", "EmailResponsavel" })
                if (string.IsNullOrEmpty(Jd.Str(doc, campo)) && Jd.Str(atual, campo) is string v) Jd.Set(doc, campo, v);
        doc["_UltimaArea"] = pArea;
        doc["_UltimoAcesso"] = Jd.Agora();
        return a.Gravar("aparelho", doc);
    }
}
