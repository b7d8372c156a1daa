using System.Collections;
using System.IO.Compression;

namespace JaldaTo.Utils.QrCode
{
    public enum Compression
    {
        Uncompressed,
        Deflate,
        GZip
    }

    /// <summary>
    /// The module matrix of a QR code (as in QRCoder): (21 + 4·(version−1)) modules a side plus a quiet zone of 4 on each side,
    /// with a raw form "QRR", side length, then the modules packed 8 a byte (optionally deflated or gzipped).
    /// </summary>
    public class QRCodeData : IDisposable
    {
        public List<BitArray> ModuleMatrix { get; set; }
        public int Version { get; private set; }

        public QRCodeData(int version)
        {
            if (version < 1 || version > 40)
                throw new ArgumentOutOfRangeException(nameof(version));
            Version = version;
            var size = ModulesPerSideFromVersion(version) + 8;
            ModuleMatrix = Enumerable.Range(0, size).Select(_ => new BitArray(size)).ToList();
        }

        public QRCodeData(byte[] rawData, Compression compressMode)
        {
            var bytes = Decompress(rawData, compressMode);
            if (bytes.Length < 5 || bytes[0] != 'Q' || bytes[1] != 'R' || bytes[2] != 'R')
                throw new InvalidDataException("Invalid raw data file. Filetype doesn't match \"QRR\".");
            int side = bytes[4];
            var bits = new BitArray(bytes.Skip(5).Select(ReverseBits).ToArray());
            if (bits.Length < side * side)
                throw new InvalidDataException("Raw data too short.");
            ModuleMatrix = new List<BitArray>();
            for (int y = 0; y < side; y++)
            {
                var row = new BitArray(side);
                for (int x = 0; x < side; x++)
                    row[x] = bits[y * side + x];
                ModuleMatrix.Add(row);
            }
            Version = (side - 8 - 21) / 4 + 1;
        }

        public QRCodeData(string pathToRawData, Compression compressMode) : this(File.ReadAllBytes(pathToRawData), compressMode) { }

        public static int ModulesPerSideFromVersion(int version) => 21 + (version - 1) * 4;

        public byte[] GetRawData(Compression compressMode)
        {
            var side = ModuleMatrix.Count;
            var bytes = new List<byte> { (byte)'Q', (byte)'R', (byte)'R', 0, (byte)side };
            var bits = new BitArray(side * side);
            for (int y = 0; y < side; y++)
                for (int x = 0; x < side; x++)
                    bits[y * side + x] = ModuleMatrix[y][x];
            var packed = new byte[(bits.Length + 7) / 8];
            bits.CopyTo(packed, 0);
            bytes.AddRange(packed.Select(ReverseBits));
            return Compress(bytes.ToArray(), compressMode);
        }

        public void SaveRawData(string filePath, Compression compressMode) => File.WriteAllBytes(filePath, GetRawData(compressMode));

        private static byte ReverseBits(byte b)
        {
            byte r = 0;
            for (int i = 0; i < 8; i++)
                if ((b & (1 << i)) != 0)
                    r |= (byte)(1 << (7 - i));
            return r;
        }

        private static byte[] Compress(byte[] data, Compression mode)
        {
            if (mode == Compression.Uncompressed)
                return data;
            using var output = new MemoryStream();
            using (Stream z = mode == Compression.Deflate ? new DeflateStream(output, CompressionMode.Compress) : new GZipStream(output, CompressionMode.Compress))
                z.Write(data, 0, data.Length);
            return output.ToArray();
        }

        private static byte[] Decompress(byte[] data, Compression mode)
        {
            if (mode == Compression.Uncompressed)
                return data;
            using var input = new MemoryStream(data);
            using Stream z = mode == Compression.Deflate ? new DeflateStream(input, CompressionMode.Decompress) : new GZipStream(input, CompressionMode.Decompress);
            using var output = new MemoryStream();
            z.CopyTo(output);
            return output.ToArray();
        }

        public void Dispose()
        {
            ModuleMatrix = null!;
            Version = 0;
        }
    }
}
