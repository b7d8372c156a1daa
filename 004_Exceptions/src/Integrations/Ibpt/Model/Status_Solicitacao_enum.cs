/*
 * Stages of a request: none, processing, ready to download.
 */
namespace JaldaTo.Integrations.IBPT.Model
{
    public enum Status_Solicitacao_enum
    {
        NENHUMA,
        EM_PROCESSAMENTO,
        DISPONIVEL_PARA_DOWNLOAD
    }
}
