
/*
 * Chainable Xamarin.Forms element helpers, each returning the element it was given. GotFocus and
 * LostFocus attach async handlers that run ApplicationService.ConfigureThreadEvents, then the
 * callback (optionally inside the scope from AppUi.TravarTela), and pass any exception to
 * Error.HandleException. The rest record a page's first-focus element, add behaviors and request
 * focus.
 */
using CyleRa.Applications;
using CyleRa.Pages;
using CyleRa.Services;
using CyleRa.Util;

using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class VisualElementExtension
    {
        /// <summary>
        /// Each call subscribes a new lambda that is not kept anywhere, so it cannot be
        /// unsubscribed and repeated calls run every handler.
        /// </summary>
        public static T GotFocus<T>(this T pObject, Func<Task> pFunc, bool pTravarTela = false) where T : VisualElement
        {
            // The event delegate returns void, so this try/catch is the only place a failure from
            // pFunc can be observed.
            pObject.Focused += async (object? s, FocusEventArgs e) => {
                try
                {
                    await ApplicationService.ConfigureThreadEvents();

                    if (pTravarTela == true)
                    {
                        // The scope is disposed once pFunc completes or throws, before the catch
                        // runs.
                        await using (var loading = await JaldaTo.UI.AppUi.TravarTela())
                        {
                            await pFunc();
                        };
                    }
                    else
                    {
                        await pFunc();
                    }
                }
                catch(Exception ex)
                {
                    await Error.HandleException(ex);
                }
            };
            return pObject;
        }

        public static T LostFocus<T>(this T pObject, Func<Task> pFunc, bool pTravarTela = false) where T : VisualElement
        {
            pObject.Unfocused += async (object? s, FocusEventArgs e) =>
            {
                try
                {
                    await ApplicationService.ConfigureThreadEvents();

                    if (pTravarTela == true)
                    {
                        await using (var loading = await JaldaTo.UI.AppUi.TravarTela())
                        {
                            await pFunc();
                        };
                    }
                    else
                    {
                        await pFunc();
                    }
                }
                catch (Exception ex)
                {
                    await Error.HandleException(ex);
                };
            };
            return pObject;
        }

        public static T SetFirstFocus<T>(this T pObject, IBasePage pPagina) where T : VisualElement
        {
            pPagina.FistFocusComponente = pObject;

            return pObject;
        }

        public static TBindable AddBehavior<TBindable>(
            this TBindable bindable,
            params Behavior[] pBehaviors) where TBindable : VisualElement
        {
            // Behaviors are added in argument order; an empty array adds nothing.
            pBehaviors.ToList().ForEach(behavior => bindable.Behaviors.Add(behavior));

            return bindable;
        }
        public static bool SetFocus<T>(this T pObject) where T : VisualElement
        {
            // The result is whatever DeviceUtil.BeginInvokeOnMainThread returns for the Focus
            // call.
            return DeviceUtil.BeginInvokeOnMainThread(() => {
                return pObject.Focus();
            });
        }
    }
}
