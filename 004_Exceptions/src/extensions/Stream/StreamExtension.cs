/*
 * Rewinds and copies streams. ResetStream rewinds when the stream can seek, and both copy methods
 * rewind first so the whole content is copied, not just what remains after earlier reads.
 */
namespace JaldaTo
{
    public static class StreamExtension
    {
        /// <summary>Moves a seekable stream back to its start.</summary>
        public static Stream ResetStream(this Stream pStream)
        {
            if (pStream.CanSeek)
                pStream.Position = 0;
            return pStream;
        }

        /// <summary>A seekable in-memory copy of the whole stream, positioned at 0.</summary>
        public static async Task<Stream> CreateMemoryStream(this Stream? pStream)
        {
            var ms = new MemoryStream();
            if (pStream != null)
            {
                // Rewound before copying so earlier reads do not cut the copy, and again after so
                // the source can be read again; a non-seekable source is copied from its current
                // position.
                pStream.ResetStream();
                await pStream.CopyToAsync(ms);
                pStream.ResetStream();
            }
            ms.Position = 0;
            return ms;
        }

        public static async Task<byte[]> ToArray(this Stream pStream)
        {
            // A MemoryStream returns its whole contents whatever its position, without a copy
            // through a second stream.
            if (pStream is MemoryStream m)
                return m.ToArray();
            pStream.ResetStream();
            using var ms = new MemoryStream();
            await pStream.CopyToAsync(ms);
            return ms.ToArray();
        }
    }
}
