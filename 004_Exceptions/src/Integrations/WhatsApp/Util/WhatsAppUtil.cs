/*
 * Helpers for WhatsApp integrations. They turn phone numbers into international digits and pick a
 * MIME type from a file name's extension.
 */
namespace JaldaTo.Integrations.WhatsApp.Util
{
    public static class WhatsAppUtil
    {
        /// <summary>Digits only, with Brazil's country code 55 put in front of a national number (10 or 11 digits).</summary>
        public static string PhoneNumberFormat(string? pPhone)
        {
            // Non-digits and leading zeros go, so "(011) 98765-4321" becomes 11987654321 before
            // the length check.
            var digits = (pPhone ?? "").ApenasNumeros().TrimStart('0');
            // Only 10 or 11 digits get the prefix: 11987654321 becomes 5511987654321. A number
            // that already has 55 in front (12 or 13 digits) is left as it is.
            if (digits.Length is 10 or 11)
                digits = "55" + digits;
            return digits;
        }

        public static string GetMimeType(string? pFileName)
        {
            // A null name gives an empty extension. Lower-casing makes ".PDF" match ".pdf".
            var ext = Path.GetExtension(pFileName ?? "").ToLowerInvariant();
            // Any unlisted or missing extension falls back to application/octet-stream.
            return ext switch
            {
                ".pdf" => "application/pdf",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".webp" => "image/webp",
                ".txt" => "text/plain",
                ".csv" => "text/csv",
                ".xml" => "application/xml",
                ".json" => "application/json",
                ".zip" => "application/zip",
                ".doc" => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                ".xls" => "application/vnd.ms-excel",
                ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                ".mp3" => "audio/mpeg",
                ".mp4" => "video/mp4",
                _ => "application/octet-stream",
            };
        }
    }
}
