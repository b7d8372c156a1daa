namespace TaldaNo.Enderecos
{
    /// <summary>The 27 federative units; 0 is "none", which the address validator rejects.</summary>
    public enum EstadoEnum
    {
        AC = 1, AL, AP, AM, BA, CE, DF, ES, GO, MA, MT, MS, MG, PA, PB, PR, PE, PI, RJ, RN, RS, RO, RR, SC, SP, SE, TO
    }
}
