/*
 * One running process as listed by IHardwareInfo.GetProcessosEmExecucao.
 */
namespace JaldaTo.Utils.OS
{
    public class ProcessoModel
    {
        public string Nome { get; set; } = "";
        public double RamUtilizadaMB { get; set; }
        public double ProcessadorUtilizado { get; set; }
    }
}
