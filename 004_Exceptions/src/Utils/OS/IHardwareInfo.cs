/*
 * Contract for machine figures: processor, memory, disk, running processes, GUI resource counts,
 * paging and Windows version, mostly returned as text or numbers.
 */
namespace JaldaTo.Utils.OS
{
    /// <summary>Figures about this machine for crash reports.</summary>
    public interface IHardwareInfo
    {
        string GetProcessorInformation();
        double GetProcessorUsage();
        double GetProcessorUsageCurrentProgram();
        /// <summary>
        /// Total physical memory in bytes, unlike GetFreePhysicalMemory, which is in MB.
        /// </summary>
        long GetPhysicalMemoryBytes();
        /// <summary>Free (available) physical memory in MB.</summary>
        double GetFreePhysicalMemory();
        string GetFreeDiskSpace();
        /// <summary>
        /// Each running process as a ProcessoModel with its name, RAM in MB and processor use.
        /// </summary>
        List<ProcessoModel> GetProcessosEmExecucao();
        string GetGuiResourcesGDICount();
        string GetGuiResourcesGDIMax();
        string GetGuiResourcesUserCount();
        string GetGuiResourcesUserMax();
        bool? GetIsMemoryPagingEnabled();
        string GetWindowsVersions();
    }
}
