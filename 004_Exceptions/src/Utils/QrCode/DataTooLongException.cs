/*
 * Exception for a QR payload larger than the standard allows. Its message names the ECC level, the
 * encoding mode and the byte limit.
 */
using System;

namespace JaldaTo.Utils.QrCode
{
    public class DataTooLongException : Exception
    {
        public DataTooLongException(string eccLevel, string encodingMode, int maxSizeByte)
            : base(String.Format("The given payload exceeds the maximum size of the QR code standard. The maximum size allowed for the choosen paramters (ECC level={0}, EncodingMode={1}) is {2} byte.", eccLevel, encodingMode, maxSizeByte)) { }

        /// <summary>
        /// When the caller pinned a version, it is added to the message. The arguments fill
        /// placeholders 0 to 3 in order.
        /// </summary>
        public DataTooLongException(string eccLevel, string encodingMode, int version, int maxSizeByte)
            : base(String.Format("The given payload exceeds the maximum size of the QR code standard. The maximum size allowed for the choosen paramters (ECC level={0}, EncodingMode={1}, FixedVersion={2}) is {3} byte.", eccLevel, encodingMode, version, maxSizeByte)) { }
    }
}
