namespace JaldaTo.Fox.Interface
{
    /// <summary>The Visual FoxPro bridge (Windows COM).</summary>
    public interface IVfpBridge : IDisposable
    {
        /// <summary>
        /// Extends IDisposable, so callers must dispose the bridge when they finish with it.
        /// </summary>
        void setApp(string app);
    }
}
