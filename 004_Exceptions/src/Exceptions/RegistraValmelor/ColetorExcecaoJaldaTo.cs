/*
 * Builds a DadosExcecao report for an error: it copies details of the exception when one is given,
 * then fills in program and runtime data, machine and hardware readings, and a list of the files
 * in the program folder. GetDadosExcecao is the entry point. It creates one DadosExcecao and
 * passes it in turn to each Preenche method, and each of those writes only its own part of that
 * shared object. Most of each step's work runs inside a try/catch. A step that fails writes the
 * error text into one of the report's own fields, or drops the rest of its work, so later steps
 * still run.
 */
using JaldaTo.Utils;
using JaldaTo.Utils.OS;
using JaldaTo.Exceptions.RegistraValmelor.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace JaldaTo.Exceptions.RegistraValmelor
{
    /// <summary>
    /// Coleta informações que serão registradas pelo valmelor_web
    /// </summary>
    public static class ColetorExcecaoJaldaTo
    {
        /// <summary>
        /// Coleta informações para envio ao log
        /// </summary>
        /// <param name="ex">Exceção que será registrada, para obter mais informações sobre erro que aconteceu (pode ser vazia)</param>
        /// <returns></returns>
        public static async Task<DadosExcecao> GetDadosExcecao(Exception ex = null)
        {
            // A fresh report is made for each call, so nothing carries over between errors.
            DadosExcecao dadosExcecao = new DadosExcecao();

            // ex is optional. When it is null, the exception fields keep the defaults that
            // DadosExcecao gives them.
            if (ex != null)
                PreencheDadosExcecao(dadosExcecao, ex);

            // The steps run one after another and each finishes before the next starts. Their
            // order matters only because PreencheDadosProcessos also writes ProcessosEmExecucao.
            await PreencheDadosSistema(dadosExcecao);

            await PreencheDadosProcessos(dadosExcecao);

            await PreencheDadosArquivos(dadosExcecao);

            return dadosExcecao;
        }
        /// <summary>
        /// Preenche as informações do sistema
        /// </summary>
        /// <param name="pDadosExecao">onde será preenchida as informações</param>
        /// <returns></returns>
        public static async Task PreencheDadosSistema(DadosExcecao pDadosExecao)
        {
            // dados refers to the Sistema object inside the report, so these assignments change
            // the report itself.
            var dados = pDadosExecao.Sistema;
            try
            {
                dados.NomePrograma = ProgramUtil.GetProgramFileName();
                dados.VersaoExecutavel = ProgramUtil.GetProgramVersion();
                dados.VersaoDotNet = ProgramUtil.GetDotnetVersion();
                dados.Localizacao = ProgramUtil.GetPathProgram();
                dados.ProgramaArquitetura = Environment.Is64BitProcess ? Arquitetura.x64 : Arquitetura.x86;
                dados.SOArquitetura = Environment.Is64BitOperatingSystem ? Arquitetura.x64 : Arquitetura.x86;
                dados.DataExecutavel = ProgramUtil.GetProgramData();
                dados.UsuarioSO = Environment.UserName;
            }
            catch (Exception ex)
            {
                // Fields set before the failure keep their values. The error text goes into
                // UsuarioSO, replacing anything already there.
                dados.UsuarioSO = "Não foi possível coletar as informações do sistema!\n" + ex.ToString();
            }
        }
        /// <summary>
        /// Preenchere os dados do proceso 
        /// </summary>
        /// <param name="pDadosExecao">onde será preenchido os dados</param>
        /// <returns></returns>
        public static async Task PreencheDadosProcessos(DadosExcecao pDadosExecao)
        {
            var processModel = pDadosExecao.Processo;
            // These two values are read outside the try block below, so they are filled in even
            // when the hardware queries fail.
            processModel.SOInformation = OSUtil.GetOSFriendlyName();
            processModel.ComputerName = Environment.MachineName;
            try
            {
                // One IHardwareInfo, obtained from the factory, serves every reading in this
                // block. If any call throws, the readings after it are skipped.
                IHardwareInfo hardwareInfo = HardwareInfoFactory.NewHardwareInfo();

                processModel.InformacoesProcessador = hardwareInfo.GetProcessorInformation();

                processModel.ProcessadorUtilizado = hardwareInfo.GetProcessorUsage();

                processModel.ProcessadorUtilizadoPrograma = hardwareInfo.GetProcessorUsageCurrentProgram();

                // Converts bytes to megabytes by dividing twice by 1024. For example,
                // 8,589,934,592 bytes gives 8192 MB.
                processModel.RamTotalMB = hardwareInfo.GetPhysicalMemoryBytes() / 1024.0 / 1024.0;

                processModel.RamDisponivelMB = hardwareInfo.GetFreePhysicalMemory();

                processModel.EspacoLivreDisco = hardwareInfo.GetFreeDiskSpace();

                // The list of running processes is stored at the top level of the report, not
                // inside Processo.
                pDadosExecao.ProcessosEmExecucao = hardwareInfo.GetProcessosEmExecucao();

                processModel.GuiResourcesGDICount = hardwareInfo.GetGuiResourcesGDICount();

                processModel.GuiResourcesGDIMax = hardwareInfo.GetGuiResourcesGDIMax();

                processModel.GuiResourcesUserCount = hardwareInfo.GetGuiResourcesUserCount();

                processModel.GuiResourcesUserMax = hardwareInfo.GetGuiResourcesUserMax();

                processModel.IsMemoryPagingEnabled = hardwareInfo.GetIsMemoryPagingEnabled();
            }
            catch (Exception ex)
            {
                // The error text replaces the processor description, and the readings taken before
                // the failure stay.
                processModel.InformacoesProcessador = "Não foi possível coletar as informações sobre o hardware do computador!\n" + ex.ToString();
            }
        }
        /// <summary>
        /// Preenche os dados de arquivos
        /// </summary>
        /// <param name="pDadosExecao">onde será preenchido os dados</param>
        /// <returns></returns>
        public static async Task PreencheDadosArquivos(DadosExcecao pDadosExecao)
        {
            // Only the files directly inside the program folder are listed, because
            // Directory.GetFiles with one argument does not search subfolders. Any exception stops
            // the loop silently, and the entries already added stay in the list.
            try
            {
                //Preenche os arquivos na pasta da aplicação 
                foreach (string file in Directory.GetFiles(ProgramUtil.GetPathProgram()))
                {
                    // Starts as an empty string, so the version is blank whenever it is not read.
                    string fileVersion = "";
                    // The version is read only when OperatingSystemLib.IsBrowser() returns false.
                    if (OperatingSystemLib.IsBrowser() == false)
                        fileVersion = FileVersionInfo.GetVersionInfo(file).ProductVersion;

                    FileInfo fileInfo = new FileInfo(file);

                    string name = Path.GetFileName(file);

                    // ProductVersion can be null, so Versao falls back to an empty string.
                    pDadosExecao.ArquivosNaPasta.Add(new ArquivoModel()
                    {
                        Nome = name,
                        TamanhoBytes = fileInfo.Length,
                        DataCriacao = fileInfo.CreationTime,
                        Versao = fileVersion ?? "",
                    });
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// preenche informações de exceção
        /// </summary>
        /// <param name="pDadosExcecao">onde será preenchido os dados</param>
        /// <param name="pException">a excessão que será coletada informações</param>
        public static void PreencheDadosExcecao(DadosExcecao pDadosExcecao, Exception pException)
        {
            // These five assignments run outside any try block. A try block protects only the data
            // collection and the stack walk below.
            pDadosExcecao.Exception.StringException = pException.ToString();

            pDadosExcecao.Exception.Message = pException.Message;

            pDadosExcecao.Exception.HResult = pException.HResult;

            pDadosExcecao.Exception.ExceptionType = pException.GetType().Name;

            // TargetSite can be null, for example when the exception was created but never thrown.
            // In that case an empty string is stored.
            pDadosExcecao.Exception.TargetSite = pException.TargetSite?.ToString() ?? "";

            try
            {
                // Collects the Data dictionaries from the whole chain of exceptions, and they are
                // stored in DadosExtras only if at least one is found.
                var listData = GetDataExceptions(pException);

                if (listData.Count > 0)
                    pDadosExcecao.DadosExtras.Add("Dados das exceções", listData, true);
            }
            catch (Exception ex)
            {
                // Uses the same key as the success path, so a report holds just one of the two
                // entries.
                pDadosExcecao.DadosExtras.Add("Dados das exceções", "Não foi possível coletar os dados das exceções: " + ex.ToString(), true);
            }

            try
            {
                // Passing true asks for file, line and column information. Frames without symbols
                // report 0 for these.
                StackTrace stackTrace = new StackTrace(pException, true);

                for (int i = 0; i < stackTrace.FrameCount; i++)
                {
                    var stack = stackTrace.GetFrame(i);

                    // stack can be null, so the line and column are nullable and fall back to 0
                    // when the frame is added.
                    var linha = stack?.GetFileLineNumber();

                    var coluna = stack?.GetFileColumnNumber();

                    // Uses the type that declared the method, and ExtractBracketed keeps only the
                    // text inside its first angle brackets.
                    var classe = ExtractBracketed(stack?.GetMethod()?.ReflectedType?.FullName ?? "");

                    var method = ExtractBracketed(stack?.GetMethod()?.Name ?? "");

                    if (!classe.IsEmpty() || !method.IsEmpty())
                    {
                        pDadosExcecao.Exception.StackTrace.Add(new ExceptionStack()
                        {
                            ClassName = classe,
                            MethodName = method,
                            LineNumber = linha ?? 0,
                            ColumnNumber = coluna ?? 0
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is appended to StringException, and any frames added before it
                // remain in the list.
                pDadosExcecao.Exception.StringException += "\n\n---------------\nNão foi possível coletar o stack da exceção: " + ex.ToString();
            }
        }

        /// <summary>
        /// Works recursively. It adds this exception's Data, then the results for the
        /// InnerException chain, then the results for each other inner exception when this is an
        /// AggregateException.
        /// </summary>
        static List<object> GetDataExceptions(Exception exception)
        {
            List<object> listData = new List<object>();

            if (exception.Data.IsNotEmpty())
            {
                listData.Add(exception.Data);
            }

            var inner = exception.InnerException;
            if (inner != null)
            {
                listData.AddRange(GetDataExceptions(inner));
            }

            if (exception is AggregateException aggregateEx)
            {
                // AggregateException.InnerException is the first item of InnerExceptions, so it is
                // skipped here to avoid visiting it twice.
                aggregateEx.InnerExceptions.Where(aggregateInner => aggregateInner != exception.InnerException)
                    .ForEach(oInner =>
                    {
                        listData.AddRange(GetDataExceptions(oInner));
                    });
            }

            return listData;
        }

        /// <summary>
        /// For example, "&lt;Run&gt;b__3_0" becomes "Run", and "Main", which has no '&lt;', is
        /// returned unchanged. A '&lt;' with no matching '&gt;' gives no match, and the result is
        /// then empty.
        /// </summary>
        static string ExtractBracketed(string str)
        {
            string result = "";

            try
            {
                if (str.IndexOf('<') > -1)
                {
                    result = Regex.Match(str, @"\<([^>]*)\>").Groups[1].Value;
                }
                else
                {
                    result = str;
                }
            }
            catch
            { }

            // An empty result is replaced by the literal "'Emtpy'", so this method never returns
            // an empty string.
            if (result == string.Empty)
                return "'Emtpy'";

            return result;
        }
    }
}
