/*
 * Turns a DadosExcecao into an HTML page. It loads an HTML template that is embedded in the
 * assembly, then replaces each "|Name|" placeholder in it with table cells, rows or blocks built
 * from one part of the report. Each section has its own try/catch. A section that fails inserts a
 * short error message in place of its content, so one bad field does not stop the whole page. A
 * single StringBuilder, tmpText, is reused and cleared between sections. Helper methods escape
 * values, format component names, and build nested lists for component trees.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace JaldaTo.Exceptions.RegistraValmelor
{
    /// <summary>
    /// reponsável por converter dados de uma exceção e outras variáveis em HTML
    /// </summary>
    public static class HtmlExcecao
    {
        /// <summary>
        /// Retorna um string contendo o código HTML com as informações da exceção
        /// </summary>
        /// <param name="pDadosExcecao">possui os dados que serão registrados no HTML</param>
        /// <returns></returns>
        public static async Task<string> GetHtmlExcecao(DadosExcecao pDadosExcecao)
        {
            // corpoHtml holds the whole template, and StringBuilder.Replace changes every copy of
            // a placeholder in it.
            StringBuilder corpoHtml = new StringBuilder();
            // Reused for every section. Each section clears it before use, except the first, which
            // gets it new.
            StringBuilder tmpText = new StringBuilder();

            // If the resource is missing, the template is empty, so no placeholder is found and
            // the method returns an empty string.
            corpoHtml.AppendLine(await GetFileHtmlExcecao());

            #region Dados da empresa

            try
            {
                tmpText.AppendLine("<td>" + EscapeHtml(pDadosExcecao.Empresa.Nome) + "</td>");
                tmpText.AppendLine("<td>" + EscapeHtml(pDadosExcecao.Empresa.Usuario) + "</td>");
                tmpText.AppendLine("<td>" + EscapeHtml(pDadosExcecao.Empresa.Email) + "</td>");
                tmpText.AppendLine("<td>" + EscapeHtml(pDadosExcecao.Internet.IpExterno) + "</td>");
                // If any of the four values above throws, the whole company section becomes the
                // error message instead.
                corpoHtml.Replace("|DadosEmpresa|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|DadosEmpresa|", "Não foi possível coletar os dados da empresa: " + ex.Message);
            }
            #endregion

            #region Dados do sistema

            try
            {
                // The values in this section go in without EscapeHtml. Null values become empty
                // text through string concatenation.
                tmpText.Clear();
                tmpText.AppendLine("<td>" + pDadosExcecao.Sistema.NomePrograma + "</td>");
                tmpText.AppendLine("<td>" + pDadosExcecao.Sistema.VersaoExecutavel + "</td>");
                tmpText.AppendLine("<td>" + pDadosExcecao.Sistema.VersaoPrograma + "</td>");
                tmpText.AppendLine("<td>" + pDadosExcecao.Sistema.VersaoBancoDados + "</td>");
                tmpText.AppendLine("<td>" + pDadosExcecao.Sistema.Localizacao + "</td>");
                tmpText.AppendLine("<td>" + pDadosExcecao.Sistema.VersaoDotNet + "</td>");
                tmpText.AppendLine("<td>" + (pDadosExcecao.Sistema.FormularioEmNovoProcesso ? "Sim" : "Não") + "</td>");
                tmpText.AppendLine("<td>" + pDadosExcecao.Sistema.ProgramaArquitetura.ToString() + "</td>");
                tmpText.AppendLine("<td>" + pDadosExcecao.Sistema.SOArquitetura.ToString() + "</td>");
                corpoHtml.Replace("|DadosSistema|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|DadosSistema|", "Não foi possível coletar os dados do sistema: " + ex.Message);
            }
            #endregion

            #region SQL / XML 

            try
            {
                // Holds the SQL or XML text that was collected, to which DadosExtras is added as
                // indented JSON when it has entries.
                string sqlOuXml = pDadosExcecao.DadosColetados;

                if (!pDadosExcecao.DadosExtras.IsEmpty())
                    sqlOuXml = sqlOuXml.StrCat("\n", JsonLib.JsonSerialize(pDadosExcecao.DadosExtras, new JsonSerializerOptions(JsonLib.DefaultOptions) { WriteIndented = true }));

                // The combined text is escaped and wrapped in pre so its line breaks show. When it
                // is empty, the placeholder is removed.
                corpoHtml.Replace("|XMlouSQL|", sqlOuXml.IsEmpty() ? "" : "<pre>" + sqlOuXml.EscapeToHtml() + "</pre>");
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|XMlouSQL|", "Não foi possível coletar o SQL/XML: " + ex.Message);
            }
            #endregion

            #region Pilha de log do sistema

            try
            {
                tmpText.Clear();
                // EscapeHtml turns a null log into an empty cell instead of throwing.
                tmpText.AppendLine("<td>" + EscapeHtml(pDadosExcecao.SqlsUsuario) + "</td>");
                corpoHtml.Replace("|LogPilhaSql|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|LogPilhaSql|", "Não foi possível coletar a pilha de log do SQL: " + ex.Message);
            }

            #endregion

            #region Pilha de sqls

            try
            {
                tmpText.Clear();
                tmpText.AppendLine("<td>" + EscapeHtml(pDadosExcecao.SqlsGeral) + "</td>");
                corpoHtml.Replace("|LogSqlComando|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|LogSqlComando|", "Não foi possível coletar a pilha SQL: " + ex.Message);
            }

            #endregion


            #region Arquivos na pasta do programa

            // The clear and the Replace below sit outside the try block, so this placeholder is
            // replaced even when building the file table fails.
            tmpText.Clear();
            try
            {
                // InformacaoArquivo.Get builds a complete inner table with one row per file.
                tmpText.AppendLine("<td>" + InformacaoArquivo.Get(pDadosExcecao.ArquivosNaPasta) + "</td>");
            }
            catch (Exception ex)
            {
                // On failure the cell shows the exception's stack trace, not its message.
                tmpText.AppendLine("<td>" + ex.StackTrace + "</td>");
            }

            corpoHtml.Replace("|LogInformacaoArquivo|", tmpText.ToString());

            #endregion


            #region Dados da interrupção
            tmpText.Clear();
            try
            {
                // The rows are built one at a time. If a null field throws, the rows already added
                // stay and an ERRO row follows them.
                tmpText.AppendLine("<tr><td>Data</td><td>" + pDadosExcecao.DataOcorrencia.ToString() + "</td></tr>");
                tmpText.AppendLine("<tr><td>Tipo</td><td>" + pDadosExcecao.Exception.ExceptionType + "</td></tr>");
                // HResult is an integer, so the text has no line breaks to convert. Message and
                // TargetSite are escaped before their newlines become br tags.
                tmpText.AppendLine("<tr><td>HResult</td><td>" + pDadosExcecao.Exception.HResult.ToString().Replace(Environment.NewLine, "<br>") + "</td></tr>");
                tmpText.AppendLine("<tr><td>Mensagem</td><td>" + pDadosExcecao.Exception.Message.ToString().EscapeToHtml().Replace(Environment.NewLine, "<br>") + "</td></tr>");
                tmpText.AppendLine("<tr><td>TargetSite</td><td>" + pDadosExcecao.Exception.TargetSite.EscapeToHtml().Replace(Environment.NewLine, "<br>") + "</td></tr>");
                // The full exception text is escaped and placed in pre, which keeps its original
                // line layout.
                tmpText.AppendLine("<tr><td>Exceção</td><td><pre>" + pDadosExcecao.Exception.StringException.EscapeToHtml() + "</pre></td></tr>");
            }
            catch (Exception ex)
            {
                tmpText.AppendLine("<tr><td>ERRO!</td><td>Não foi possivel acessar os dados da interrupção!" + Environment.NewLine + ex.StackTrace + "</td></tr>");
            }

            corpoHtml.Replace("|Interrupcao|", tmpText.ToString());

            #endregion

            #region Pilha de execução

            tmpText.Clear();
            try
            {
                // Adds one table row per frame that was collected, in the order the frames appear
                // in the trace.
                pDadosExcecao.Exception.StackTrace.ForEach(stack =>
                {
                    tmpText.AppendLine("<tr>");
                    tmpText.AppendLine("<td>" + EscapeHtml(stack.ClassName) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(stack.MethodName) + "</td>");
                    tmpText.AppendLine("<td>" + stack.LineNumber.ToString() + "</td>");
                    tmpText.AppendLine("<td>" + stack.ColumnNumber.ToString() + "</td>");
                    tmpText.AppendLine("</tr>");
                });
            }
            catch (Exception ex)
            {
                tmpText.AppendLine("<tr><td>Não foi possível coletar as informações sobre a pilha da interrupção!" + Environment.NewLine + ex.StackTrace + "</td></tr>");
            }

            // Replaced outside the try block, so a partial list of frames plus the error row still
            // reaches the page.
            corpoHtml.Replace("|Pilha|", tmpText.ToString());

            #endregion

            #region Hardware/SO/Informações do Computador


            try
            {
                tmpText.Clear();
                tmpText.AppendLine("<tr><td>Nome Computador</td><td>" + pDadosExcecao.Processo.ComputerName + "</td></tr>");
                tmpText.AppendLine("<tr><td>Sistema Operacional</td><td>" + pDadosExcecao.Processo.SOInformation + "</td></tr>");
                // The language is read from the current thread's culture when the page is built,
                // not from the report.
                tmpText.AppendLine("<tr><td>Idioma</td><td>" + CultureInfo.CurrentCulture.Name + "</td></tr>");
                tmpText.AppendLine("<tr><td>Processador<br>Ocupação Total / Programa</td><td>" + pDadosExcecao.Processo.InformacoesProcessador + "<br>" + pDadosExcecao.Processo.ProcessadorUtilizado.ToString() + "% / " + pDadosExcecao.Processo.ProcessadorUtilizadoPrograma.ToString() + "%</td></tr>");
                // Converts megabytes to gigabytes by dividing by 1024. For example, 8192 MB is
                // shown as "8GB".
                tmpText.AppendLine("<tr><td>Memória RAM Total / Disponível</td><td>" + ((pDadosExcecao.Processo.RamTotalMB / 1024.0).ToString()) + "GB / " + ((pDadosExcecao.Processo.RamDisponivelMB / 1024.0).ToString()) + "GB </td></tr>");
                tmpText.AppendLine("<tr><td>Disco Rígido<br>Unidade / Espaço Total/ Espaço livre</td><td>" + pDadosExcecao.Processo.EspacoLivreDisco + "</td></tr>");

                // The virtual memory row appears only when the paging state is known.
                if (pDadosExcecao.Processo.IsMemoryPagingEnabled.HasValue)
                    tmpText.AppendLine("<tr><td>Memória Virtual</td><td>" + (pDadosExcecao.Processo.IsMemoryPagingEnabled.Value ? "Ativada" : "Desativada") + "</td></tr>");

                corpoHtml.Replace("|Computador|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|Computador|", "Não foi possível coletar informações sobre o computador: " + ex.Message);
            }
            #endregion


            #region Log de funcionamento
            try
            {
                tmpText.Clear();
                tmpText.AppendLine("<td>" + EscapeHtml(pDadosExcecao.Sistema.LogsDoDia) + "</td>");
                corpoHtml.Replace("|LogFuncionamento|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|LogFuncionamento|", "Não foi possível coletar o log do dia: " + ex.Message);
            }
            #endregion



            #region Executáveis abertos

            try
            {
                tmpText.Clear();
                // One row per process that was collected. An exception from any row replaces the
                // whole section with the error message.
                foreach (var oProcesso in pDadosExcecao.ProcessosEmExecucao)
                {
                    tmpText.AppendLine("<tr>");
                    tmpText.AppendLine("<td>" + oProcesso.Nome + "</td>");
                    tmpText.AppendLine("<td>" + oProcesso.RamUtilizadaMB.ToString() + " </td>");
                    // This column is the process's share of total RAM as a fraction rounded to two
                    // places, not a percentage. For example, 512 MB of 8192 MB gives 0.06.
                    tmpText.AppendLine("<td>" + Math.Round(oProcesso.RamUtilizadaMB / pDadosExcecao.Processo.RamTotalMB, 2).ToString() + "</td>");
                    tmpText.AppendLine("<td>" + oProcesso.ProcessadorUtilizado.ToString() + "</td>");
                    tmpText.AppendLine("</tr>");
                }

                corpoHtml.Replace("|Processos|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|Processos|", "Não foi possível coletar os processos em execução: " + ex.Message);
            }
            #endregion


            #region Processos do banco oracle

            try
            {
                tmpText.Clear();
                // Columns are read by name. If a column named here is missing from the DataTable,
                // an exception is thrown and the whole section becomes the error message.
                foreach (DataRow oLinha in pDadosExcecao.ProcessosAbertosBanco.Rows)
                {
                    tmpText.AppendLine("<tr>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["ID Conexão"].ToString().Trim()) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["Nome do banco"].ToString().Trim()) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["Status"].ToString().Trim()) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["Nome Bloqueador"].ToString().Trim()) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["Data Login"].ToString().Trim()) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["Data Última Execução"].ToString().Trim()) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["Máquina"].ToString().Trim()) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["Aplicativo"].ToString().Trim()) + "</td>");
                    tmpText.AppendLine("<td>" + EscapeHtml(oLinha["Usuário"].ToString().Trim()) + "</td>");
                    // Each query is put in a div with a checkbox in front of it, so the template's
                    // styles can show or hide the query.
                    tmpText.AppendLine(string.Format("<td><input type=\"checkbox\" id=\"mostrar\" name=\"\"><div class=\"consulta\">{0}</div></td>", EscapeHtml(oLinha["Consulta"])));
                    tmpText.AppendLine("</tr>");
                }

                corpoHtml.Replace("|Processos Banco|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|Processos Banco|", "Não foi possível coletar os processos do banco de dados: " + ex.Message);
            }
            #endregion


            #region Pilha de Controles

            try
            {
                tmpText.Clear();

                // Each top-level component gets its own table with its name and details in the
                // header row.
                foreach (var oControl in pDadosExcecao.PilhaComponentes)
                {
                    tmpText.AppendLine("<table class='gridZebrado' style='margin:4px; width: 100%'>");
                    tmpText.AppendLine("<tr><th>" + InformacaoCompoente(oControl) + " </th></tr>");

                    foreach (var oControlChild in oControl.Children)
                    {
                        // A child that has children of its own is drawn as a nested list by
                        // ComponenteTextoDentroPanel. A child with no children is drawn as a plain
                        // row.
                        if (oControlChild.Children.Count > 0)
                        {
                            tmpText.AppendLine("<tr><td><table class='gridZebrado' style='width: 100%'><tr><td>" + ComponenteTextoDentroPanel(oControlChild) + "</td></tr></table></td></tr>");
                        }
                        else
                        {
                            tmpText.AppendLine("<tr><td>" + InformacaoCompoente(oControlChild) + "</td></tr>");
                        }
                    }

                    tmpText.AppendLine("</table>");
                }
                corpoHtml.Replace("|PilhaComponente|", tmpText.ToString());
            }
            catch (Exception ex)
            {
                corpoHtml.Replace("|PilhaComponente|", "Não foi possível coletar a pilha de componentes: " + ex.Message);
            }
            #endregion

            // Trimming removes the whitespace added by AppendLine at the start and end of the
            // page.
            return corpoHtml.ToString().Trim();
        }

        static async Task<string> GetFileHtmlExcecao()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            // The name of the embedded resource is fixed here. Renaming or moving the HTML file
            // changes that name, and the template is then not found.
            string resourceName = "JaldaTo.Exceptions.RegistraValmelor.Html.InformacaoExcecao.html";

            // Falls back to Stream.Null when no stream comes back, so the reader returns an empty
            // string instead of throwing.
            using (Stream stream = assembly.GetResourceStream(resourceName) ?? Stream.Null)
            using (StreamReader reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Returns an empty string for a null value, or for a value whose ToString returns null.
        /// Otherwise it escapes the text.
        /// </summary>
        static string EscapeHtml(object valor)
        {
            return valor?.ToString()?.EscapeToHtml() ?? "";
        }

        /// <summary>
        /// Formats a component as "Nome: Informacoes" with both parts trimmed. A null Nome or
        /// Informacoes throws, and the calling section catches it.
        /// </summary>
        static string InformacaoCompoente(ComponenteModel control)
        {
            return (control.Nome.Trim() + ": " + control.Informacoes.Trim());
        }

        /// <summary>
        /// Calls itself for every child that has children, so trees of any depth become nested ul
        /// lists.
        /// </summary>
        static string ComponenteTextoDentroPanel(ComponenteModel panelControl)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("<ul class='myUL'>");
            // The span with the grupo class holds the panel's own label, and its children go in
            // the nested list that follows.
            stringBuilder.AppendLine("<li><span class='grupo'>" + InformacaoCompoente(panelControl));
            stringBuilder.AppendLine("</span><ul class='nested'>");

            foreach (var control in panelControl.Children)
            {
                if (control.Children.Count > 0)
                {
                    stringBuilder.AppendLine("<li>" + ComponenteTextoDentroPanel(control) + "</li>");
                }
                else
                {
                    stringBuilder.AppendLine("<li>" + InformacaoCompoente(control) + "</li>");
                }
            }

            // Closes the nested list, the list item and the outer list opened above, in that
            // order.
            stringBuilder.AppendLine("</ul></li></ul>");

            return stringBuilder.ToString();
        }
    }
}
