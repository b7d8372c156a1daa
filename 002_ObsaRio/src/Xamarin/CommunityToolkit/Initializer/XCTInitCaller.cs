namespace Xamarin.CommunityToolkit.Initializer
{
    using Xamarin.CommunityToolkit.Helpers;

    /// <summary>
    /// Wraps the toolkit's XCT.Init call in an instance method.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
