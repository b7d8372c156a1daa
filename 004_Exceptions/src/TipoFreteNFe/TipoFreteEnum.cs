namespace JaldaTo.TipoFreteNFe
{
    /// <summary>NF-e freight modality (modFrete); the value is the NF-e code.</summary>
    public enum TipoFreteEnum
    {
        CIF = 0,
        FOB = 1,
        Terceiros = 2,
        Remetente = 3,
        Destinatario = 4,
        /// <summary>
        /// Code 9 means no freight; codes 5 to 8 are not listed.
        /// </summary>
        SemFrete = 9
    }
}
