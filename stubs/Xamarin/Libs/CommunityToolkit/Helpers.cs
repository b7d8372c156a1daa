// Stand-in for Xamarin.CommunityToolkit.Helpers (XCT.Init): the toolkit needs no start-up on this machine.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>On a device this keeps the linker from dropping the toolkit; here there is nothing to do.</summary>
        public static void Init() { }
    }
}
