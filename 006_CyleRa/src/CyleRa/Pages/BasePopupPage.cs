/*
 * Provides a base for popup pages that resolve their services lazily from the injected provider,
 * build their UI on the main thread and report a typed result when they close. Show or
 * ShowParallel pushes the page and keeps the push in OpenTask. Close stores the result, waits for
 * that push to finish, then removes the page. Once Parent becomes null, CloseEvent is completed
 * with the stored result, and callers read it through WaitCloseAsync. The first appearance runs
 * OnInitAsync before OnAppearingAsync. Any error from these hooks removes the popup and passes the
 * error to Error.HandleException.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using CyleRa.DataBase;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using CyleRa.Util;
using Rg.Plugins.Popup.Contracts;
using CyleRa.Services;

namespace CyleRa.Pages
{
    public abstract class BasePopupPage : BasePopupPage<bool>
    {
        protected BasePopupPage(IServiceProvider pServiceProvider) : base(pServiceProvider) { }
    }

    public abstract class BasePopupPage<T> : PopupPage
    {
        public BasePopupPage(IServiceProvider pServiceProvider)
        {
            ServiceProvider = pServiceProvider;
            // Bindings built in InitializeComponent resolve against this page's own properties,
            // such as CloseWhenBackButtonPressed and the subclass properties.
            BindingContext = this;
            Visual = VisualMarker.Material;
            this.ObservableProperty(t => t.Parent, async () =>
            {
                // OnParentSet also completes CloseEvent when Parent becomes null. TrySetResult
                // makes the second completion a no-op, so the awaiting caller gets the result
                // once.
                if (Parent == null)
                    CloseEvent.TrySetResult(_Retorno);
            });

            // InitializeComponent is not called inline. It is queued through DeviceUtil to the
            // main thread, and subclasses can call ReloadComponents again to rebuild the whole UI.
            ReloadComponents();
        }

        protected abstract void InitializeComponent();

        public virtual IServiceProvider ServiceProvider { get; }
        private PageFactory _PageFactory;
        public virtual PageFactory PageFactory
            => _PageFactory ??= ServiceProvider.GetRequiredService<PageFactory>();

        private DBContextFactory _DBContextFactory;
        public virtual DBContextFactory DBContextFactory
            => _DBContextFactory ??= ServiceProvider.GetRequiredService<DBContextFactory>();

        private IPopupNavigation _PopupNavigation;
        public virtual IPopupNavigation PopupNavigation
            => _PopupNavigation ??= ServiceProvider.GetRequiredService<IPopupNavigation>();

        bool FirstRender = true;

        /// <summary>
        /// Sealed so subclasses put per-appearance work in OnInitAsync, OnAppearingAsync and
        /// OnAfterAppearingAsync. This method returns without waiting for those hooks.
        /// </summary>
        protected sealed override void OnAppearing()
        {
            base.OnAppearing();

            TaskUtil.RunNoWait(async () =>
            {
                try
                {
                    if (FirstRender)
                    {
                        await OnInitAsync();
                        // The flag is cleared only after OnInitAsync succeeds. If initialisation
                        // throws on the first appearance, the next appearance runs it again.
                        FirstRender = false;
                    }

                    await OnAppearingAsync();
                }
                catch (Exception ex)
                {
                    try
                    {
                        // An InvalidOperationException from the removal is swallowed, so the
                        // original exception still reaches Error.HandleException.
                        await PopupNavigation.RemovePageAsync(this, true);
                    }
                    catch(InvalidOperationException){ }
                    await Error.HandleException(ex, false);

                    return; // Não executa OnAfterAppearingAsync
                }

                try
                {
                    // Runs in its own try block, so a failure here is reported but, unlike the
                    // block above, does not remove the popup.
                    await OnAfterAppearingAsync();
                }
                catch (Exception ex)
                {
                    await Error.HandleException(ex, false);
                }
            });
        }

        public async Task Show()
        {
            // Stored so that a Close issued while the push is still running waits for it before
            // removing the page.
            OpenTask = PopupNavigation.PushAsync(this);
            await OpenTask;
        }

        public void ShowParallel()
        {
            // Returns at once. The push, without animation, runs on the main thread via
            // DeviceUtil, and push errors are handled inside the task, not thrown to the caller.
            OpenTask = Task.Run(async () =>
            {
                try
                {
                    await DeviceUtil.InvokeOnMainThreadAsync(async () =>
                    {
                        await PopupNavigation.PushAsync(this, false);
                    });
                }
                catch (Exception ex)
                {
                    await Error.HandleException(ex, true);
                }
            });
            OpenTask.ConfigureAwait(false);
        }

        protected Task OpenTask;

        protected T _Retorno;

        /// <summary>
        /// For the non-generic BasePopupPage, omitting the argument gives a result of false. The
        /// page is removed only while it still has a parent, so calling Close on a popup that is
        /// already gone only records the value.
        /// </summary>
        public async Task Close(T pRetorno = default)
        {
            _Retorno = pRetorno;

            if (OpenTask != null)
                await OpenTask;

            if (Parent != null)
                await PopupNavigation.RemovePageAsync(this);
        }

        public void OnClose()
        {
            CloseEvent.TrySetResult(_Retorno);
            TaskUtil.RunNoWait(async () =>
            {
                await OnCloseAsync();
            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent == null)
                OnClose();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the press was handled. With
            // CloseWhenBackButtonPressed false the back button is consumed and the popup stays
            // open; with true the base behaviour applies.
            return !CloseWhenBackButtonPressed || base.OnBackButtonPressed();
        }

        protected virtual void ReloadComponents()
        {
            DeviceUtil.BeginInvokeOnMainThread(() =>
            {
                InitializeComponent();
            });
        }

        bool closeWhenBackButtonPressed;
        public bool CloseWhenBackButtonPressed
        {
            get => closeWhenBackButtonPressed;
            set
            {
                if (closeWhenBackButtonPressed == value)
                    return;

                closeWhenBackButtonPressed = value;
                OnPropertyChanged(nameof(CloseWhenBackButtonPressed));
            }
        }

        TaskCompletionSource<T> closeEvent = new TaskCompletionSource<T>();
        /// <summary>
        /// WaitCloseAsync reads this property when it is called. Replacing the source afterwards
        /// does not affect callers already waiting on the old task.
        /// </summary>
        public TaskCompletionSource<T> CloseEvent
        {
            get => closeEvent;
            set
            {
                if (Equals(closeEvent, value))
                {
                    return;
                }

                closeEvent = value;
                OnPropertyChanged(nameof(CloseEvent));
            }
        }

        /// <summary>
        /// Default hooks complete immediately, so subclasses override only the ones they need.
        /// </summary>
        protected virtual async Task OnInitAsync()
        {
            await Task.FromResult(0);
        }

        protected virtual async Task OnAppearingAsync()
        {
            await Task.FromResult(0);
        }

        protected virtual async Task OnAfterAppearingAsync()
        {
            await Task.FromResult(0);
        }

        protected virtual async Task OnCloseAsync()
        {
            await Task.FromResult(0);
        }

        public async Task<T> WaitCloseAsync()
        {
            return await CloseEvent.Task;
        }
    }
}
