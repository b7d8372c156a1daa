/*
 * Attaches an async handler to CarouselView.CurrentItemChanged. Each change starts pFunc through
 * TaskUtil.RunNoWait, so the event returns without waiting for it.
 */
using System;
using System.Threading.Tasks;
using CyleRa.Util;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class CarouselViewExtension
    {
        public static CarouselView OnCurrentItemChanged(this CarouselView pCarousel, Func<CurrentItemChangedEventArgs, Task> pFunc)
        {
            pCarousel.CurrentItemChanged += (sender, e) => TaskUtil.RunNoWait(async () =>
            {
                await pFunc(e);
            });
            return pCarousel;
        }
    }
}
