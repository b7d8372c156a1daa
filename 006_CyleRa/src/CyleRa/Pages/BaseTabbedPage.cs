/*
 * Base class for the app's tab pages: it opens a page in one of several navigation modes, runs its
 * lifecycle hooks, and reports a typed result once the page closes. Show loads the page once
 * through InicializaInternal, which loads the theme, calls OnInitAsync and builds components. It
 * then navigates according to TipoAbertura. A single TaskCompletionSource, CloseEvent, carries the
 * result: Close moves PageState from Aberta to Fechada and starts navigation, while the pop
 * callbacks or the non-stack close path complete it, and WaitReturn awaits it. The loading popup
 * is turned on in Show and turned off when the page appears, fails or never opens.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NordaNor;
using JaldaTo.Applications;
using TaldaNo.Configuracoes;
using CyleRa.Applications;
using CyleRa.Components;
using CyleRa.DataBase;
using CyleRa.Services;
using CyleRa.Util;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Pages
{
    public abstract class BaseTabbedPage<TRetorno> : TabbedPage, IBasePage
    {
        #region Events

        /// <summary>
        /// Builds the page's visual tree; it is called on the main thread through ReloadComponents,
        /// both on first initialisation and whenever a subclass asks for a reload.
        /// </summary>
        protected abstract void InitializeComponent();

        #endregion

        #region Methods

        /// <summary>
        /// Entry point for opening the page; OnAppearing rejects pages pushed straight through
        /// Navigation, because their TipoAbertura stays Nenhum.
        /// </summary>
        public virtual async Task Show(TipoAberturaEnum pTipoAbertura = TipoAberturaEnum.Normal)
        {
            await ShowInternal(pTipoAbertura);
        }

        /// <summary>
        /// Passing no value closes with default(TRetorno); calls made when the page is not Aberta
        /// do nothing.
        /// </summary>
        public virtual async Task Close(TRetorno pRetorno = default)
        {
            await CloseInternal(pRetorno);
        }

        public async Task WaitClose()
        {
            await WaitReturn();
        }

        /// <summary>
        /// Completes once CloseEvent is set, with the stored Retorno from a pop callback, the value
        /// given to Close for non-stack modes, or default when Show never reached the Aberta state.
        /// </summary>
        public async Task<TRetorno> WaitReturn()
        {
            return await WaitCloseAsyncInternal();
        }

        protected virtual void ReloadComponents()
        {
            ReloadComponentsInternal();
        }

        protected virtual async Task OnInitAsync()
        {
            await Task.FromResult(0);
        }

        protected virtual async Task OnFirstAppearingAsync()
        {
            await Task.FromResult(0);
        }

        protected virtual async Task OnAppearingAsync()
        {
            await Task.FromResult(0);
        }

        protected virtual async Task OnAfterFirstAppearingAsync()
        {
            await Task.FromResult(0);
        }

        protected virtual async Task OnAfterAppearingAsync()
        {
            await Task.FromResult(0);
        }

        /// <summary>
        /// Veto hooks: returning false from a pop hook keeps the page open, and CloseEvent is not
        /// completed.
        /// </summary>
        protected virtual async Task<bool> OnPushRequestedAsync()
        {
            return await Task.FromResult(true);
        }

        protected virtual async Task<bool> OnPopRequestedAsync()
        {
            return await Task.FromResult(true);
        }

        protected virtual async Task<bool> OnPopToRootRequestedAsync()
        {
            return await Task.FromResult(true);
        }

        protected virtual bool OnPopModalRequested()
        {
            return true;
        }

        protected void OnPushModalRequested()
        {
        }

        /// <summary>
        /// Uses the shared factory with the flag set to false, the same argument
        /// ConfirmaCancelamentoAlteracoes passes.
        /// </summary>
        protected DBContext NewDBContext()
        {
            return DBContextFactory.NewDBContext(false);
        }

        protected DBContextApp NewDBContextApp()
        {
            return DBContextFactory.NewDBContextApp(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Only when this is the last page and no modal is open does Back close the whole app;
            // returning true tells Xamarin the press was handled.
            if (Navigation.NavigationStack.Count == 1 && Navigation.ModalStack.Count == 0)
            {
                DeviceUtil.FinalizarAplicativo();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        #endregion

        #region Properties

        /// <summary>
        /// When true, Show skips turning on the loading popup; the Desativar calls elsewhere still
        /// run.
        /// </summary>
        public bool SemLoadInicializacao
        {
            get { return _SemLoadInicializacao; }
            set
            {
                if (_SemLoadInicializacao == value)
                    return;
                _SemLoadInicializacao = value;
                OnPropertyChanged(nameof(SemLoadInicializacao));
            }
        }
        private bool _SemLoadInicializacao;

        /// <summary>
        /// Element focused on the main thread after each successful appearance, via
        /// DefineFocoInicial.
        /// </summary>
        public VisualElement FistFocusComponente
        {
            get { return _FistFocusComponente; }
            set
            {
                if (Equals(_FistFocusComponente, value))
                    return;
                _FistFocusComponente = value;
                OnPropertyChanged(nameof(FistFocusComponente));
            }
        }
        private VisualElement _FistFocusComponente;

        /// <summary>
        /// These overloads hide the base Page dialog methods and always throw
        /// NotSupportedException, so page code must use the Alert methods named in each attribute.
        /// </summary>
        [Obsolete("Utilize o método Alert.DisplayAlert")]
        public new async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplayAlert")]
        public new async Task DisplayAlert(string title, string message, string cancel)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplayAlert")]
        public new async Task DisplayAlert(string title, string message, string cancel, FlowDirection flowDirection)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplayAlert")]
        public new async Task DisplayAlert(string title, string message, string accept, string cancel, FlowDirection flowDirection)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplayPromptAsync")]
        public new async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplayActionSheet")]
        public new async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplayActionSheet")]
        public new async Task<string> DisplayActionSheet(string title, string cancel, string destruction, FlowDirection flowDirection, params string[] buttons)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplaySnackBarAsync")]
        public new async Task<bool> DisplaySnackBarAsync(string message, string actionButtonText, Func<Task> action, TimeSpan? duration = default)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplaySnackBarAsync")]
        public new async Task<bool> DisplaySnackBarAsync(Xamarin.CommunityToolkit.UI.Views.Options.SnackBarOptions snackBarOptions)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplayToast")]
        public new void DisplayToast(string message, int durationMilliseconds = 3000)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Utilize o método Alert.DisplayToast")]
        public new void DisplayToast(Xamarin.CommunityToolkit.UI.Views.Options.ToastOptions toastOptions)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Read and cleared inside OnAppearing, so only the first appearance runs
        /// OnFirstAppearingAsync.
        /// </summary>
        bool FirstRender = true;
        /// <summary>
        /// Starts as Fechada; in this class it becomes Aberta only through ChangeRootPage,
        /// PushRequestedAsync or PushModalRequested, and Close is the only place that sets it back
        /// to Fechada.
        /// </summary>
        protected PageStateEnum PageState
        {
            get { return _PageState; }
            set
            {
                if (_PageState == value)
                    return;
                _PageState = value;
                OnPropertyChanged(nameof(PageState));
            }
        }
        /// <summary>
        /// Guards InicializaInternal so that calling Show again on the same instance does not
        /// reload the theme, rerun OnInitAsync or rebuild components.
        /// </summary>
        private bool Jainicializada;
        /// <summary>
        /// A TaskCompletionSource completes only once: every later TrySetResult is ignored, so the
        /// first result set wins for this page instance.
        /// </summary>
        readonly TaskCompletionSource<TRetorno> CloseEvent = new TaskCompletionSource<TRetorno>();
        /// <summary>
        /// Value set by Close and handed to CloseEvent by the pop callbacks, which run after the
        /// navigation pop.
        /// </summary>
        protected TRetorno Retorno;
        PageStateEnum _PageState = PageStateEnum.Fechada;
        protected TipoAberturaEnum TipoAbertura
        {
            get { return _TipoAbertura; }
            set
            {
                if (_TipoAbertura == value)
                    return;
                _TipoAbertura = value;
                OnPropertyChanged(nameof(TipoAbertura));
            }
        }
        TipoAberturaEnum _TipoAbertura;
        /// <summary>
        /// Defaults to true; while true, popping the page by navigation asks before discarding
        /// unsaved database changes, if a user is logged in.
        /// </summary>
        public bool InNewScope
        {
            get { return _InNewScope; }
            set
            {
                if (_InNewScope == value)
                    return;
                _InNewScope = value;
                OnPropertyChanged(nameof(InNewScope));
            }
        }
        bool _InNewScope = true;
        public TemaStyle TemaStyle
        {
            get { return _TemaStyle; }
            set
            {
                if (Equals(_TemaStyle, value))
                    return;
                _TemaStyle = value;
                OnPropertyChanged(nameof(TemaStyle));
            }
        }
        TemaStyle _TemaStyle = TemaStyle.GetTemaDefault();

        #endregion

        #region Helpers
        public virtual IServiceProvider ServiceProvider { get; }
		/// <summary>
		/// Each service is resolved from ServiceProvider on first use and cached in its backing
		/// field; GetRequiredService throws if the service is not registered.
		/// </summary>
		public virtual PageFactory PageFactory => _PageFactory ?? (_PageFactory = ServiceProvider.GetRequiredService<PageFactory>());
		public virtual DBContextFactory DBContextFactory => _DBContextFactory ?? (_DBContextFactory = ServiceProvider.GetRequiredService<DBContextFactory>());
		public virtual ConfigService ConfigService => _ConfigService ?? (_ConfigService = ServiceProvider.GetRequiredService<ConfigService>());
		protected virtual LoadingScreenService LoadingPopupService => _LoadingPopupService ?? (_LoadingPopupService = ServiceProvider.GetRequiredService<LoadingScreenService>());
		public virtual LoginService LoginService => _LoginService ?? (_LoginService = ServiceProvider.GetRequiredService<LoginService>());

        private PageFactory _PageFactory;
        private DBContextFactory _DBContextFactory;
        private ConfigService _ConfigService;
        private LoadingScreenService _LoadingPopupService;
        private LoginService _LoginService;

        #endregion

        #region Constructors

        public BaseTabbedPage(IServiceProvider pServiceProvider)
        {
            ServiceProvider = pServiceProvider;
            // The page is its own binding context, so XAML bindings resolve against these
            // properties, such as TemaStyle and PageState.
            this.BindingContext = this;
            this.Visual = VisualMarker.Material;
        }
        #endregion

        #region TipoAbertura

        /// <summary>
        /// Sets TipoAbertura before navigating because the modal and close logic later branch on
        /// it. A page that is never marked Aberta gets a default result at once, so anyone waiting
        /// on it does not hang. For example, if ChangeRootPage returns early because a pop was
        /// refused, PageState stays Fechada, CloseEvent completes with default and the loading
        /// popup is hidden.
        /// </summary>
        async Task ShowInternal(TipoAberturaEnum pTipoAbertura)
        {
            try
            {
                TipoAbertura = pTipoAbertura;
                if (!SemLoadInicializacao)
                {
                    await LoadingPopupService.Ativar();
                }
                await InicializaInternal();
                // Navigation runs on the main thread, and the awaited lambda keeps ShowInternal
                // from checking PageState until the push or root change has finished.
                await DeviceUtil.InvokeOnMainThreadAsync(async () =>
                {
                    switch (TipoAbertura)
                    {
                        case TipoAberturaEnum.Normal:
                            await Application.Current.GetNavigationPage().Navigation.PushAsync(this);
                            break;
                        case TipoAberturaEnum.Modal:
                            await Application.Current.GetNavigationPage().Navigation.PushModalAsync(this);
                            break;
                        case TipoAberturaEnum.Root:
                            await ChangeRootPage();
                            break;
                        case TipoAberturaEnum.Flyout:
                            await ChangeFlyout();
                            break;
                        case TipoAberturaEnum.Reset:
                            // Reset first clears the modal stack through NavegacaoBasePage and
                            // then replaces the root.
                            await NavegacaoBasePage.FechaModais();
                            await ChangeRootPage();
                            break;
                        case TipoAberturaEnum.InsideModal:
                            await NavegacaoBasePage.PushInsideModal(this);
                            break;
                        case TipoAberturaEnum.PopModal:
                            await NavegacaoBasePage.PushPopModal(this);
                            break;
                        case TipoAberturaEnum.InNavigationPush:
                            await NavegacaoBasePage.PushInNavigation(this);
                            break;
                        default:
                            throw new Exception("Tipo de abertura da página não suportado!");
                    }
                });
                if (PageState != PageStateEnum.Aberta)
                {
                    CloseEvent.TrySetResult(default(TRetorno));
                    await LoadingPopupService.Desativar();
                }
            }
            catch
            {
                await LoadingPopupService.Desativar();
                throw;
            }
        }

        async Task InicializaInternal()
        {
            // Order matters: the theme is loaded before OnInitAsync so init code sees TemaStyle,
            // and components are built last. ReloadComponents only queues InitializeComponent on
            // the main thread, so this method may return before the visual tree exists.
            if (!Jainicializada)
            {
                Jainicializada = true;
                await CarregaTemaAtual();
                await OnInitAsync();
                ReloadComponents();
            }
        }

        /// <summary>
        /// Each call adds a TemaChanged handler; OnDisappearing removes one, and OnAppearing calls
        /// this again on every later appearance, which keeps subscriptions paired with visibility.
        /// </summary>
        protected virtual async Task CarregaTemaAtual()
        {
            TemaStyle = await ConfigService.Get(Config.APP_TEMA, false);
            ConfigTemas.TemaChanged += CarregaTemaAtualEvent;
        }
        /// <summary>
        /// async void because it is an event handler; it reloads the saved theme whenever
        /// ConfigTemas raises TemaChanged.
        /// </summary>
        async void CarregaTemaAtualEvent()
        {
            TemaStyle = await ConfigService.Get(Config.APP_TEMA, false);
        }

        async Task ChangeFlyout()
        {
            // Makes this page the flyout menu of a new FlyoutPage, with an empty ContentPage as
            // placeholder detail and the drawer closed.
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                Application.Current.MainPage = new FlyoutPage
                {
                    Flyout = this,
                    Detail = new NavigationPage(new ContentPage()),
                    IsPresented = false,
                    FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover,
                };
            });
        }

        /// <summary>
        /// Makes this page the root of the detail area, or of the whole app when there is no
        /// FlyoutPage, and marks it Aberta.
        /// </summary>
        async Task ChangeRootPage()
        {
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                var flyout = Application.Current.MainPage as FlyoutPage;
                if (flyout != null)
                {
                    if (flyout.Detail != null)
                    {
                        // Closes an open drawer and waits 300 ms before popping, so the pops are
                        // not started while the drawer is still being dismissed.
                        if (flyout.IsPresented)
                        {
                            flyout.IsPresented = false;
                            await Task.Delay(300);
                        }
                        // Pops the detail stack down to its root one page at a time. If a pop
                        // leaves the count unchanged, for instance because a page vetoed it, the
                        // method returns without replacing the root or setting Aberta.
                        while (flyout.Detail.Navigation.NavigationStack.Count > 1)
                        {
                            var countPages = flyout.Detail.Navigation.NavigationStack.Count;
                            await Application.Current.GetCurrentPage().Navigation.PopAsync();
                            if (flyout.Detail.Navigation.NavigationStack.Count == countPages)
                            {
                                return;
                            }
                        }
                    }
                    // On iOS the whole FlyoutPage is rebuilt around the existing flyout page,
                    // which is first detached from its old parent so it can be reused; other
                    // platforms only swap Detail.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        var parent = flyout.Flyout;
                        parent.Parent = null;
                        Application.Current.MainPage = new FlyoutPage
                        {
                            Flyout = parent,
                            Detail = new NavigationPage(this),
                            IsPresented = false,
                            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover,
                        };
                    }
                    else
                    {
                        flyout.Detail = new NavigationPage(this);
                    }
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(this);
                }
                PageState = PageStateEnum.Aberta;
            });
        }

        /// <summary>
        /// The lock lets exactly one caller move the page from Aberta to Fechada and store the
        /// result; later or concurrent calls find Fechada and return without navigating.
        /// </summary>
        async Task CloseInternal(TRetorno pRetorno)
        {
            var lret = false;
            lock (this)
            {
                if (PageState == PageStateEnum.Aberta)
                {
                    lret = true;
                    Retorno = pRetorno;
                    PageState = PageStateEnum.Fechada;
                }
            }
            if (lret)
            {
                // Navigation is queued on the main thread without waiting, so Close returns before
                // the page has left the screen.
                DeviceUtil.InvokeOnMainThreadNoWait(async () =>
                {
                    // For stack-based modes the popped page's result reaches CloseEvent through
                    // PopRequestedAsync or PopModalRequested; root, flyout and reset modes have no
                    // pop, so the result is set right here.
                    switch (TipoAbertura)
                    {
                        case TipoAberturaEnum.Normal:
                        case TipoAberturaEnum.PopModal:
                        case TipoAberturaEnum.InNavigationPush:
                            await Navigation.PopAsync();
                            break;
                        case TipoAberturaEnum.Modal:
                        case TipoAberturaEnum.InsideModal:
                            try
                            {
                                await Navigation.PopModalAsync();
                            }
                            catch (ArgumentOutOfRangeException) { }
                            break;
                        default:
                            NavegacaoBasePage.RemoveSeNaoForRaiz(this);
                            CloseEvent.TrySetResult(pRetorno);
                            break;
                    }
                });
            }
        }
        #endregion

        #region Pages Events
        /// <summary>
        /// Do not use this event use OnAppearingAsync instead
        /// </summary>
        protected sealed override void OnAppearing()
        {
            base.OnAppearing();
            // Captured before the task runs because the task clears FirstRender, and the
            // After-first hook must still see the original value.
            var firstRender = FirstRender;
            TaskUtil.RunNoWait(async () =>
            {
                try
                {
                    try
                    {
                        if (TipoAbertura == TipoAberturaEnum.Nenhum)
                        {
                            throw new Exception("Abra as páginas utilizando o método Show ao invés dos métodos do Navigation");
                        }
                        await ApplicationService.ConfigureThreadEvents();
                        if (FirstRender)
                        {
                            FirstRender = false;
                            await OnFirstAppearingAsync();
                        }
                        else
                        {
                            // The first appearance already loaded the theme in InicializaInternal;
                            // later appearances reload it and subscribe again after OnDisappearing
                            // unsubscribed.
                            await CarregaTemaAtual();
                        }
                        await OnAppearingAsync();
                    }
                    catch (Exception ex)
                    {
                        // A failing hook closes the page and reports the error;
                        // InvalidOperationException from Close is ignored so the error report
                        // still runs.
                        try
                        {
                            await Close();
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        await CyleRa.Services.Error.HandleException(ex, false, false);
                        // The early return skips focus and the After hooks, but the finally block
                        // still hides the loading popup.
                        return;
                    }
                }
                finally
                {
                    await LoadingPopupService.Desativar();
                }
                DefineFocoInicial();
                if (firstRender)
                {
                    await OnAfterFirstAppearingAsync();
                }
                await OnAfterAppearingAsync();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in CarregaTemaAtual so a hidden page does not react to
            // theme changes.
            ConfigTemas.TemaChanged -= CarregaTemaAtualEvent;
        }

        protected virtual void DefineFocoInicial()
        {
            if (FistFocusComponente != null)
            {
                // The null-conditional inside the lambda covers the property being cleared before
                // the queued call runs.
                DeviceUtil.BeginInvokeOnMainThread(() => FistFocusComponente?.Focus());
            }
        }

        public async Task<bool> PushRequestedAsync()
        {
            if (await OnPushRequestedAsync())
            {
                // Called on push; a false from OnPushRequestedAsync leaves PageState unchanged, so
                // ShowInternal will complete the page with default.
                PageState = PageStateEnum.Aberta;
                return true;
            }
            return false;
        }

        public async Task<bool> PopRequestedAsync()
        {
            await JaldaTo.Tasks.TaskUtil.ChangeThread();
            if (await OnPopRequestedAsync())
            {
                // For an InNewScope page with a logged-in user, the pop is refused when the user
                // declines to discard changes, and CloseEvent stays pending.
                if (InNewScope && await LoginService.IsLogged() && !await ConfirmaCancelamentoAlteracoes())
                    return false;
                CloseEvent.TrySetResult(Retorno);
                return true;
            }
            return false;
        }

        protected virtual async Task<bool> ConfirmaCancelamentoAlteracoes()
        {
            // Prompts only when the context from the factory reports tracked changes; with no
            // changes, or after a Sim answer, leaving is allowed.
            if (DBContextFactory.NewDBContext(false).ChangeTracker.HasChanges()
                && !await Alert.DisplayAlert("Atenção!", "As alterações realizadas não serão salvas, deseja realmente sair desta página?", "Sim", "Não"))
            {
                return false;
            }
            return true;
        }

        public async Task<bool> PopToRootRequestedAsync()
        {
            return await OnPopToRootRequestedAsync();
        }

        public bool PopModalRequested()
        {
            if (OnPopModalRequested())
            {
                // Completes CloseEvent with the Retorno stored by Close, or default if the modal
                // was dismissed without calling Close.
                CloseEvent.TrySetResult(Retorno);
                return true;
            }
            return false;
        }

        public void PushModalRequested()
        {
            OnPushModalRequested();
            // Runs the hook before marking the page Aberta, which ShowInternal checks after
            // PushModalAsync returns.
            PageState = PageStateEnum.Aberta;
        }
        #endregion

        async Task<TRetorno> WaitCloseAsyncInternal()
        {
            return await CloseEvent.Task;
        }

        void ReloadComponentsInternal()
        {
            // Queued rather than run inline, so ReloadComponents can be called from any thread.
            DeviceUtil.BeginInvokeOnMainThread(InitializeComponent);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Every property change is raised on the main thread and never inline, so bindings see
            // the new value only after the queued call runs; the setters above already compare
            // values first, so unchanged values raise nothing.
            DeviceUtil.BeginInvokeOnMainThread(() => base.OnPropertyChanged(propertyName));
        }
    }
}
