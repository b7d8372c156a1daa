/*
 * Finds an embedded resource stream in an assembly, first by exact manifest name and then by name
 * suffix.
 */
using System.Reflection;

namespace JaldaTo
{
    public static class AssemblyExtension
    {
        /// <summary>An embedded resource by its full name, or by the end of its name.</summary>
        public static Stream? GetResourceStream(this Assembly pAssembly, string pResourceName)
        {
            var stream = pAssembly.GetManifestResourceStream(pResourceName);
            if (stream != null)
                return stream;
            // The suffix search ignores case and also tries the name with "/" and "\" turned into
            // ".", so "Data/x.json" matches "Root.Data.x.json". The first match in manifest order
            // wins.
            var name = pAssembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(pResourceName, StringComparison.OrdinalIgnoreCase)
                                     || n.EndsWith(pResourceName.Replace('/', '.').Replace('\\', '.'), StringComparison.OrdinalIgnoreCase));
            // Null when nothing matches.
            return name == null ? null : pAssembly.GetManifestResourceStream(name);
        }
    }
}
