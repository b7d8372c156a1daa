/*
 * Looks up a CEP by posting it to a Correios results page and reading the address from the first
 * table in the returned HTML, decoded as ISO-8859-1. Unlike the label-based provider, it reads
 * cells by position: the first cell is street and complement, the second is the neighbourhood, and
 * the third is city/UF. After each read, that cell's markup is removed so the next Match finds the
 * following cell. Failures throw a ValmelorException with the request log, and parse failures are
 * flagged with Data["CEP_ERROR_PARSE"] = true.
 */
using JaldaTo.Integrations.Captcha;
using JaldaTo.Integrations.Correios.Utils;
using JaldaTo.Exceptions;
using JaldaTo.Utils.DI;
using System.Text;
using System.Text.RegularExpressions;

namespace JaldaTo.Integrations.Correios.Providers
{
    [Injectable]
    [Obsolete]
    public class Correios_ViaHtmlResultadoBuscaEndereco : ICorreiosProvider
    {
        public const string CEP_URL_BASE = "https://www2.correios.com.br/";
        public const string CEP_URL_PATH = "sistemas/buscacep/resultadoBuscaEndereco.cfm";
        public const string CEP_ERROR_PARSE = "CEP_ERROR_PARSE";

        public virtual async Task<EnderecoCepModel> ConsultaCEP(string pCep, CaptchaModel? pCaptchaModel)
        {
            string cep = StringExtension.ApenasNumeros(pCep);
            var client = LibHttp.NewClient(CEP_URL_BASE);

            var url = CEP_URL_BASE + CEP_URL_PATH;
            HttpRequestMessage request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
            };
            request.Headers.Add("Referer", CEP_URL_BASE);
            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "CEP", cep },
            });
            var response = await client.SendAsync(request);
            var dados = await response.Content.ReadAsByteArrayAsync();
            var html = Encoding.GetEncoding("ISO-8859-1").GetString(dados);

            // The end marker is the last three characters of the CEP padded to eight, e.g.
            // "000</td>" for "01001000"; a null slice becomes empty.
            var divConteudo = html.Extract("<div class=\"ctrlcontent\">", $"{cep.PadLeft(8).Substring(5)}</td>") ?? "";
            if (divConteudo.IsEmpty())
                throw (await response.AddLogRequestInException(new ValmelorException("Falha ao analisar o retorno dos Correios!") { Data = { { CEP_ERROR_PARSE, true } } }));
            // No table means Correios sent a message instead of results, and the text of the first
            // paragraph goes into the error.
            if (!divConteudo.Contains("<table"))
            {
                var mensagem = divConteudo.Extract("<p>", "</p>") ?? "";
                throw (await response.AddLogRequestInException(new ValmelorException("Não foi possível consultar o CEP informado!\nRetorno do Correios: " + mensagem)));
            }
            // Only the table is scanned, so cells outside it cannot shift the positional reads
            // below.
            var tableConteudo = divConteudo.Extract("<table", "</table>") ?? "";
            EnderecoCepModel endereco = new EnderecoCepModel
            {
                LogRequest = await response.GetLogRequestResponse(),
                Cep = cep,
            };
            // Multiline only changes ^ and $, which this pattern does not use, so "." still stops
            // at line breaks.
            Regex regex = new Regex("<td.*?>(.*?)<\\/td>", RegexOptions.Multiline);
            var matchLogradouro = regex.Match(tableConteudo);
            if (matchLogradouro is not null && matchLogradouro.Success)
            {
                // Each "&nbsp;" becomes a space and the result is trimmed before the street and
                // complement are split.
                var logradouroComplemento = CepParserUtils.SplitRuaComplemento(matchLogradouro.Groups[1].Value.Replace("&nbsp;", " ").Trim());
                endereco.End = logradouroComplemento.Rua;
                endereco.Complemento2 = logradouroComplemento.Complemento;
                // Replace removes every identical copy of this cell's markup, so a later cell with
                // the same markup and text would disappear too and shift the order.
                tableConteudo = tableConteudo.Replace(matchLogradouro.Value, "");
            }
            var matchBairro = regex.Match(tableConteudo);
            if (matchBairro is not null && matchBairro.Success)
            {
                endereco.Bairro = matchBairro.Groups[1].Value.Replace("&nbsp;", " ").Trim();
                tableConteudo = tableConteudo.Replace(matchBairro.Value, "");
            }
            var matchCidadeUf = regex.Match(tableConteudo);
            if (matchCidadeUf is not null && matchCidadeUf.Success)
            {
                // "Campinas/SP" gives Cidade "Campinas" and Uf "SP"; a value without "/" fills
                // both.
                endereco.Cidade = matchCidadeUf.Groups[1].Value.Replace("&nbsp;", " ").Trim().Split('/').First(); 
                endereco.Uf = matchCidadeUf.Groups[1].Value.Replace("&nbsp;", " ").Trim().Split('/').Last();
                tableConteudo = tableConteudo.Replace(matchCidadeUf.Value, "");
            }
            // If nothing at all was read, the result is reported as a parse failure, not as an
            // empty address.
            if (endereco.End.IsEmpty() && endereco.Bairro.IsEmpty() && endereco.Cidade.IsEmpty() && endereco.Uf.IsEmpty())
                throw (await response.AddLogRequestInException(new ValmelorException("Falha ao analisar o retorno dos Correios!") { Data = { { CEP_ERROR_PARSE, true } } }));

            return endereco;
        }
    }
}
