/*
 * Wraps the runtime check for running inside a browser.
 */
namespace JaldaTo.Utils
{
    public static class OperatingSystemLib
    {
        public static bool IsBrowser() => OperatingSystem.IsBrowser();
    }
}
