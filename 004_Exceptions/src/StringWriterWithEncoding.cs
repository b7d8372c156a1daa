using System.Globalization;
using System.Text;

namespace JaldaTo
{
    /// <summary>A StringWriter that reports the given encoding (used for the XML declaration).</summary>
    public class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding _encoding;

        public StringWriterWithEncoding(Encoding encoding) : base(CultureInfo.InvariantCulture)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// XmlWriter writes this encoding into the declaration; StringWriter's own would be UTF-16.
        /// </summary>
        public override Encoding Encoding => _encoding;
    }
}
