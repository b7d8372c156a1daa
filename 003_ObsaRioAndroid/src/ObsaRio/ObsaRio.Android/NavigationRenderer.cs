using CyleRa.Applications;
using CyleRa.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(ObsaRio.Droid.NavigationRenderer))]

namespace ObsaRio.Droid
{
    /// <summary>
    /// The NavigationPage renderer: each push and pop is first offered to the page (IBasePage) through
    /// CyleRa's SharedNavigationRenderer, which may refuse it (unsaved changes) or mark the page open.
    /// </summary>
    public class NavigationRenderer : NavigationPageRenderer
    {
        private static SharedNavigationRenderer Shared =>
            (Application.Current as BaseApplication)?.SharedNavigationRenderer;

        protected override async Task<bool> OnPushAsync(Page view, bool animated)
        {
            if (Shared != null && !await Shared.PushRequestedAsync(view))
                return false;

            return await base.OnPushAsync(view, animated);
        }

        protected override async Task<bool> OnPopViewAsync(Page page, bool animated)
        {
            if (Shared != null && !await Shared.PopRequestedAsync(page))
                return false;

            return await base.OnPopViewAsync(page, animated);
        }
    }
}
