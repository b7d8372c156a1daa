namespace JaldaTo
{
    /// <summary>The process-wide service provider that JaldaTo resolves its services from.</summary>
    public static class LibDI
    {
        public static IServiceProvider? GlobalServiceProvider { get; set; }

        /// <summary>The provider to resolve from (the global one).</summary>
        public static IServiceProvider? ServiceProvider
        {
            get => GlobalServiceProvider;
            set => GlobalServiceProvider = value;
        }
    }
}
