/*
 * Scrapes the IBPT tax-table web site over HTTP and turns the zip it publishes into JSON.
 * GetVersaoAtual logs in and reads the latest published version from the company page.
 * SolicitarDownloadVersaoAtual repeats that login, checks the history table for that version,
 * submits a request for all states when there is none, and records status, cookies and download
 * link in an IBPTRequisicaoModel. DownloadVersaoAtual then fetches the link stored in that model,
 * and ReadZipIbpts turns the CSV files inside the returned zip into a JSON array of IbptJsonModel
 * rows. Each of the first three methods builds its own client, so only the cookies kept in the
 * model carry a session from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JaldaTo.Exceptions;
using JaldaTo.Integrations.IBPT.Model;
using JaldaTo.Utils.LibHttps.Overrides;

namespace JaldaTo.Integrations.Ibpt
{
    public class IbptImportadorService
    {
        /// <summary>
        /// The base ends with a slash and none of the paths starts with one, so joining them by
        /// plain concatenation, as the cookie-reuse branch does, gives a well-formed absolute
        /// address.
        /// </summary>
        public const string IBPT_URL_BASE = @"https://deolhonoimposto.ibpt.org.br/";
        public const string IBPT_GETTOKEN_PATH = @"Site/Entrar";
        public const string IBPT_LOGIN_PATH = @"Usuario/Login";
        public const string IBPT_GETVERSAO_PATH = @"Empresa";
        public const string IBPT_GETHISTORICO_PATH = @"TabelaAliquota/Historico";
        public const string IBPT_SOLICITAR_PATH = @"TabelaAliquota/Solicitar";
        /// <summary>
        /// Holds 27 two-letter codes; each one is posted as its own repeated Estados form field, so
        /// a new request covers every code in this list.
        /// </summary>
        private static List<string> estadosBrasil = new List<string>()
        {
            "AC",
            "AL",
            "AP",
            "AM",
            "BA",
            "CE",
            "DF",
            "ES",
            "GO",
            "MA",
            "MT",
            "MS",
            "MG",
            "PA",
            "PB",
            "PR",
            "PE",
            "PI",
            "RJ",
            "RN",
            "RS",
            "RO",
            "RR",
            "SC",
            "SP",
            "SE",
            "TO"
        };
        
        /// <summary>
        /// Runs a full login on a fresh cookie-enabled client and returns the text inside the
        /// strong tag after the latest-version label, throwing ValmelorException when that label is
        /// not on the page. The session it opens is not handed back to the caller.
        /// </summary>
        public virtual async Task<string> GetVersaoAtual(string login, string senha)
        {

            // Redirects are not followed, so each response, including the one to the login POST,
            // is read as the server sent it rather than being replaced by its redirect target.
            LibHttpClient httpClient = LibHttp.NewClient(IBPT_URL_BASE, new LibHttpConfig() { UseCookies = true, AllowAutoRedirect = false, InvalidStatusCodeIgnored = { 302 } });
            // The sign-in page is fetched first only to obtain the anti-forgery token that the
            // login POST must send back.
            var tResponse = await httpClient.GetAsync(IBPT_GETTOKEN_PATH);
            var response = await tResponse.Content.ReadAsByteArrayAsync();
            var utf8 = System.Text.Encoding.GetEncoding(65001);
            string html = utf8.GetString(response);
            // Entities are decoded before matching, so an accented label written as character
            // references still matches the literal accented text in the version regex.
            html = System.Web.HttpUtility.HtmlDecode(html);

            // If no hidden token input is found, Groups[1].Value is an empty string and the login
            // is posted with an empty token.
            Match match = Regex.Match(html, @"<input[^>]*name=""__RequestVerificationToken""[^>]*value=""([^""]*)""", RegexOptions.IgnoreCase);
            tResponse = await httpClient.PostAsync(IBPT_LOGIN_PATH, new FormUrlEncodedContent(new[]
             {
                new KeyValuePair<string, string>("__RequestVerificationToken", match.Groups[1].Value),
                new KeyValuePair<string, string>("Email", login),
                new KeyValuePair<string, string>("Senha", senha)
            }));

            // The client's cookie container now holds whatever the login response set, and this
            // request is sent with those cookies.
            tResponse = await httpClient.GetAsync(IBPT_GETVERSAO_PATH);
            response = await tResponse.Content.ReadAsByteArrayAsync();
            html = utf8.GetString(response);
            html = System.Web.HttpUtility.HtmlDecode(html);
            
            // The lazy capture stops at the first closing strong tag, so for "Última versão
            // disponível: <strong>X</strong>" the result is "X".
            Match matchVersao = Regex.Match(html, @"Última versão disponível:\s*<strong>(.*?)<\/strong>", RegexOptions.IgnoreCase);
            if (matchVersao.Success)
            {
                return matchVersao.Groups[1].Value;
            }

            throw new ValmelorException("Erro ao obter a versão atual do IBPT");
        }

        /// <summary>
        /// Returns the request state for the current version, either by logging in and submitting a
        /// request when needed, or by reusing a model that already holds cookies. The returned
        /// model's StatusSolicitacao and LinkDownload reflect the history row for its VersaoAtual.
        /// </summary>
        public virtual async Task<IBPTRequisicaoModel> SolicitarDownloadVersaoAtual(string login, string senha, string cnpj, IBPTRequisicaoModel ibptDadosRequisicao)
        {
            LibHttpClient httpClient = LibHttp.NewClient(IBPT_URL_BASE, new LibHttpConfig() { UseCookies = true, AllowAutoRedirect = false, InvalidStatusCodeIgnored = { 302 }, RequestTimeOut = TimeSpan.FromMilliseconds(-1) });
            // When IsEmpty reports true, a new model replaces the one passed in and a full login
            // runs; otherwise the stored cookies and version are reused without logging in.
            if (ibptDadosRequisicao.IsEmpty())
            {
                ibptDadosRequisicao = new();
                // This first read uses a separate client and login; its value is overwritten below
                // by the version read through this method's own session.
                ibptDadosRequisicao.VersaoAtual = await GetVersaoAtual(login, senha);

                HttpResponseMessage tResponse;

                tResponse = await httpClient.GetAsync(IBPT_GETTOKEN_PATH);
                byte[] response = await tResponse.Content.ReadAsByteArrayAsync();
                var utf8 = System.Text.Encoding.GetEncoding(65001);
                string html = utf8.GetString(response);
                html = System.Web.HttpUtility.HtmlDecode(html);

                Match match = Regex.Match(html, @"<input[^>]*name=""__RequestVerificationToken""[^>]*value=""([^""]*)""", RegexOptions.IgnoreCase);
                tResponse = await httpClient.PostAsync(IBPT_LOGIN_PATH, new FormUrlEncodedContent(new[]
                 {
                    new KeyValuePair<string, string>("__RequestVerificationToken", match.Groups[1].Value),
                    new KeyValuePair<string, string>("Email", login),
                    new KeyValuePair<string, string>("Senha", senha)
                }));
                // Raw Set-Cookie values from the login response are kept so a later call can
                // replay the session; HttpHeaders.GetValues throws if the response has no
                // Set-Cookie header.
                ibptDadosRequisicao.Cookies = tResponse.Headers.GetValues("Set-Cookie").ToList(); ;

                tResponse = await httpClient.GetAsync(IBPT_GETVERSAO_PATH);
                response = await tResponse.Content.ReadAsByteArrayAsync();
                html = utf8.GetString(response);
                html = System.Web.HttpUtility.HtmlDecode(html);

                Match matchVersao = Regex.Match(html, @"Última versão disponível:\s*<strong>(.*?)<\/strong>", RegexOptions.IgnoreCase);
                if (matchVersao.Success)
                {
                    ibptDadosRequisicao.VersaoAtual = matchVersao.Groups[1].Value;
                }
                else
                {
                    throw new ValmelorException("Erro ao obter a versão atual do IBPT");
                }

                // The history page lists earlier requests for this cnpj, with the version in a
                // table cell of each row.
                string url = $"{IBPT_GETHISTORICO_PATH}?cnpj={cnpj}";
                tResponse = await httpClient.GetAsync(url);
                response = await tResponse.Content.ReadAsByteArrayAsync();
                utf8 = System.Text.Encoding.GetEncoding(65001);
                html = utf8.GetString(response);
                html = System.Web.HttpUtility.HtmlDecode(html);
                ibptDadosRequisicao = await VerificaJaTemSolicitacao(ibptDadosRequisicao.VersaoAtual, html, ibptDadosRequisicao);

                // A new request is submitted only while the status is NENHUMA, so a version whose
                // row shows processing or a download is not requested again.
                if (ibptDadosRequisicao.StatusSolicitacao == Status_Solicitacao_enum.NENHUMA)
                {
                    // The request form page is loaded to get the anti-forgery token for this form.
                    url = $"{IBPT_SOLICITAR_PATH}?cnpj={cnpj}";
                    tResponse = await httpClient.GetAsync(url);
                    response = await tResponse.Content.ReadAsByteArrayAsync();
                    html = utf8.GetString(response);
                    html = System.Web.HttpUtility.HtmlDecode(html);
                    match = Regex.Match(html, @"<input[^>]*name=""__RequestVerificationToken""[^>]*value=""([^""]*)""", RegexOptions.IgnoreCase);

                    // FinalidadeArquivo is fixed to Tabela; the state codes are appended below as
                    // repeated Estados pairs.
                    List<KeyValuePair<string, string>> lista = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("__RequestVerificationToken", match.Groups[1].Value),
                        new KeyValuePair<string, string>("FinalidadeArquivo", "Tabela")
                    };

                    foreach (string estado in estadosBrasil)
                    {
                        lista.Add(new KeyValuePair<string, string>("Estados", estado));
                    }

                    // The response to the submission is not inspected; the outcome is judged only
                    // by re-reading the history page next.
                    tResponse = await httpClient.PostAsync($"{IBPT_SOLICITAR_PATH}?cnpj={cnpj}", new FormUrlEncodedContent(lista));

                    url = $"{IBPT_GETHISTORICO_PATH}?cnpj={cnpj}";
                    tResponse = await httpClient.GetAsync(url);
                    response = await tResponse.Content.ReadAsByteArrayAsync();
                    html = utf8.GetString(response);
                    html = System.Web.HttpUtility.HtmlDecode(html);
                    // Re-reading the history records whatever state the new row shows, so the
                    // caller can tell a pending request from one already ready.
                    ibptDadosRequisicao = await VerificaJaTemSolicitacao(ibptDadosRequisicao.VersaoAtual, html, ibptDadosRequisicao);
                }
            }
            else
            {
                // Without a login, the stored cookies are sent as one explicit Cookie header,
                // joined with "; ", on a request built by hand.
                string url = $"{IBPT_GETHISTORICO_PATH}?cnpj={cnpj}";
                HttpRequestMessage request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri($"{IBPT_URL_BASE}{url}")
                }; request.Headers.Add("Cookie", string.Join("; ", ibptDadosRequisicao.Cookies));

                var tResponse = await httpClient.SendAsync(request);
                var response = await tResponse.Content.ReadAsByteArrayAsync();
                var utf8 = System.Text.Encoding.GetEncoding(65001);
                string html = utf8.GetString(response);
                html = System.Web.HttpUtility.HtmlDecode(html);

                // VersaoAtual comes from the passed model, so this checks the row of the version
                // recorded when the model was first filled.
                ibptDadosRequisicao = await VerificaJaTemSolicitacao(ibptDadosRequisicao.VersaoAtual, html, ibptDadosRequisicao);
            }

            return ibptDadosRequisicao;
        }

        /// <summary>
        /// Requests LinkDownload relative to the base address and hands back the response body
        /// stream; any non-success status raises ValmelorException. The stream is not disposed
        /// here, so whoever receives it must close it.
        /// </summary>
        public virtual async Task<Stream> DownloadVersaoAtual(IBPTRequisicaoModel ibptDadosRequisicao)
        {
            LibHttpClient httpClient = LibHttp.NewClient(IBPT_URL_BASE, new LibHttpConfig() { UseCookies = true, RequestTimeOut = TimeSpan.FromMilliseconds(-1) });
            var tResponse = await httpClient.GetAsync(ibptDadosRequisicao.LinkDownload);

            if (tResponse.IsSuccessStatusCode)
            {
                Stream content = await tResponse.Content.ReadAsStreamAsync();
                return content;
            }

            throw new ValmelorException("Erro ao fazer a requisição para download do arquivo");
        }

        /// <summary>
        /// Reads every .csv entry of the zip, drops each file's first line as a header and maps the
        /// first 13 semicolon-separated fields of each remaining line into an IbptJsonModel,
        /// returning all rows as one JSON array. Disposing the ZipArchive also disposes ZipIbpt,
        /// since it is opened without leaveOpen.
        /// </summary>
        public virtual async Task<string> ReadZipIbpts(Stream ZipIbpt)
        {
            using (ZipArchive archive = new ZipArchive(ZipIbpt, ZipArchiveMode.Read))
            {
                List<IbptJsonModel> ibpts = new();

                // The extension check ignores case, so ".CSV" entries are read too; every other
                // entry is skipped.
                IEnumerable<ZipArchiveEntry> csvFiles = archive.Entries.Where(entry => entry.FullName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase));

                foreach (ZipArchiveEntry csvFile in csvFiles)
                {
                    // Takes two capitals followed by two digits, a dot, a digit, a dot and a word
                    // character: for "TabelaSP24.1.A.csv" the result is "SP". With no match the
                    // value is empty and that file's rows get an empty sigla_estado.
                    string siglaEstado = Regex.Match(csvFile.FullName, @"[A-Z]{2}(?=\d{2}\.\d\.\w)").Groups[0].Value;

                    using (Stream stream = csvFile.Open())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // The flag is reset for each entry, so the header line of every CSV is
                        // dropped, not only the first file's.
                        bool isFirstLine = true;

                        while (!reader.EndOfStream)
                        {
                            string line = await reader.ReadLineAsync();
                            if (isFirstLine)
                            {
                                isFirstLine = false;
                            }
                            else if (line != null)
                            {
                                // A line with fewer than 13 fields makes the indexing below throw
                                // IndexOutOfRangeException; fields past the thirteenth are
                                // ignored.
                                string[] campos = line.Split(';');
                                ibpts.Add(new IbptJsonModel
                                {
                                    codigo = campos[0],
                                    ex = campos[1],
                                    tipo = campos[2],
                                    descricao = campos[3],
                                    nacional_federal = campos[4],
                                    importados_federal = campos[5],
                                    estadual = campos[6],
                                    municipal = campos[7],
                                    vigencia_inicio = campos[8],
                                    vigencia_fim = campos[9],
                                    chave = campos[10],
                                    versao = campos[11],
                                    fonte = campos[12],
                                    sigla_estado = siglaEstado
                                });
                            }
                        }
                    }
                }

                // System.Text.Json keeps the lowercase property names as they are, so the JSON
                // keys match IbptJsonModel exactly.
                return JsonSerializer.Serialize(ibpts);
            }
        }
        /// <summary>
        /// Finds the history row holding a cell equal to versaoAtual and sets status and link from
        /// that row's text; with no such cell the model comes back unchanged. It awaits nothing, so
        /// the returned task is already complete.
        /// </summary>
        private async static Task<IBPTRequisicaoModel> VerificaJaTemSolicitacao(string versaoAtual, string html, IBPTRequisicaoModel ibptDadosRequisicao)
        {
            if (html.Contains("<td>" + versaoAtual + "</td>"))
            {
                int indexTdVersao = html.IndexOf("<td>" + versaoAtual + "</td>");
                // The row starts at the last "<tr" before the cell; if there is none, indexAbreTr
                // is -1 and the Substring call below throws.
                int indexAbreTr = html.LastIndexOf("<tr", indexTdVersao);
                // The row ends where the next "<tr" begins; for the last row it falls back to the
                // closing "</tr>" and then to the end of the page.
                int indexFechaTr = html.IndexOf("<tr", indexTdVersao + 1);
                if (indexFechaTr < 0) indexFechaTr = html.IndexOf("</tr>", indexTdVersao);
                if (indexFechaTr < 0) indexFechaTr = html.Length;
                string stringResposta = html.Substring(indexAbreTr, indexFechaTr - indexAbreTr);

                // "Em processamento" is checked before "Download", so a row containing both is
                // treated as still processing.
                if (stringResposta.Contains("Em processamento"))
                {
                    ibptDadosRequisicao.StatusSolicitacao = Status_Solicitacao_enum.EM_PROCESSAMENTO;
                }
                else if (stringResposta.Contains("Download"))
                {
                    // The first href in the row is taken: for a row "<td>X</td><td><a
                    // href="/arq">Download</a></td>" LinkDownload becomes "/arq".
                    Regex regex_link = new Regex(@"href=""(.*?)""");
                    ibptDadosRequisicao.StatusSolicitacao = Status_Solicitacao_enum.DISPONIVEL_PARA_DOWNLOAD;

                    Match matchLink = regex_link.Match(stringResposta);

                    if (matchLink.Success)
                    {
                        ibptDadosRequisicao.LinkDownload = matchLink.Groups[1].Value;
                    }
                    else
                    {
                        throw new ValmelorException("Erro ao obter o link de download da versão atual");
                    }
                }
            }

            return ibptDadosRequisicao;
        }
    }
}
