/*
 * Deprecated static entry point that forwards GetPathProgram to ProgramUtil.
 */
using System;

namespace JaldaTo.Utils
{
    [Obsolete("Utilize o ProgramUtil")]
    public static class Program
    {
        public static string GetPathProgram() {
            return ProgramUtil.GetPathProgram();
        }
    }
}
