// Gap filled: machine information (OSUtil, IHardwareInfo with this machine's real figures), network helpers (HttpUtil),
// the obsolete HttpClientFactory, QRCodeData, the screen lock (AppUi/ILoadingScreen) and HtmlUtil, which the first
// commit names but does not declare.
using System.Collections;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Web;
using Microsoft.Extensions.DependencyInjection;

namespace JaldaTo.Utils.OS
{
    public static class OSUtil
    {
        /// <summary>A readable name of the operating system, e.g. "Debian GNU/Linux 12 (bookworm)" or "Microsoft Windows 10.0.19045".</summary>
        public static string GetOSFriendlyName()
        {
            try
            {
                if (OperatingSystem.IsLinux() && File.Exists("/etc/os-release"))
                {
                    var pretty = File.ReadAllLines("/etc/os-release")
                        .FirstOrDefault(l => l.StartsWith("PRETTY_NAME="))?.Substring("PRETTY_NAME=".Length).Trim('"');
                    if (!pretty.IsEmpty())
                        return pretty!;
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return RuntimeInformation.OSDescription.Trim();
        }
    }

    public class ProcessoModel
    {
        public string Nome { get; set; } = "";
        public double RamUtilizadaMB { get; set; }
        public double ProcessadorUtilizado { get; set; }
    }

    /// <summary>Figures about this machine for crash reports.</summary>
    public interface IHardwareInfo
    {
        string GetProcessorInformation();
        double GetProcessorUsage();
        double GetProcessorUsageCurrentProgram();
        long GetPhysicalMemoryBytes();
        /// <summary>Free (available) physical memory in MB.</summary>
        double GetFreePhysicalMemory();
        string GetFreeDiskSpace();
        List<ProcessoModel> GetProcessosEmExecucao();
        string GetGuiResourcesGDICount();
        string GetGuiResourcesGDIMax();
        string GetGuiResourcesUserCount();
        string GetGuiResourcesUserMax();
        bool? GetIsMemoryPagingEnabled();
        string GetWindowsVersions();
    }

    public static class HardwareInfoFactory
    {
        public static IHardwareInfo NewHardwareInfo() => new HardwareInfo();
    }

    /// <summary>
    /// Reads the figures from the runtime and, on Linux, from /proc. GDI/User handle counts exist only on Windows:
    /// elsewhere they are reported as not available.
    /// </summary>
    internal class HardwareInfo : IHardwareInfo
    {
        private const string NaoDisponivel = "não disponível neste sistema";

        private static Dictionary<string, long> MemInfoKb()
        {
            var d = new Dictionary<string, long>();
            if (!File.Exists("/proc/meminfo"))
                return d;
            foreach (var line in File.ReadAllLines("/proc/meminfo"))
            {
                var parts = line.Split(':', 2);
                if (parts.Length == 2 && long.TryParse(parts[1].Trim().Split(' ')[0], out var kb))
                    d[parts[0].Trim()] = kb;
            }
            return d;
        }

        public string GetProcessorInformation()
        {
            string model = "";
            if (File.Exists("/proc/cpuinfo"))
                model = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':', 2)[1].Trim() ?? "";
            return model.StrCat(" - ", $"{Environment.ProcessorCount} núcleos ({RuntimeInformation.ProcessArchitecture})");
        }

        private static (long idle, long total)? CpuTimes()
        {
            if (!File.Exists("/proc/stat"))
                return null;
            var first = File.ReadLines("/proc/stat").FirstOrDefault(l => l.StartsWith("cpu "));
            if (first == null)
                return null;
            var values = first.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
            long idle = values[3] + (values.Length > 4 ? values[4] : 0);
            return (idle, values.Sum());
        }

        public double GetProcessorUsage()
        {
            var a = CpuTimes();
            if (a == null)
                return GetProcessorUsageCurrentProgram();
            Thread.Sleep(200);
            var b = CpuTimes()!.Value;
            long total = b.total - a.Value.total, idle = b.idle - a.Value.idle;
            return total <= 0 ? 0 : Math.Round(100.0 * (total - idle) / total, 2);
        }

        public double GetProcessorUsageCurrentProgram() => ProcessCpu(Process.GetCurrentProcess());

        private static double ProcessCpu(Process p)
        {
            try
            {
                var elapsed = (DateTime.Now - p.StartTime).TotalMilliseconds;
                if (elapsed <= 0)
                    return 0;
                return Math.Round(100.0 * p.TotalProcessorTime.TotalMilliseconds / elapsed / Environment.ProcessorCount, 2);
            }
            catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
            {
                return 0;
            }
        }

        public long GetPhysicalMemoryBytes()
        {
            var mem = MemInfoKb();
            if (mem.TryGetValue("MemTotal", out var kb))
                return kb * 1024;
            return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        }

        public double GetFreePhysicalMemory()
        {
            var mem = MemInfoKb();
            if (mem.TryGetValue("MemAvailable", out var kb) || mem.TryGetValue("MemFree", out kb))
                return Math.Round(kb / 1024.0, 2);
            var info = GC.GetGCMemoryInfo();
            return Math.Round((info.TotalAvailableMemoryBytes - info.MemoryLoadBytes) / 1024.0 / 1024.0, 2);
        }

        public string GetFreeDiskSpace()
        {
            var lines = new List<string>();
            foreach (var d in DriveInfo.GetDrives())
            {
                try
                {
                    if (!d.IsReady || d.DriveType != DriveType.Fixed || d.TotalSize == 0)
                        continue;
                    lines.Add($"{d.Name} / {d.TotalSize / 1024.0 / 1024 / 1024:0.##}GB / {d.AvailableFreeSpace / 1024.0 / 1024 / 1024:0.##}GB");
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
            return string.Join("<br>", lines.Distinct());
        }

        public List<ProcessoModel> GetProcessosEmExecucao()
        {
            var result = new List<ProcessoModel>();
            foreach (var p in Process.GetProcesses())
            {
                try
                {
                    result.Add(new ProcessoModel
                    {
                        Nome = p.ProcessName,
                        RamUtilizadaMB = Math.Round(p.WorkingSet64 / 1024.0 / 1024.0, 2),
                        ProcessadorUtilizado = ProcessCpu(p),
                    });
                }
                catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException) { }
                finally { p.Dispose(); }
            }
            return result.OrderByDescending(p => p.RamUtilizadaMB).Take(30).ToList();
        }

        public string GetGuiResourcesGDICount() => NaoDisponivel;
        public string GetGuiResourcesGDIMax() => NaoDisponivel;
        public string GetGuiResourcesUserCount() => NaoDisponivel;
        public string GetGuiResourcesUserMax() => NaoDisponivel;

        public bool? GetIsMemoryPagingEnabled()
        {
            var mem = MemInfoKb();
            return mem.TryGetValue("SwapTotal", out var swap) ? swap > 0 : null;
        }

        public string GetWindowsVersions() => $"{RuntimeInformation.OSDescription.Trim()} ({Environment.OSVersion.VersionString})";
    }
}

namespace JaldaTo.Utils.Http
{
    /// <summary>Names of the clients of the obsolete <see cref="HttpClients.HttpClientFactory"/>.</summary>
    public static class HttpEnum
    {
        public const string API = "API";
    }
}

namespace JaldaTo
{
    public static class HttpUtil
    {
        /// <summary>MAC addresses of this machine's working network interfaces (hex, no separators), loopback excluded.</summary>
        public static IEnumerable<string> BuscarMacAddress()
        {
            NetworkInterface[] nics;
            try { nics = NetworkInterface.GetAllNetworkInterfaces(); }
            catch (NetworkInformationException) { yield break; }
            foreach (var nic in nics.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                var mac = nic.GetPhysicalAddress().ToString();
                if (!mac.IsEmpty() && mac.Trim('0').Length > 0)
                    yield return mac;
            }
        }

        /// <summary>
        /// This machine's IP address on its network (first IPv4 of an interface that is up, not loopback), or "" when none.
        /// Found from the machine itself: no outside "what is my IP" service is asked.
        /// </summary>
        public static Task<string> GetMyIpAddress()
        {
            try
            {
                var ip = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                return Task.FromResult(ip?.ToString() ?? "");
            }
            catch (NetworkInformationException)
            {
                return Task.FromResult("");
            }
        }

        /// <summary>Appends a path to the builder's path ("a/" + "/b" = "a/b").</summary>
        public static UriBuilder SetPath(UriBuilder pBuilder, string pPath)
        {
            var basePath = pBuilder.Path ?? "";
            pBuilder.Path = basePath.TrimEnd('/') + "/" + (pPath ?? "").TrimStart('/');
            return pBuilder;
        }

        /// <summary>Sets the query parameter <paramref name="pNome"/> to <paramref name="pValor"/> (escaped), replacing an existing one.</summary>
        public static UriBuilder SetParam(UriBuilder pBuilder, string? pValor, string pNome)
        {
            var query = HttpUtility.ParseQueryString(pBuilder.Query ?? "");
            query[pNome] = pValor ?? "";
            pBuilder.Query = string.Join("&", query.AllKeys.Where(k => k != null)
                .Select(k => Uri.EscapeDataString(k!) + "=" + Uri.EscapeDataString(query[k] ?? "")));
            return pBuilder;
        }
    }
}

namespace JaldaTo.Utils.HttpClients
{
    /// <summary>The former factory of clients (kept for the obsolete callers); each call gives a new LibHttp client.</summary>
    [Obsolete("Use o LibHttp")]
    public class HttpClientFactory
    {
        public Task<HttpClient> NewHttpClient(string pBaseUrl, string pNome, bool pForceNew)
        {
            HttpClient client = LibHttp.NewClient(pBaseUrl);
            return Task.FromResult(client);
        }
    }
}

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

namespace JaldaTo.UI
{
    /// <summary>A "please wait" screen: active between <see cref="Ativar"/> and <see cref="Desativar"/> (or disposal).</summary>
    public interface ILoadingScreen : IAsyncDisposable
    {
        Task Ativar();
        Task Desativar();
    }

    public static class AppUi
    {
        /// <summary>Locks the screen with the app's <see cref="ILoadingScreen"/> (none registered: a screen that does nothing).</summary>
        public static async Task<ILoadingScreen> TravarTela()
        {
            var screen = LibDI.ServiceProvider?.GetService<ILoadingScreen>() ?? new NoLoadingScreen();
            await screen.Ativar();
            return screen;
        }

        private sealed class NoLoadingScreen : ILoadingScreen
        {
            public Task Ativar() => Task.CompletedTask;
            public Task Desativar() => Task.CompletedTask;
            public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        }
    }
}

namespace JaldaTo.Utils.Html
{
    public static class HtmlUtil
    {
        /// <summary>A whole page (UTF-8, phone viewport, plain style) around <paramref name="pBody"/> (HTML).</summary>
        public static string PageDefault(string? pBody, string pTitulo = "") =>
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\">"
            + "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">"
            + (pTitulo.IsEmpty() ? "" : "<title>" + pTitulo.EscapeToHtml() + "</title>")
            + "<style>body{font-family:sans-serif;margin:8px;}table{border-collapse:collapse;width:100%;}"
            + "td,th{border:1px solid #ccc;padding:4px;}.card{border:1px solid #ccc;border-radius:6px;padding:8px;margin:6px 0;}"
            + ".card-title{font-weight:bold;margin-bottom:6px;}</style></head><body>"
            + (pBody ?? "") + "</body></html>";

        /// <summary>A card with a title (text) and a content (HTML).</summary>
        public static string Card(string pTitulo, string? pConteudo) =>
            "<div class=\"card\"><div class=\"card-title\">" + pTitulo.EscapeToHtml() + "</div><div class=\"card-body\">" + (pConteudo ?? "") + "</div></div>";
    }
}
