/*
 * An assembly attribute that carries a version text together with an optional integer form of it.
 */
namespace JaldaTo.Applications.Versions
{
    /// <summary>A program version of the vendor's own, beside the assembly version.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class CustomVersionAttribute : Attribute
    {
        public string Version { get; }
        public int? IntVersion { get; }

        public CustomVersionAttribute(string version)
        {
            Version = version;
            // All digits of the text are joined, so "1.2.10" gives 1210. Text with no digits, or
            // digits beyond the int range, gives null.
            IntVersion = int.TryParse(new string(version.Where(char.IsDigit).ToArray()), out var v) ? v : null;
        }

        /// <summary>
        /// Here the integer form is taken as given, with no link to the text checked.
        /// </summary>
        public CustomVersionAttribute(string version, int intVersion)
        {
            Version = version;
            IntVersion = intVersion;
        }
    }
}
