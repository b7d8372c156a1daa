// Stand-in for the company's API: every path that the app's synchronizers pull (GET with filter.*, sort,
// pag.offset, pag.limit; PUT with a QueryModel body), answering QueryRetornoModel<T> with Pagination.Total.
// The page size is capped by config.json "LimiteMaximoPagina", so the app's paging loop really pages.
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Api;

public static class ApiSincronizacao
{
    /// <summary>API path → collection (file Dados/colecoes/&lt;collection&gt;.json).</summary>
    public static readonly (string Caminho, string Colecao)[] Rotas =
    {
        ("mobile/preco", "tabela-preco"),
        ("mobile/preco/produto", "tabela-preco-produto"),
        ("mobile/ncm", "ncm"),
        ("mobile/produto", "produto"),
        ("mobile/produto-atributo", "produto-atributo"),
        ("mobile/representante", "representante"),
        ("mobile/usuario", "usuario"),
        ("mobile/cliente", "cliente"),
        ("mobile/cliente-representante", "cliente-representante"),
        ("mobile/tipo-pedido", "tipo-pedido"),
        ("mobile/condicao-pagamento", "condicao-pagamento"),
        ("mobile/pedido-fv", "pedido-fv"),
        ("mobile/cidade", "cidade"),
        ("mobile/indicadores/saldo-flex", "saldo-flex"),
        ("mobile/configuracao", "configuracao"),
        ("mobile/empresa", "empresa"),
        ("mobile/forca-venda/estoque-produto", "estoque-produto"),
        ("mobile/estoque", "estoque"),
        ("manutencao/excecao", "excecao"),
    };

    /// <summary>Collections that a representative only sees his own part of (field with his id).</summary>
    private static readonly Dictionary<string, string> DoRepresentante = new(StringComparer.OrdinalIgnoreCase)
    {
        ["pedido-fv"] = "Id_Representante",
        ["saldo-flex"] = "Id_Representante",
        ["cliente-representante"] = "Id_Representante",
    };

    public static void Mapear(WebApplication app)
    {
        var g = app.Protegido();
        foreach (var (caminho, colecao) in Rotas)
        {
            string col = colecao;
            g.MapGet("/" + caminho, (HttpContext ctx, Armazem a, Saida s) =>
                Responder(ctx, a, s, col, Consulta.DaQuery(ctx.Request.Query, a.Config)));

            g.MapPut("/" + caminho, async (HttpContext ctx, Armazem a, Saida s) =>
            {
                var corpo = await ApiLogin.Corpo(ctx);
                var consulta = Consulta.DoCorpo(corpo, a.Config);
                foreach (var f in Consulta.DaQuery(ctx.Request.Query, a.Config).Filtros) consulta.Filtros.Add(f);
                return Responder(ctx, a, s, col, consulta);
            });

            g.MapGet("/" + caminho + "/{id}", (string id, HttpContext ctx, Armazem a, Saida s) =>
            {
                var doc = a.Buscar(col, id);
                if (doc == null || !Visivel(ctx.Sessao(), col, doc))
                    return Erro.NaoEncontrado($"Registro {id} não encontrado.");
                return s.Json(doc, col);
            });
        }
    }

    private static bool Visivel(Sessao pSessao, string pColecao, JsonObject pDoc) =>
        !DoRepresentante.TryGetValue(pColecao, out string campo)
        || string.Equals(Jd.Str(pDoc, campo), pSessao.IdRepresentante, StringComparison.OrdinalIgnoreCase);

    /// <summary>The logged user's permissions (usuario "_Permissoes"), sent as the app's setting AUTHENTICACAO_PERMISSOES.</summary>
    private static JsonObject Permissoes(Armazem a, Sessao pSessao) => new()
    {
        ["Id"] = "AUTHENTICACAO_PERMISSOES",
        ["ValueString"] = new JsonArray(((a.Buscar("usuario", pSessao.IdUsuario)?["_Permissoes"] as JsonArray) ?? new JsonArray())
            .Select(p => (JsonNode)new JsonObject { ["Id"] = Jd.Texto(p), ["Permitido"] = true }).ToArray()).ToJsonString(),
        ["Ativo"] = true,
        ["DateUpdated"] = Jd.Agora(),
    };

    public static IResult Responder(HttpContext ctx, Armazem a, Saida s, string pColecao, Consulta pConsulta)
    {
        var sessao = ctx.Sessao();
        var docs = a.Todos(pColecao).Where(d => Visivel(sessao, pColecao, d));
        if (pColecao == "configuracao") docs = docs.Append(Permissoes(a, sessao));
        var (pagina, total) = pConsulta.Executar(docs, a.Config, pColecao);
        var resultados = pagina.Select(d => s.Preparar(d, pColecao)).ToList();
        var retorno = pConsulta.Retorno(resultados, total);
        // Results are already prepared; the envelope only needs the naming policy.
        return Results.Text(Jd.Serializar(Jd.Nomear(retorno, a.Config.Politica) ?? retorno), "application/json; charset=utf-8",
            System.Text.Encoding.UTF8);
    }
}
