/*
 * Base page for the app's screens. It opens itself in one of several navigation modes, runs its
 * setup once, tracks whether it is open, and lets callers await a typed result. Show stores the
 * opening mode, may turn on the loading screen, and runs one-time setup: theme, then OnInitAsync,
 * then a queued UI build. It then navigates on the main thread. The page becomes Aberta through
 * ChangeRootPage, PushRequestedAsync or PushModalRequested, and Close moves it back to Fechada.
 * CloseEvent carries the result to WaitReturn, and OnAppearing runs the async lifecycle hooks in
 * the background.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using JaldaTo.Applications;
using TaldaNo.Configuracoes;
using CyleRa.Applications;
using CyleRa.Components;
using CyleRa.DataBase;
using CyleRa.Services;
using CyleRa.Util;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

// ReSharper disable VirtualMemberCallInConstructor
namespace CyleRa.Pages
{
   public abstract class BaseContentPage<TRetorno> : ContentPage, IBasePage
   {
      /// <summary>
      /// Starts Fechada. It becomes Aberta in ChangeRootPage, PushRequestedAsync or
      /// PushModalRequested, and goes back to Fechada only in CloseInternal. CloseInternal does
      /// nothing unless it is Aberta, and ShowInternal reads it to decide who turns the loading
      /// screen off.
      /// </summary>
      protected PageStateEnum PageState { get; set; } = PageStateEnum.Fechada;

      /// <summary>
      /// ShowInternal sets this first, because the navigation switch, the Nenhum check in
      /// OnAppearing and the pop strategy in CloseInternal all read it.
      /// </summary>
      protected TipoAberturaEnum TipoAbertura { get; set; }

      /// <summary>
      /// Read only by PopRequestedAsync. When true and a user is logged in, leaving the page first
      /// asks to confirm that unsaved changes will be discarded.
      /// </summary>
      public bool InNewScope { get; set; } = true;

      private bool _SemLoadInicializacao;

      /// <summary>
      /// When true, ShowInternal skips turning on the loading screen. Desativar is still called on
      /// every path.
      /// </summary>
      public bool SemLoadInicializacao
      {
         get => _SemLoadInicializacao;
         set
         {
            if (_SemLoadInicializacao == value) return;
            _SemLoadInicializacao = value;
            OnPropertyChanged(nameof(SemLoadInicializacao));
         }
      }

      private VisualElement _FistFocusComponente;

      /// <summary>
      /// After each successful appearing, DefineFocoInicial focuses this element on the main
      /// thread.
      /// </summary>
      public VisualElement FistFocusComponente
      {
         get => _FistFocusComponente;
         set
         {
            if (Equals(_FistFocusComponente, value)) return;
            _FistFocusComponente = value;
            OnPropertyChanged(nameof(FistFocusComponente));
         }
      }

      /// <summary>
      /// Starts from the default theme so bindings have a value before CarregaTemaAtual loads the
      /// saved one.
      /// </summary>
      private TemaStyle _TemaStyle = TemaStyle.GetTemaDefault();

      public TemaStyle TemaStyle
      {
         get => _TemaStyle;
         set
         {
            if (Equals(_TemaStyle,value)) return;
            _TemaStyle = value;
            OnPropertyChanged(nameof(TemaStyle));
         }
      }

      /// <summary>
      /// Each service below is resolved from this provider on first access and cached in its
      /// backing field. GetRequiredService throws if the service is not registered.
      /// </summary>
      public virtual IServiceProvider ServiceProvider { get; }

      private PageFactory _PageFactory;

      public virtual PageFactory PageFactory => _PageFactory ??= ServiceProvider.GetRequiredService<PageFactory>();

      private DBContextFactory _DBContextFactory;

      public virtual DBContextFactory DBContextFactory => _DBContextFactory ??= ServiceProvider.GetRequiredService<DBContextFactory>();

      private ConfigService _ConfigService;

      public virtual ConfigService ConfigService => _ConfigService ??= ServiceProvider.GetRequiredService<ConfigService>();

      private LoadingScreenService _LoadingPopupService;

      protected virtual LoadingScreenService LoadingPopupService => _LoadingPopupService ??= ServiceProvider.GetRequiredService<LoadingScreenService>();

      private LoginService _LoginService;

      public virtual LoginService LoginService => _LoginService ??= ServiceProvider.GetRequiredService<LoginService>();

      /// <summary>
      /// The page is its own binding context, so bindings in the page's content resolve against
      /// properties such as TemaStyle.
      /// </summary>
      public BaseContentPage(IServiceProvider pServiceProvider)
      {
         ServiceProvider = pServiceProvider;
         BindingContext = this;
         Visual = VisualMarker.Material;
      }

      /// <summary>
      /// Builds the page content. ReloadComponentsInternal runs it on the main thread after
      /// OnInitAsync, then adds the floating button.
      /// </summary>
      protected abstract void InitializeComponent();

      /// <summary>
      /// Overrides must call the base version, or setup and navigation never happen.
      /// </summary>
      public virtual async Task Show(TipoAberturaEnum pTipoAbertura = TipoAberturaEnum.Normal)
      {
         await ShowInternal(pTipoAbertura);
      }

      private async Task ShowInternal(TipoAberturaEnum pTipoAbertura)
      {
         try
         {
            TipoAbertura = pTipoAbertura;

            if (!SemLoadInicializacao) await LoadingPopupService.Ativar();

            // Setup finishes before navigation, so the content exists when the page first appears.
            await InicializaInternal();

            // The navigation change runs on the main thread, and each mode decides how the page
            // enters the app.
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
                  // Reset closes every modal first, then replaces the root with this page.
                  case TipoAberturaEnum.Reset:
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
                  // Any other value, such as Nenhum, aborts the opening and the catch hides the
                  // loading screen.
                  default:
                     throw new Exception("Tipo de abertura da página não suportado!");
               }
            });
            
            // If navigation has marked the page Aberta, OnAppearing's finally turns the loading
            // screen off. Otherwise it is turned off here, and any WaitReturn caller is released
            // with default(TRetorno).
            if (PageState == PageStateEnum.Aberta) return;

            await LoadingPopupService.Desativar();

            CloseEvent.TrySetResult(default);
         }
         catch
         {
            await LoadingPopupService.Desativar();
            throw;
         }
      }

      /// <summary>
      /// Set on the first Show, so calling Show again on the same instance skips setup and does not
      /// subscribe to theme changes a second time.
      /// </summary>
      private bool Jainicializada;

      private async Task InicializaInternal()
      {
         if (!Jainicializada)
         {
            Jainicializada = true;

            // The theme loads first so OnInitAsync and InitializeComponent see it.
            // ReloadComponents comes last and only queues the UI build without waiting for it.
            await CarregaTemaAtual();

            await OnInitAsync();

            ReloadComponents();
         }
      }

      /// <summary>
      /// Loads the saved theme and subscribes to theme changes. OnDisappearing unsubscribes and
      /// each later appearing calls this again. The sequence appear, disappear, reappear therefore
      /// leaves exactly one handler attached.
      /// </summary>
      protected virtual async Task CarregaTemaAtual()
      {
         TemaStyle = await ConfigService.Get<TemaStyle>(Config.APP_TEMA);

         ConfigTemas.TemaChanged += CarregaTemaAtualEvent;
      }

      /// <summary>
      /// Runs while subscribed, re-reading the saved theme each time ConfigTemas raises
      /// TemaChanged.
      /// </summary>
      private async void CarregaTemaAtualEvent()
      {
         TemaStyle = await ConfigService.Get<TemaStyle>(Config.APP_TEMA);
      }

      /// <summary>
      /// Makes this page the flyout menu, with an empty placeholder page as the detail. PageState
      /// is not changed here.
      /// </summary>
      private async Task ChangeFlyout()
      {
         await DeviceUtil.InvokeOnMainThreadAsync(async () =>
         {
            Application.Current.MainPage = new FlyoutPage
            {
               Flyout = this,
               Detail = new NavigationPage(new ContentPage()),
               IsPresented = false,
               FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover
            };
         });
      }

      /// <summary>
      /// Makes this page the root. When the main page is a flyout, the menu is kept and only the
      /// detail is replaced.
      /// </summary>
      private async Task ChangeRootPage()
      {
         await DeviceUtil.InvokeOnMainThreadAsync(async () =>
         {
            Page mainPagePage = Application.Current.MainPage;
                     
            if (mainPagePage is FlyoutPage flyoutMainPage)
            {
               if (flyoutMainPage.Detail != null)
               {
                  // An open menu is closed, followed by a 300 ms pause before the stack is
                  // touched.
                  if (flyoutMainPage.IsPresented)
                  {
                     flyoutMainPage.IsPresented = false;
                  
                     await Task.Delay(300);
                  }

                  // Pops until one page is left; for example, a stack of 3 takes two pops. If a
                  // pop leaves the count unchanged, the method returns without replacing the root
                  // or marking the page Aberta.
                  while (flyoutMainPage.Detail.Navigation.NavigationStack.Count > 1)
                  {
                     int countPages = flyoutMainPage.Detail.Navigation.NavigationStack.Count;

                     await Application.Current.GetCurrentPage().Navigation.PopAsync();

                     if (flyoutMainPage.Detail.Navigation.NavigationStack.Count == countPages) return;
                  }
               }

               // On iOS the whole FlyoutPage is rebuilt around the same menu, whose Parent is
               // cleared first so it can join the new FlyoutPage. On other platforms only Detail
               // is swapped.
               if (Device.RuntimePlatform == "iOS")
               {
                  Page flyout = flyoutMainPage.Flyout;

                  flyout.Parent = null;

                  Application.Current.MainPage = new FlyoutPage
                  {
                     Flyout = flyout,
                     Detail = new NavigationPage(this),
                     IsPresented = false,
                     FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover
                  };
               }
               else
               {
                  flyoutMainPage.Detail = new NavigationPage(this);
               }
            }
            else
            {
               Application.Current.MainPage = new NavigationPage(this);
            }

            // Root openings have no push callback, so the page is marked open here.
            PageState = PageStateEnum.Aberta;
         });
      }

      /// <summary>
      /// Only the first TrySetResult counts and later ones are ignored. WaitReturn yields whichever
      /// value ShowInternal, CloseInternal, PopRequestedAsync or PopModalRequested sets first.
      /// </summary>
      private readonly TaskCompletionSource<TRetorno> CloseEvent = new TaskCompletionSource<TRetorno>();

      public virtual async Task Close(TRetorno pRetorno = default)
      {
         await CloseInternal(pRetorno);
      }

      /// <summary>
      /// Same wait as WaitReturn, but the result is discarded.
      /// </summary>
      public async Task WaitClose()
      {
         await WaitReturn();
      }

      public async Task<TRetorno> WaitReturn()
      {
         return await WaitCloseAsyncInternal();
      }

      /// <summary>
      /// Set by Close. PopRequestedAsync and PopModalRequested pass it to CloseEvent, and it stays
      /// default if the page is left by back navigation without Close.
      /// </summary>
      protected TRetorno Retorno;

      private async Task CloseInternal(TRetorno pRetorno)
      {
         bool fecharTela = false;
         
         // The check and the switch to Fechada happen under one lock, so with concurrent Close
         // calls only one pops the page, and a page that is not open is ignored.
         lock (this)
         {
            if (PageState == PageStateEnum.Aberta)
            {
               fecharTela = true;

               Retorno = pRetorno;

               PageState = PageStateEnum.Fechada;
            }
         }
         
         if (fecharTela)
         {
            // The pop is queued and not awaited, so Close returns before the page leaves. The
            // result arrives later through CloseEvent.
            DeviceUtil.InvokeOnMainThreadNoWait(async () =>
            {
               switch (TipoAbertura)
               {
                  // For stack openings CloseEvent is not set here. PopRequestedAsync or
                  // PopModalRequested set it with Retorno.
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
                     catch (ArgumentOutOfRangeException)
                     {
                     }

                     break;
                  // Root, Flyout and Reset openings have no stack to pop, so the result is
                  // delivered directly.
                  default:
                     NavegacaoBasePage.RemoveSeNaoForRaiz(this);
                     CloseEvent.TrySetResult(pRetorno);
                     break;
               }
            });
         
         }

      }

      /// <summary>
      /// Rebuilds the content by queuing InitializeComponent and AddFloatButton on the main thread.
      /// It returns before they run.
      /// </summary>
      protected virtual void ReloadComponents()
      {
         ReloadComponentsInternal();
      }

      /// <summary>
      /// Hook order: OnInitAsync runs once before navigation. Then come OnFirstAppearingAsync
      /// (first time only), OnAppearingAsync, initial focus, OnAfterFirstAppearingAsync (first time
      /// only) and OnAfterAppearingAsync.
      /// </summary>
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

      private bool FirstRender = true;

      /// <summary>
      /// Sealed so subclasses use the async hooks. firstRender is copied before the task starts
      /// because the task clears FirstRender, and the After hooks rely on the copy.
      /// </summary>
      protected sealed override void OnAppearing()
      {
         base.OnAppearing();

         bool firstRender = FirstRender;

         TaskUtil.RunNoWait(async () =>
         {
            try
            {
               // Nenhum means the page was put on the stack with Navigation directly instead of
               // Show.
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
                  // Later appearances reload the theme and subscribe again, because OnDisappearing
                  // unsubscribed.
                  await CarregaTemaAtual();
               }

               await OnAppearingAsync();
            }
            catch (Exception ex)
            {
               try
               {
                  await Close();
               }
               catch (InvalidOperationException)
               {
               }

               await Services.Error.HandleException(ex);

               return;
            }
            finally
            {
               // Runs on every path, turning off the loading screen that ShowInternal left on for
               // opened pages.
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

         ConfigTemas.TemaChanged -= CarregaTemaAtualEvent;
      }

      /// <summary>
      /// Focus is posted to the main thread. The null-conditional re-checks because the property
      /// can change before the callback runs.
      /// </summary>
      protected virtual void DefineFocoInicial()
      {
         if (FistFocusComponente != null)
         {
            DeviceUtil.BeginInvokeOnMainThread(() =>
            {
               FistFocusComponente?.Focus();
            });
         }
      }

      protected virtual Task<bool> OnPushRequestedAsync()
      {
         return Task.FromResult(true);
      }

      /// <summary>
      /// When the hook allows the push, the page is marked Aberta, which is what lets Close act on
      /// stack openings.
      /// </summary>
      public async Task<bool> PushRequestedAsync()
      {
         if (await OnPushRequestedAsync())
         {
            PageState = PageStateEnum.Aberta;
            return true;
         }

         return false;
      }

      protected virtual Task<bool> OnPopRequestedAsync()
      {
         return Task.FromResult(true);
      }

      /// <summary>
      /// If the hook allows leaving, it runs the InNewScope confirmation; declining keeps the page.
      /// Otherwise CloseEvent gets Retorno, and PageState is left unchanged.
      /// </summary>
      public async Task<bool> PopRequestedAsync()
      {
         await JaldaTo.Tasks.TaskUtil.ChangeThread();

         if (await OnPopRequestedAsync())
         {
            if (InNewScope && await LoginService.IsLogged() && !await ConfirmaCancelamentoAlteracoes())
            {
               return false;
            }

            CloseEvent.TrySetResult(Retorno);
            return true;
         }

         return false;
      }

      /// <summary>
      /// Returns true when leaving is allowed. Example: changes exist and DisplayAlert returns
      /// false, so alterouAlgumaCoisa stays true and the method returns false.
      /// </summary>
      protected virtual async Task<bool> ConfirmaCancelamentoAlteracoes()
      {
         bool alterouAlgumaCoisa = NewDBContext().ChangeTracker.HasChanges();
         
         if (alterouAlgumaCoisa)
         {
            alterouAlgumaCoisa = !await Components.Alert.DisplayAlert("Atenção!", 
               "As alterações realizadas não serão salvas, deseja realmente sair desta página?", 
               "Sim", 
               "Não");
         }

         return !alterouAlgumaCoisa;
      }

      protected virtual Task<bool> OnPopToRootRequestedAsync()
      {
         return Task.FromResult(true);
      }

      public async Task<bool> PopToRootRequestedAsync()
      {
         return await OnPopToRootRequestedAsync();
      }

      protected virtual bool OnPopModalRequested()
      {
         return true;
      }

      /// <summary>
      /// Modal counterpart of PopRequestedAsync. It has no confirmation step and completes
      /// CloseEvent with Retorno.
      /// </summary>
      public bool PopModalRequested()
      {
         if (OnPopModalRequested())
         {
            CloseEvent.TrySetResult(Retorno);
            return true;
         }

         return false;
      }

      protected void OnPushModalRequested()
      {
      }

      /// <summary>
      /// Marks the page open once a modal push is requested.
      /// </summary>
      public void PushModalRequested()
      {
         OnPushModalRequested();
         PageState = PageStateEnum.Aberta;
      }

      private async Task<TRetorno> WaitCloseAsyncInternal()
      {
         return await CloseEvent.Task;
      }

      private void ReloadComponentsInternal()
      {
         DeviceUtil.BeginInvokeOnMainThread(() =>
         {
            InitializeComponent();

            AddFloatButton();
         });
      }

      private FloatingButton _FloatingButton;

      protected virtual FloatingButton FloatingButton
      {
         get => _FloatingButton;
         set
         {
            if (Equals(_FloatingButton, value)) return;
            _FloatingButton = value;
            OnPropertyChanged(nameof(FloatingButton));
         }
      }

      /// <summary>
      /// Adds the button only when both the content and FloatingButton are set. It runs right after
      /// InitializeComponent.
      /// </summary>
      protected virtual void AddFloatButton()
      {
         if (Content != null && FloatingButton != null)
         {
            this.AddFloatingButton(FloatingButton);
         }
      }

      /// <summary>
      /// Obsolete with error set to true, so calling these hidden ContentPage dialogs fails to
      /// compile. Any call that still reaches them throws NotSupportedException.
      /// </summary>
      [Obsolete("Utilize o método Alert.DisplayAlert", true)]
      public new async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
      {
         throw new NotSupportedException();
      }

      [Obsolete("Utilize o método Alert.DisplayAlert", true)]
      public new async Task DisplayAlert(string title, string message, string cancel)
      {
         throw new NotSupportedException();
      }

      [Obsolete("Utilize o método Alert.DisplayAlert", true)]
      public new async Task DisplayAlert(string title, string message, string cancel, FlowDirection flowDirection)
      {
         throw new NotSupportedException();
      }

      [Obsolete("Utilize o método Alert.DisplayAlert", true)]
      public new async Task DisplayAlert(string title, string message, string accept, string cancel, FlowDirection flowDirection)
      {
         throw new NotSupportedException();
      }

      [Obsolete("Utilize o método Alert.DisplayPromptAsync", true)]
      public new async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
      {
         throw new NotSupportedException();
      }

      [Obsolete("Utilize o método Alert.DisplayActionSheet", true)]
      public new async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
      {
         throw new NotSupportedException();
      }

      [Obsolete("Utilize o método Alert.DisplayActionSheet", true)]
      public new async Task<string> DisplayActionSheet(string title, string cancel, string destruction, FlowDirection flowDirection, params string[] buttons)
      {
         throw new NotSupportedException();
      }
      
      [Obsolete("Utilize o método Alert.DisplaySnackBarAsync", true)]
      public async Task<bool> DisplaySnackBarAsync(string message, string actionButtonText, Func<Task> action, TimeSpan? duration = null)
      {
         throw new NotSupportedException();
      }
      
      [Obsolete("Utilize o método Alert.DisplaySnackBarAsync", true)]
      public async Task<bool> DisplaySnackBarAsync(SnackBarOptions snackBarOptions)
      {
         throw new NotSupportedException();
      }
      
      [Obsolete("Utilize o método Alert.DisplayToast", true)]
      public void DisplayToast(string message, int durationMilliseconds = 3000)
      {
         throw new NotSupportedException();
      }
      
      [Obsolete("Utilize o método Alert.DisplayToast", true)]
      public void DisplayToast(ToastOptions toastOptions)
      {
         throw new NotSupportedException();
      }

      /// <summary>
      /// Every property notification, including those from the base class, is posted to the main
      /// thread, so handlers run after the setter returns rather than during it.
      /// </summary>
      protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         DeviceUtil.BeginInvokeOnMainThread(() =>
         {
            OnPropertyChange(propertyName);
         });
      }

      [DebuggerHidden]
      private void OnPropertyChange(string propertyName = null)
      {
         base.OnPropertyChanged(propertyName);
      }

      /// <summary>
      /// Each call returns a new context from the factory.
      /// </summary>
      protected NordaNor.DBContext NewDBContext()
      {
         return DBContextFactory.NewDBContext(false);
      }

      protected NordaNor.DBContextApp NewDBContextApp()
      {
         return DBContextFactory.NewDBContextApp(false);
      }

      /// <summary>
      /// With only this page on the stack, back ends the app and returns true to consume the press.
      /// Otherwise the default behavior applies.
      /// </summary>
      protected override bool OnBackButtonPressed()
      {
         if (Navigation.NavigationStack.Count == 1)
         {
            DeviceUtil.FinalizarAplicativo();
            return true;
         }

         return base.OnBackButtonPressed();
      }
   }
}
