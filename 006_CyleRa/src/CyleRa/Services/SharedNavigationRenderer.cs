/*
 * Routes navigation requests to pages that implement IBasePage, so each page can allow or refuse
 * being pushed, popped or popped to root. Pages of any other type are always allowed. An exception
 * from a page's handler is passed to HandleException and counts as a refusal. The constructor
 * subscribes to modal events on Application.Current, so an application must exist when this object
 * is created.
 */
using CyleRa.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Services
{
    public class SharedNavigationRenderer
    {
        public SharedNavigationRenderer()
        {
            Application.Current.ModalPopping += PopModalRequested;
            Application.Current.ModalPushing += PushModalRequested;
        }

        public async Task<bool> PushRequestedAsync(Page page)
        {
            try
            {
                // A page of any other type falls through to the true below.
                if (page is IBasePage basePage)
                    return await basePage.PushRequestedAsync();
            }
            catch (Exception ex)
            {
                await ex.HandleException(false, false);
                return false;
            }

            return true;
        }

        public async Task<bool> PopRequestedAsync(Page page)
        {
            try
            {
                if (page is IBasePage basePage)
                    return await basePage.PopRequestedAsync();
            }
            catch (Exception ex)
            {
                await ex.HandleException(false, false);
                return false;
            }

            return true;
        }

        public async Task<bool> PopToRootRequestedAsync(Page page)
        {
            try
            {
                if (page is IBasePage basePage)
                    return await basePage.PopToRootRequestedAsync();
            }
            catch (Exception ex)
            {
                await ex.HandleException(false, false);
                return false;
            }

            return true;
        }

        public void PopModalRequested(object sender, ModalPoppingEventArgs e)
        {
            // Only a modal pop can be vetoed: a false answer sets Cancel. A modal push below is
            // only reported to the page and cannot be stopped.
            if (NavegacaoBasePage.BasePageDoModal(e.Modal) is IBasePage basePage)
                e.Cancel = !(basePage.PopModalRequested());
        }

        public void PushModalRequested(object sender, ModalPushingEventArgs e)
        {
            if (NavegacaoBasePage.BasePageDoModal(e.Modal) is IBasePage basePage)
                basePage.PushModalRequested();
        }
    }
}
