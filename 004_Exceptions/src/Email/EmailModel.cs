/*
 * Data holders for an email message and its attachments, with recipient lists, custom headers and
 * delivery and read-receipt flags.
 */
using System.Collections.Generic;
using System.IO;

namespace JaldaTo.Email
{
    public class EmailModel
    {
        public string Id { get; set; }
        public string Assunto { get; set; }
        public string From { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
        public List<string> BCC { get; set; }
        public List<string> CC { get; set; }

        public Dictionary<string, string> Header { get; set; }

        public List<EmailAnexoModel> Anexos { get; set; }

        public bool ConfirmacaoEntrega { get; set; }
        public bool ConfirmacaoLeitura { get; set; }
    }

    public class EmailAnexoModel
    {
        /// <summary>
        /// Defaults give an attachment an empty name and an empty stream, so one with no data set
        /// still has non-null values.
        /// </summary>
        public string FileName { get; set; } = "";
        public string ContentType { get; set; }
        public Stream FileStream { get; set; } = Stream.Null;
    }

}
