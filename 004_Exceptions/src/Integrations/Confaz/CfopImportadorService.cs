/*
 * Finds and parses the CFOP table published on the Confaz site into code/description pairs. When
 * no url is given, it loads a fixed listing page, keeps the main content block and takes the href
 * of the first link whose text contains "vigente". That page, or the url passed in, is then
 * downloaded and every paragraph shaped like "d.ddd - text" becomes an ImportadorCfopModel. A
 * missing block or link stops the import with a ValmelorException, and descriptions written all in
 * upper case are dropped before returning.
 */
using JaldaTo.Integrations.Confaz.Models;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using JaldaTo.Exceptions;

namespace JaldaTo.Integrations.Confaz
{
    public class CfopImportadorService
    {
        public const string CONFAZ_URL_BASE = "https://www.confaz.fazenda.gov.br/";
        public const string CONFAZ_URL_PAGE_PRINCIPAL = "legislacao/ajustes/sinief";

        public virtual async Task<List<ImportadorCfopModel>> ImportarCfops(string url)
        {
            var client = LibHttp.NewClient(CONFAZ_URL_BASE, new LibHttpConfig());
            List<ImportadorCfopModel> cfops = new List<ImportadorCfopModel>();
            // Only this first stage depends on url being empty; it exists to replace url with the
            // link found on the listing page.
            if (url.IsEmpty())
            {
                var request = client.GetAsync(CONFAZ_URL_PAGE_PRINCIPAL);
                var response = await request;
                var dadosHtml = await response.Content.ReadAsByteArrayAsync();
                string html = Encoding.GetEncoding("UTF-8").GetString(dadosHtml);
                html = HttpUtility.HtmlDecode(html);

                // The lazy pattern ends at the first "</div>" that is followed, after optional
                // whitespace, by another "</div>", so the block can contain one nested div.
                var regexConteudoHmtl = new Regex(@"<div\s+id=""parent-fieldname-text"">.*?</div>\s*</div>", RegexOptions.Singleline);
                var matchConteudoHtml = regexConteudoHmtl.Match(html);
                if (matchConteudoHtml.Success)
                {
                    html = matchConteudoHtml.Value;
                    // Group 1 is the href; the anchor text must contain "vigente" in lower case,
                    // because the match is case-sensitive, and only the first such link is used.
                    var regexArquivos = new Regex(@"<a[^>]*href\s*=\s*[""']([^""']+)[""'][^>]*>(?:(?!<\/a>).)*?vigente(?:(?!<\/a>).)*?<\/a>", RegexOptions.Singleline);
                    var matchArquivos = regexArquivos.Match(html);
                    if (matchArquivos.Success)
                    {
                        url = matchArquivos.Groups[1].Value;
                    }
                    else
                    {
                        throw new ValmelorException("Erro ao localizar o link da página dos CFOPs!");
                    }
                }
                else
                {
                    throw new ValmelorException("Erro ao localizar o bloco principal da página dos CFOPs!");
                }
            }
            {
                // This bare block always runs, with url (given or found) as the client base
                // address and an empty path.
                var request = LibHttp.NewClient(url, new LibHttpConfig()).GetAsync("");
                var response = await request;
                var dadosHtml = await response.Content.ReadAsByteArrayAsync();
                string html = Encoding.GetEncoding("UTF-8").GetString(dadosHtml);

                // Unlike the listing page, this block ends at the first "</div>", so only
                // paragraphs before any nested closing div are parsed.
                var regexConteudoHmtl = new Regex(@"<div\s+id=""parent-fieldname-text"">.*?</div>", RegexOptions.Singleline);
                var matchConteudoHtml = regexConteudoHmtl.Match(html);
                if (matchConteudoHtml.Success)
                {
                    html = matchConteudoHtml.Value;
                    // Without Singleline, a paragraph split across lines does not match. For
                    // "<p>5.102 - Some text</p>", group 1 is "5.102" and group 2 is "Some text".
                    var regexCfop = new Regex(@"<p.*?>(\d\.\d{3})\s+-\s+(.+?)<\/p>");
                    var matchConteudoCfop = regexCfop.Matches(html);
                    foreach (Match match in matchConteudoCfop)
                    {
                        cfops.Add(new ImportadorCfopModel
                        {
                            Codigo = match.Groups[1].Value.ApenasNumeros().To<int>(),
                            Descricao = match.Groups[2].Value.Replace("<p>", ""),
                        });
                    }
                }
                else
                {
                    throw new ValmelorException("Erro ao localizar o bloco principal da página dos CFOPs!");
                }
            }

            // Keeps only descriptions that change when upper-cased. "VENDAS" is removed and "Venda
            // de mercadoria" is kept; text with no letters is removed too.
            cfops = cfops.Where(e => e.Descricao != e.Descricao.ToUpper()).ToList();
            return cfops;
        }
    }
}
