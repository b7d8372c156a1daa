/*
 * Gives a readable OS name: on Linux the PRETTY_NAME from /etc/os-release, otherwise the runtime's
 * OS description.
 */
using System.Runtime.InteropServices;

namespace JaldaTo.Utils.OS
{
    public static class OSUtil
    {
        /// <summary>A readable name of the operating system, e.g. "Debian GNU/Linux 12 (bookworm)" or "Microsoft Windows 10.0.19045".</summary>
        public static string GetOSFriendlyName()
        {
            // IO and access errors while reading the file are swallowed, so the method falls back
            // instead of throwing.
            try
            {
                if (OperatingSystem.IsLinux() && File.Exists("/etc/os-release"))
                {
                    // Surrounding quotes are trimmed: PRETTY_NAME="X Linux 1" gives X Linux 1.
                    var pretty = File.ReadAllLines("/etc/os-release")
                        .FirstOrDefault(l => l.StartsWith("PRETTY_NAME="))?.Substring("PRETTY_NAME=".Length).Trim('"');
                    // A missing or blank value falls through to the runtime description.
                    if (!pretty.IsEmpty())
                        return pretty!;
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return RuntimeInformation.OSDescription.Trim();
        }
    }
}
