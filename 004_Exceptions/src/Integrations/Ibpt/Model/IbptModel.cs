/*
 * Holds the IBPT data shapes: one CSV row as serialized to JSON, and the request state passed
 * between the calls of IbptImportadorService.
 */
using System.Collections.Generic;

namespace JaldaTo.Integrations.IBPT.Model
{
    public class IbptJsonModel
    {
        public string codigo { get; set; } = "";
        public string ex { get; set; } = "";
        public string tipo { get; set; } = "";
        public string descricao { get; set; } = "";
        public string nacional_federal { get; set; } = "";
        public string importados_federal { get; set; } = "";
        public string estadual { get; set; } = "";
        public string municipal { get; set; } = "";
        public string vigencia_inicio { get; set; } = "";
        public string vigencia_fim { get; set; } = "";
        public string chave { get; set; } = "";
        public string versao { get; set; } = "";
        public string fonte { get; set; } = "";
        /// <summary>
        /// Not one of the CSV columns; filled from the state code in the zip entry's file name.
        /// </summary>
        public string sigla_estado { get; set; } = "";
    }

    //https://deolhonoimposto.ibpt.org.br/
    public class IBPTRequisicaoModel
    {
        public string VersaoAtual { get; set; } = "";
        /// <summary>
        /// Raw Set-Cookie values from the login response, later joined with "; " into a single
        /// Cookie header.
        /// </summary>
        public List<string> Cookies { get; set; } = new();
        public Status_Solicitacao_enum StatusSolicitacao { get; set; }
        /// <summary>
        /// Null until a history row with Download yields an href; then used as the request path for
        /// the zip.
        /// </summary>
        public string? LinkDownload { get; set; }
    }
}
