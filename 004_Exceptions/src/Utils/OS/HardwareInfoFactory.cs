/*
 * Hands out a new HardwareInfo on each call, typed as IHardwareInfo.
 */
namespace JaldaTo.Utils.OS
{
    public static class HardwareInfoFactory
    {
        public static IHardwareInfo NewHardwareInfo() => new HardwareInfo();
    }
}
