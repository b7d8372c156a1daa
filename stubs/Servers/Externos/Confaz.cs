// Stand-in for CONFAZ's pages that JaldaTo's CfopImportadorService reads:
//   https://www.confaz.fazenda.gov.br/legislacao/ajustes/sinief                     (page with the link to the table "vigente")
//   https://www.confaz.fazenda.gov.br/legislacao/ajustes/sinief/cfop_cvsn_70_vigente (the CFOP table, one <p> per code)
// Route prefix: /confaz. CFOPs from Dados/externos/cfop.json.
using System.Text;
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Externos;

public class Confaz : ServicoExterno
{
    public override string Prefixo => "confaz";
    public override string[] Hosts => new[] { "www.confaz.fazenda.gov.br", "confaz.fazenda.gov.br" };
    public override string[] Raizes => new[] { "/legislacao/" };

    public override void Mapear(WebApplication app)
    {
        var g = Grupo(app);
        g.MapGet("/legislacao/ajustes/sinief", (HttpContext ctx) =>
        {
            string baseUrl = BaseCliente(ctx);
            return Html("<html><head><meta charset=\"utf-8\"><title>Ajustes SINIEF — CONFAZ</title></head><body>" +
                        "<div id=\"content\"><h1 class=\"documentFirstHeading\">Ajustes SINIEF</h1>" +
                        "<div id=\"parent-fieldname-text\">\n<p>Tabelas publicadas pelo CONFAZ:</p>\n" +
                        $"<p><a href=\"{baseUrl}legislacao/ajustes/sinief/cfop_cvsn_70_anterior\">CFOP &#8211; vers&atilde;o anterior (hist&oacute;rico)</a></p>\n" +
                        $"<p><a href=\"{baseUrl}legislacao/ajustes/sinief/cfop_cvsn_70_vigente\">CFOP &#8211; C&oacute;digo Fiscal de Opera&ccedil;&otilde;es e Presta&ccedil;&otilde;es (vigente)</a></p>\n" +
                        "</div>\n</div></body></html>");
        });

        g.MapGet("/legislacao/ajustes/sinief/cfop_cvsn_70_vigente", (Armazem a) =>
        {
            var sb = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>CFOP</title></head><body><div id=\"content\">" +
                                       "<h1>CFOP - Código Fiscal de Operações e Prestações</h1><div id=\"parent-fieldname-text\">");
            foreach (var c in (a.LerSemente("externos/cfop.json") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                sb.Append($"<p class=\"cfop\">{Jd.Str(c, "Codigo")} - {Jd.Str(c, "Descricao")}</p>"); // one line: the reader's regex does not cross lines
            sb.Append("</div></div></body></html>");
            return Html(sb.ToString());
        });

        g.MapGet("/legislacao/ajustes/sinief/cfop_cvsn_70_anterior", () =>
            Html("<html><body><div id=\"parent-fieldname-text\"><p>Versão anterior da tabela, mantida como histórico.</p></div></body></html>"));
    }
}
