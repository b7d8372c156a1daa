/*
 * Gathers machine and process figures for reports. It reads /proc where that exists and otherwise
 * falls back to the runtime's Process, GC and DriveInfo data. Each method reads fresh values on
 * every call; nothing is cached between calls.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace JaldaTo.Utils.OS
{
    /// <summary>
    /// Reads the figures from the runtime and, on Linux, from /proc. GDI/User handle counts exist only on Windows:
    /// elsewhere they are reported as not available.
    /// </summary>
    internal class HardwareInfo : IHardwareInfo
    {
        private const string NaoDisponivel = "não disponível neste sistema";

        /// <summary>
        /// Parses lines such as "MemTotal:   16318412 kB" into key "MemTotal" and value 16318412
        /// (in kB). Without /proc/meminfo the dictionary is empty, which sends callers to their
        /// fallbacks.
        /// </summary>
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
            // Field 3 is idle time and field 4 is I/O wait; both count as idle. The total is the
            // sum of every field.
            long idle = values[3] + (values.Length > 4 ? values[4] : 0);
            return (idle, values.Sum());
        }

        /// <summary>
        /// Takes two samples 200 ms apart, blocking the thread, and uses only the difference. With
        /// Δtotal 400 and Δidle 300 the result is 100 × 100 / 400 = 25%.
        /// </summary>
        public double GetProcessorUsage()
        {
            var antes = CpuTimes();
            if (antes == null)
                return GetProcessorUsageCurrentProgram();
            Thread.Sleep(200);
            var depois = CpuTimes()!.Value;
            long total = depois.total - antes.Value.total, idle = depois.idle - antes.Value.idle;
            return total <= 0 ? 0 : Math.Round(100.0 * (total - idle) / total, 2);
        }

        public double GetProcessorUsageCurrentProgram() => ProcessCpu(Process.GetCurrentProcess());

        /// <summary>
        /// An average over the process's whole lifetime, not its current load. For example, 4,000
        /// ms of CPU time in 10,000 ms on 4 cores gives 10%. A process that has exited or cannot be
        /// read gives 0.
        /// </summary>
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

        /// <summary>
        /// The result is in MB. MemAvailable is used first and MemFree only when MemAvailable is
        /// absent.
        /// </summary>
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
                    // Line format is "name / total GB / free GB". Drives that fail while being
                    // read are skipped.
                    lines.Add($"{d.Name} / {d.TotalSize / 1024.0 / 1024 / 1024:0.##}GB / {d.AvailableFreeSpace / 1024.0 / 1024 / 1024:0.##}GB");
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
            // Distinct removes identical lines.
            return string.Join("<br>", lines.Distinct());
        }

        /// <summary>
        /// Only readable processes are included, and each Process object is disposed whether it was
        /// read or not. The list is ordered by working set, largest first, and cut to the top 30.
        /// </summary>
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
            // Gives null when no SwapTotal line exists, meaning unknown. Otherwise it gives true
            // only when some swap is configured.
            return mem.TryGetValue("SwapTotal", out var swap) ? swap > 0 : null;
        }

        public string GetWindowsVersions() => $"{RuntimeInformation.OSDescription.Trim()} ({Environment.OSVersion.VersionString})";
    }
}
