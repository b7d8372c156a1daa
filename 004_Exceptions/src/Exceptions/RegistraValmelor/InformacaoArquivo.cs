using System;
using System.Collections.Generic;

namespace JaldaTo.Exceptions.RegistraValmelor
{
    /// <summary>
    /// Reponsável por montar uma tabela que será usada no html
    /// </summary>
    public class InformacaoArquivo
    {
        /// <summary>
        /// monta uma tabela em html com as informaçções da lista
        /// </summary>
        /// <param name="arquivosNaPasta">lista que será usada</param>
        /// <returns></returns>
        public static string Get(List<ArquivoModel> arquivosNaPasta)
        {
            // Header row for the file table. One tr per file is appended before the closing tbody.
            string table = @"<table border=""1"" cellpadding = ""0"" class=""table"" style=""width:100%""><thead class=""thead-dark""><tr><th scope=""col"">Arquivo</th><th scope=""col"">Criado em</th><th scope=""col"">Tamanho</th><th scope=""col"">Versao</th></thead><tbody></tr>";

            foreach (ArquivoModel arquivo in arquivosNaPasta)
            {
                table += ProcessFile(arquivo);
            }

            table += "</tbody></table>";

            return table;
        }

        /// <summary>
        /// monta uma tabela em html com uma linha da lista
        /// </summary>
        /// <param name="arquivo">linha que será usada</param>
        /// <returns></returns>
        public static string ProcessFile(ArquivoModel arquivo)
        {
            string name = arquivo.Nome;

            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            decimal len = arquivo.TamanhoBytes;
            int order = 0;
            // Divides by 1024 until the value is below 1024 or the unit reaches TB. For example,
            // 1536 bytes gives "1.5 KB", while 2048 TB stays "2048 TB". The decimal type keeps the
            // fraction.
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }

            // "0.##" shows up to two decimals and drops trailing zeros, so 1 byte gives "1 B".
            string size = String.Format("{0:0.##} {1}", len, sizes[order]);
            string date = arquivo.DataCriacao.ToString();

            return $"<tr><td>{name}</td><td>{date}</td><td>{size}</td><td>{arquivo.Versao}</td></tr>";
        }
    }
}
