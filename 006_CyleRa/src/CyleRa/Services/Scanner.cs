/*
 * Pushes a camera scanner page onto the current navigation stack and passes the first decoded text
 * to the given callback after removing the page. The camera permission is checked, and requested
 * if it is not granted, before the page is built.
 */
using ZXing.Net.Mobile.Forms;
using CyleRa.Applications;
using CyleRa.Util;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;

namespace CyleRa.Services
{
    public class Scanner
    {
        /// <summary>
        /// The returned task completes once the page has been pushed, not when a code is read.
        /// pFunc runs later, on the main thread, from the result handler.
        /// </summary>
        public async Task Scan(Func<string, Task> pFunc)
        {
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (status != PermissionStatus.Granted)
                    status = await Permissions.RequestAsync<Permissions.Camera>();
            });

            await Task.Run(async () =>
            {
                var scanPage = new ZXingScannerPage
                {
                    DefaultOverlayTopText = "Alinhe o código de barras na moldura.",
                    DefaultOverlayBottomText = string.Empty,
                    DefaultOverlayShowFlashButton = true,
                };
                var lido = false;
                scanPage.OnScanResult += (result) =>
                {
                    // The flag drops every result after the first, so the page is removed and
                    // pFunc is called once per scan.
                    if (lido)
                        return;
                    lido = true;
                    DeviceUtil.InvokeOnMainThreadNoWait(async () =>
                    {
                        Application.Current.GetNavigationPage().Navigation.RemovePage(scanPage);

                        await pFunc(result.Text);
                    });
                };
                await DeviceUtil.InvokeOnMainThreadAsync(async () => await Application.Current.GetNavigationPage().Navigation.PushAsync(scanPage));
            });


        }
    }
}
