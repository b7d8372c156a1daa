/*
 * Fluent helpers for Xamarin.Forms elements, mainly tap handling. SetTapCommand and
 * SetLongTapCommand both call _InternalSetTapCommand. That method wires Buttons and MenuItems
 * through Clicked, and other elements through TouchEffect commands. Every handler ends in
 * _OnClickEvent, which disables the element while the callback runs, optionally holds the
 * AppUi.TravarTela handle, passes exceptions to Error.HandleException, and re-enables the element
 * afterwards.
 */
#region

using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using JaldaTo.UI;
using CyleRa.Applications;
using CyleRa.Services;
using CyleRa.Util;

#endregion

namespace CyleRa.Components
{
    public static class ElementExtension
    {
        public static T BindSetDynamicResource<T>(this T pObject, BindableProperty bindableProperty, string key) where T : Element
        {
            pObject.SetDynamicResource(bindableProperty, key);
            return pObject;
        }

        public static T SetLongTapCommand<T>(this T pObject, Func<Task> pAction, bool travarTela = false, bool naoDesativarComponente = false) where T : Element
        {
            // Same as SetTapCommand, except pLongClick is true, which selects the long-press
            // wiring.
            return pObject._InternalSetTapCommand(pAction, travarTela, true, naoDesativarComponente);
        }

        public static T SetTapCommand<T>(this T pObject, Func<Task> pAction, bool travarTela = false, bool naoDesativarComponente = false) where T : Element
        {
             return pObject._InternalSetTapCommand(pAction, travarTela, false, naoDesativarComponente);
        }

        private static T _InternalSetTapCommand<T>(this T pElement, Func<Task> pFuncEvent, bool pTravarTela = false, bool pLongClick = false, bool naoDesativarComponente = false) where T : Element
        {
            if (!pLongClick)
            {
                switch (pElement)
                {
                    case Button pButton:
                        // Clicked handlers accumulate, so calling this twice on a Button runs the
                        // callback twice per click.
                        pButton.Clicked += async (sender, e) => await _OnClickEvent(pElement, pFuncEvent, pTravarTela, naoDesativarComponente);
                        break;
                    case MenuItem pMenuItem:
                        pMenuItem.Clicked += async (sender, e) => await _OnClickEvent(pElement, pFuncEvent, pTravarTela, naoDesativarComponente);
                        break;
                    default:
                        // NativeAnimation turns on the platform touch feedback for the
                        // TouchEffect.
                        pElement.SetValue(TouchEffect.NativeAnimationProperty, true);
                        // SetValue replaces any earlier command, so for these elements only the
                        // most recent callback runs.
                        pElement.SetValue(TouchEffect.CommandProperty, new Command(async (o) => await _OnClickEvent(pElement, pFuncEvent, pTravarTela, naoDesativarComponente)));
                        break;
                }
            }
            else
            {
                // Long presses always go through TouchEffect's LongPressCommand, Buttons and
                // MenuItems included.
                pElement.SetValue(TouchEffect.NativeAnimationProperty, true);
                pElement.SetValue(TouchEffect.LongPressCommandProperty, new Command(async (o) => await _OnClickEvent(pElement, pFuncEvent, pTravarTela, naoDesativarComponente)));
            }

            return pElement;
        }

        private static async Task _OnClickEvent<T>(T pElement, Func<Task> pFuncEvent, bool pTravarTela = false, bool naoDesativarComponente = false)
        {
            // Disabling before the first await keeps a VisualElement from accepting repeat taps
            // while the callback runs. A MenuItem is not a VisualElement, so it is never disabled.
            _EnableElement(naoDesativarComponente, pElement, false);
            try
            {
                // ConfigureThreadEvents is awaited before the callback on every tap.
                await ApplicationService.ConfigureThreadEvents();

                if (pTravarTela)
                {
                    // The await using block disposes the lock handle at the end of the block, even
                    // if pFuncEvent throws.
                    await using var loadingScreen = await AppUi.TravarTela();

                    await pFuncEvent();
                }
                else
                {
                    await pFuncEvent();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handled here and do not propagate into the event or command that
                // invoked this method.
                await Error.HandleException(ex);
            }
            finally
            {
                // In finally, so the element is enabled again after a failure as well.
                _EnableElement(naoDesativarComponente, pElement, true);
            }
        }

        /// <summary>
        /// Starts pFunc on the element without waiting and returns the element at once, so it can
        /// sit inside a fluent chain.
        /// </summary>
        public static TElement This<TElement>(this TElement pElement, Func<TElement, Task> pFunc) where TElement : Element
        {
            TaskUtil.RunNoWait(async () => await pFunc(pElement));
            return pElement;
        }

        private static void _EnableElement<T>(bool naoDesativarComponente, T pElement, bool pEnable)
        {
            if (naoDesativarComponente) return;
            // IsEnabled is changed on the main thread, since this can run after awaits on another
            // thread.
            if (pElement is VisualElement elemento)DeviceUtil.BeginInvokeOnMainThread(() => elemento.IsEnabled = pEnable);
        }
    }
}
