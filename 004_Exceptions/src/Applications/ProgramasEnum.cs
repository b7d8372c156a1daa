namespace JaldaTo.Applications
{
    /// <summary>The vendor's programs; the value is the program id sent to the vendor portal.</summary>
    public enum ProgramasEnum
    {
        NAO_IDENTIFICADO = 0,
        VALMELOR_API = 1,
        VALMELOR_SIMPLES = 2,
        Caronte = 3,
    }
}
