namespace JaldaTo.UI
{
    /// <summary>A "please wait" screen: active between <see cref="Ativar"/> and <see cref="Desativar"/> (or disposal).</summary>
    public interface ILoadingScreen : IAsyncDisposable
    {
        Task Ativar();
        Task Desativar();
    }
}
