// Stand-in for the company's API: the web pages that the app opens in a WebView with ?auth=<token>
// (web/direct/indicadores and the "recursos diversos" page named by FV_URL_RECURSOS_DIVERSOS),
// computed from the stored orders, flex balances, price tables and stock.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Api;

public static class ApiWeb
{
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    public static void Mapear(WebApplication app)
    {
        app.MapGet("/web/direct/indicadores", (HttpContext ctx, Armazem a, Sessoes sessoes) =>
        {
            var sessao = sessoes.Validar(Sessoes.TokenDaRequisicao(ctx.Request));
            if (sessao == null) return Pagina("Sessão expirada", "<p>Faça o login novamente no aplicativo.</p>", 401);
            return Pagina("Indicadores", Indicadores(a, sessao));
        });

        app.MapGet("/web/direct/recursos-diversos", (HttpContext ctx, Armazem a, Sessoes sessoes) =>
        {
            var sessao = sessoes.Validar(Sessoes.TokenDaRequisicao(ctx.Request));
            if (sessao == null) return Pagina("Sessão expirada", "<p>Faça o login novamente no aplicativo.</p>", 401);
            return Pagina("Recursos diversos", Recursos(a));
        });
    }

    private static IResult Pagina(string pTitulo, string pCorpo, int pStatus = 200)
    {
        string html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\">" +
                      $"<title>{H(pTitulo)}</title><style>body{{font-family:sans-serif;margin:12px}}table{{border-collapse:collapse;width:100%}}" +
                      "td,th{border:1px solid #ccc;padding:4px;font-size:13px}.barra{background:#1e88e5;height:14px}</style></head>" +
                      $"<body><h2>{H(pTitulo)}</h2>{pCorpo}</body></html>";
        return Results.Text(html, "text/html; charset=utf-8", Encoding.UTF8, pStatus);
    }

    private static string H(string s) => Jd.Html(s);
    private static string M(decimal v) => v.ToString("C2", PtBr);

    private static string Indicadores(Armazem a, Sessao sessao)
    {
        var sb = new StringBuilder();
        var rep = a.Buscar("representante", sessao.IdRepresentante);
        var pedidos = a.Todos("pedido-fv").Where(p => Jd.Str(p, "Id_Representante") == sessao.IdRepresentante && Jd.Bool(p, "Ativo", true)).ToList();
        var validos = pedidos.Where(p => Jd.Str(p, "StatusPedido.Status") != "CANCELADO").ToList();
        sb.Append($"<p>Representante: <b>{H(Jd.Str(rep, "Nome"))}</b> — área {H(sessao.Area)}</p>");

        var flex = a.Todos("saldo-flex").FirstOrDefault(f => Jd.Str(f, "Id_Representante") == sessao.IdRepresentante);
        if (flex != null) sb.Append($"<p>Saldo flex: <b>{M(Jd.Dec(flex, "SaldoAtual"))}</b></p>");

        sb.Append("<h3>Pedidos por situação</h3><table><tr><th>Situação</th><th>Pedidos</th><th>Valor</th></tr>");
        foreach (var grupo in pedidos.GroupBy(p => Jd.Str(p, "StatusPedido.Status") ?? "?").OrderBy(gr => gr.Key))
            sb.Append($"<tr><td>{H(grupo.Key)}</td><td>{grupo.Count()}</td><td>{M(grupo.Sum(p => Jd.Dec(p, "ValorTotal")))}</td></tr>");
        sb.Append($"<tr><th>Total</th><th>{pedidos.Count}</th><th>{M(pedidos.Sum(p => Jd.Dec(p, "ValorTotal")))}</th></tr></table>");

        sb.Append("<h3>Vendas dos últimos 6 meses</h3><table><tr><th>Mês</th><th>Valor</th><th></th></tr>");
        var meses = Enumerable.Range(0, 6).Select(i => new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-i)).Reverse().ToList();
        var porMes = meses.Select(m => (m, validos.Where(p => Jd.Data(Jd.Str(p, "DateCreated")) is DateTime d && d.Year == m.Year && d.Month == m.Month)
            .Sum(p => Jd.Dec(p, "ValorTotal")))).ToList();
        decimal max = Math.Max(1, porMes.Max(x => x.Item2));
        foreach (var (m, v) in porMes)
            sb.Append($"<tr><td>{m.ToString("MMM/yyyy", PtBr)}</td><td>{M(v)}</td><td><div class=\"barra\" style=\"width:{(int)(v * 100 / max)}%\"></div></td></tr>");
        sb.Append("</table>");

        sb.Append("<h3>Maiores clientes</h3><table><tr><th>Cliente</th><th>Pedidos</th><th>Valor</th></tr>");
        foreach (var c in validos.GroupBy(p => Jd.Str(p, "Id_Cliente")).OrderByDescending(gr => gr.Sum(p => Jd.Dec(p, "ValorTotal"))).Take(5))
            sb.Append($"<tr><td>{H(Jd.Str(a.Buscar("cliente", c.Key), "Nome") ?? c.Key)}</td><td>{c.Count()}</td><td>{M(c.Sum(p => Jd.Dec(p, "ValorTotal")))}</td></tr>");
        sb.Append("</table>");

        sb.Append("<h3>Produtos mais vendidos</h3><table><tr><th>Produto</th><th>Quantidade</th><th>Valor</th></tr>");
        var itens = validos.SelectMany(p => (Jd.Get(p, "Itens") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>());
        foreach (var pr in itens.GroupBy(i => Jd.Str(i, "Id_Produto")).OrderByDescending(gr => gr.Sum(i => Jd.Dec(i, "Quantidade"))).Take(5))
        {
            var produto = a.Buscar("produto", pr.Key);
            sb.Append($"<tr><td>{H(Jd.Str(produto, "CodigoInterno"))} {H(Jd.Str(produto, "Descricao"))}</td>" +
                      $"<td>{pr.Sum(i => Jd.Dec(i, "Quantidade")).ToString("N0", PtBr)}</td><td>{M(pr.Sum(i => Jd.Dec(i, "ValorTotalLiquido")))}</td></tr>");
        }
        sb.Append("</table>");
        return sb.ToString();
    }

    private static string Recursos(Armazem a)
    {
        var sb = new StringBuilder();
        var produtos = a.Todos("produto").Where(p => Jd.Bool(p, "Ativo", true)).OrderBy(p => Jd.Str(p, "CodigoInterno")).ToList();
        var estoque = a.Todos("estoque-produto");
        foreach (var tabela in a.Todos("tabela-preco").Where(t => Jd.Bool(t, "Ativo", true)))
        {
            string idTabela = Jd.Str(tabela, "Id");
            sb.Append($"<h3>Tabela de preços: {H(Jd.Str(tabela, "Descricao"))} ({H(Jd.Str(tabela, "EstadoDestino"))})</h3>" +
                      "<table><tr><th>Código</th><th>Produto</th><th>Preço</th><th>Desc. máx.</th><th>ST</th><th>Estoque</th></tr>");
            foreach (var p in produtos)
            {
                var preco = a.Todos("tabela-preco-produto").FirstOrDefault(t => Jd.Str(t, "Id_TabelaPreco") == idTabela
                    && Jd.Str(t, "Id_Produto") == Jd.Str(p, "Id") && string.IsNullOrEmpty(Jd.Str(t, "Id_Variacao")));
                if (preco == null) continue;
                decimal qtd = estoque.Where(e => Jd.Str(e, "Id_Produto") == Jd.Str(p, "Id")).Sum(e => Jd.Dec(e, "Quantidade"));
                sb.Append($"<tr><td>{H(Jd.Str(p, "CodigoInterno"))}</td><td>{H(Jd.Str(p, "Descricao"))}</td><td>{M(Jd.Dec(preco, "Valor"))}</td>" +
                          $"<td>{Jd.Dec(preco, "DescontoMaximo").ToString("N1", PtBr)}%</td><td>{Jd.Dec(preco, "AliquotaST").ToString("N1", PtBr)}%</td>" +
                          $"<td>{qtd.ToString("N0", PtBr)}</td></tr>");
            }
            sb.Append("</table>");
        }
        sb.Append("<h3>Condições de pagamento</h3><table><tr><th>Condição</th><th>Valor mínimo</th><th>Reajuste</th></tr>");
        foreach (var c in a.Todos("condicao-pagamento").Where(c => Jd.Bool(c, "Ativo", true)))
            sb.Append($"<tr><td>{H(Jd.Str(c, "Descricao"))}</td><td>{M(Jd.Dec(c, "ValorMinimo"))}</td><td>{((Jd.Dec(c, "IndiceReajustePreco") - 1) * 100).ToString("N2", PtBr)}%</td></tr>");
        sb.Append("</table>");
        return sb.ToString();
    }
}
