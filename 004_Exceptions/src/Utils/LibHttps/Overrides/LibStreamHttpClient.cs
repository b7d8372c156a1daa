/*
 * Passes a response body through to the reader while keeping a copy of up to 1 MiB of it. When the
 * reader reaches the end of the stream, the copy is decoded as UTF-8 into the response log's body,
 * but only for a text content type. The body is logged only if the reader reads all the way to the
 * end.
 */
using System.Text;
using JaldaTo.Utils.LibHttps.Extensions;

namespace JaldaTo.Utils.LibHttps.Overrides
{
    /// <summary>Read-through stream over a response body that keeps the text of a string body for the log.</summary>
    public class LibStreamHttpClient : Stream
    {
        /// <summary>
        /// Cap on the bytes kept for the log. Reading itself is not limited: bytes past the cap
        /// still reach the caller.
        /// </summary>
        private const int MaxLogBytes = 1024 * 1024;
        private readonly Stream Inner;
        private readonly LibHttpResponseMessage? Response;
        private readonly MemoryStream Copy = new();
        /// <summary>
        /// Set at the first zero-length read, so the log body is written once and later reads copy
        /// nothing more.
        /// </summary>
        private bool Finished;

        public LibStreamHttpClient(Stream inner, LibHttpResponseMessage? response)
        {
            Inner = inner;
            Response = response;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => Inner.Length;
        public override long Position { get => Inner.Position; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = Inner.Read(buffer, offset, count);
            Track(buffer.AsSpan(offset, n));
            return n;
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            int n = await Inner.ReadAsync(buffer, cancellationToken);
            Track(buffer.Span.Slice(0, n));
            return n;
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            => ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        private void Track(ReadOnlySpan<byte> data)
        {
            if (Finished) return;
            if (data.Length == 0)
            {
                Finished = true;
                var log = Response?.LogRequestResponse.Response;
                // A content with no headers gives null here, which counts as text because of the
                // != false test. GetBuffer may be longer than the data written, so only
                // Copy.Length bytes are decoded.
                if (log != null && Response!.Content?.Headers.IsStringContentType() != false)
                    log.Body = Encoding.UTF8.GetString(Copy.GetBuffer(), 0, (int)Copy.Length);
                return;
            }
            if (Copy.Length < MaxLogBytes)
                Copy.Write(data.Slice(0, (int)Math.Min(data.Length, MaxLogBytes - Copy.Length)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
                Copy.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
