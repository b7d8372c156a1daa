using Microsoft.Extensions.DependencyInjection;

namespace JaldaTo.UI
{
    public static class AppUi
    {
        /// <summary>Locks the screen with the app's <see cref="ILoadingScreen"/> (none registered: a screen that does nothing).</summary>
        public static async Task<ILoadingScreen> TravarTela()
        {
            var screen = LibDI.ServiceProvider?.GetService<ILoadingScreen>() ?? new NoLoadingScreen();
            await screen.Ativar();
            return screen;
        }

        private sealed class NoLoadingScreen : ILoadingScreen
        {
            public Task Ativar() => Task.CompletedTask;
            public Task Desativar() => Task.CompletedTask;
            public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        }
    }
}
