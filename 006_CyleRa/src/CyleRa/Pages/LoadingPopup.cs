/*
 * Shows one shared busy popup while any request is open and closes it when the last request is
 * released. LoadingPopup is a singleton that holds the request keys and the current page. Each
 * transient LoadingScreenService owns one generated key and forwards Ativar, Desativar and
 * disposal to it. LoadingPopupPage is the spinner page, resolved anew each time the popup is
 * shown.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using System;
using JaldaTo.Utils.DI;
using System.Collections.Generic;
using JaldaTo.UI;

namespace CyleRa.Pages {

    [Injectable(ServiceLifetime.Singleton)]
    public class LoadingPopup {
        private readonly Rg.Plugins.Popup.Contracts.IPopupNavigation PopupNavigation;
        private readonly IServiceProvider ServiceProvider;
        private BasePopupPage LoadingPage;
        /// <summary>
        /// Open request keys. A List keeps duplicates, and Remove drops only one occurrence, so a
        /// key opened twice must be closed twice.
        /// </summary>
        private List<string> Solicitacoes = new List<string>();

        public LoadingPopup(Rg.Plugins.Popup.Contracts.IPopupNavigation pPopupNavigation, IServiceProvider pServiceProvider) {
            PopupNavigation = pPopupNavigation;
            ServiceProvider = pServiceProvider;
        }

        public async Task<BasePopupPage> OpenLoadPopup(string pSolicitacao) {

            Solicitacoes.Add(pSolicitacao);

            // Only the first request of a burst creates and shows a page. Later requests just add
            // their key and get the same page back.
            if (LoadingPage is null) {

                LoadingPage = ServiceProvider.GetRequiredService<LoadingPopupPage>();

                // Not awaited, so the method returns without waiting for the show animation.
                LoadingPage.ShowParallel();

            }

            return LoadingPage;

        }

        public async Task CloseLoadPopup(string pSolicitacao) {

            if (Solicitacoes.Contains(pSolicitacao)) {
                Solicitacoes.Remove(pSolicitacao);
            }

            if (Solicitacoes.Count == 0 && LoadingPage is not null) {

                BasePopupPage loadingPage = LoadingPage;
                // Cleared before awaiting Close, so a request that arrives during the close
                // animation builds a new page instead of reusing the one being closed.
                LoadingPage = null;
               await loadingPage.Close(false);

            }
        }

    }

    [Injectable(ServiceLifetime.Transient)]
    public class LoadingScreenService : ILoadingScreen, IAsyncDisposable {

        readonly LoadingPopup LoadingInternal;

        /// <summary>
        /// Each instance has its own key, so separate services never release each other's requests.
        /// </summary>
        readonly string Guid = System.Guid.NewGuid().ToString();

        public LoadingScreenService(LoadingPopup loadingInternal) {
            LoadingInternal = loadingInternal;
        }

        public async Task Ativar() {
            await LoadingInternal.OpenLoadPopup(Guid);
        }

        public async Task Desativar() {
            await LoadingInternal.CloseLoadPopup(Guid);
        }

        public async ValueTask DisposeAsync() {
            await Desativar();
        }

    }

    [Injectable(ServiceLifetime.Transient)]
    public class LoadingPopupPage : BasePopupPage {

        public LoadingPopupPage(IServiceProvider pServiceProvider) : base(pServiceProvider) {
        }

        protected override void InitializeComponent() {

            CloseWhenBackgroundIsClicked = false;

            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinOut,
                HasBackgroundAnimation = true
            };

            BackgroundColor = Color.Transparent;

            Content = new StackLayout {

                VerticalOptions = LayoutOptions.CenterAndExpand,

                Children = {

                    new ActivityIndicator { IsRunning = true, Color = Color.Black }

                }

            };

        }

    }

}
