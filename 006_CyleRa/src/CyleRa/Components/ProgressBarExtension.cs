/*
 * Hooks a Xamarin.Forms ProgressBar to a double property of a context via ObservableProperty,
 * whose callback animates the bar on the main thread.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using CyleRa.Util;
using Xamarin.Forms;
using static CyleRa.Util.INotifyPropertyChangedExtension;

namespace CyleRa.Components
{
    public static class ProgressBarExtension
    {
        public static T BindProgress<T, TContext>(this T pProgressBar, TContext pContext, Expression<System.Func<TContext, double>> keySelector) where T : ProgressBar where TContext : class, INotifyPropertyChanged
        {
            pContext.ObservableProperty(keySelector, async (double percentual) => {
                await DeviceUtil.InvokeOnMainThreadAsync(async () =>
                {
                    // Divides by 100, so 45 gives 0.45, animated linearly over 100 ms.
                    await pProgressBar.ProgressTo(percentual / 100, 100, Easing.Linear);
                });
            });

            // Returns the bar itself, allowing fluent chaining.
            return pProgressBar;
        }
    }
}
