/*
 * Processor architectures: 32-bit x86 or 64-bit x64.
 */
namespace JaldaTo
{
    public enum Arquitetura
    {
        x86,
        x64
    }
}
