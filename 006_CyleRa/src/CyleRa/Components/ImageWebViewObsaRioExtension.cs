/*
 * Extension methods that ObsaRio pages chain on Image and WebView. They cover an image filled from
 * an asynchronously produced stream, a tap that loads images into a ZoomPopup resolved from a new
 * dependency-injection scope, and a callback after each WebView navigation. Failures inside each
 * async body go to Error.HandleException instead of escaping.
 */
using CyleRa.Applications;
using CyleRa.Pages;
using CyleRa.Services;
using CyleRa.Util;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>Image and WebView members that ObsaRio's pages call.</summary>
    public static class ImageWebViewObsaRioExtension
    {
        /// <summary>Loads the image from a stream produced in the background, then shows it.</summary>
        public static TImage SetImageSource<TImage>(this TImage pImage, Func<Task<Stream>> pFuncStream) where TImage : Image
        {
            // The load is handed to TaskUtil.RunNoWait and not awaited here.
            TaskUtil.RunNoWait(async () =>
            {
                try
                {
                    Stream stream = await pFuncStream();
                    // A null stream leaves the current Source unchanged.
                    if (stream == null)
                        return;

                    // Copying into memory lets the using block dispose the original stream at
                    // once. The byte array then lets the factory below build a new MemoryStream
                    // each time Xamarin asks for one.
                    var memoria = new MemoryStream();
                    using (stream)
                    {
                        await stream.CopyToAsync(memoria);
                    }
                    byte[] bytes = memoria.ToArray();

                    // Source is a bindable property of the view, so it is assigned on the main
                    // thread.
                    DeviceUtil.BeginInvokeOnMainThread(() =>
                    {
                        pImage.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
                    });
                }
                catch (Exception ex)
                {
                    await Error.HandleException(ex, true, true);
                }
            });

            return pImage;
        }

        /// <summary>A tap on the image opens the zoom popup with the images the function gives.</summary>
        public static TImage OpenZoomClick<TImage>(this TImage pImage, Func<Task<List<Stream>>> pFuncImagens) where TImage : Image
        {
            return pImage.SetTapCommand(async () =>
            {
                // The images are fetched again on every tap, and a null list becomes an empty one.
                List<Stream> imagens = await pFuncImagens();
                IServiceScope escopo = ApplicationService.GlobalServiceProvider.CreateScope();
                ZoomPopup zoom = escopo.ServiceProvider.GetRequiredService<ZoomPopup>();
                await zoom.Carrega(imagens ?? new List<Stream>());
                await zoom.Show();
            });
        }

        /// <summary>Runs pFunc each time the web view has finished loading a page.</summary>
        public static TWebView OnNavigated<TWebView>(this TWebView pWebView, Func<TWebView, Task> pFunc) where TWebView : WebView
        {
            // Each call adds another handler. Exceptions are caught here because an async void
            // event handler has no caller to receive them.
            pWebView.Navigated += async (elemento, evento) =>
            {
                try
                {
                    await pFunc((TWebView)elemento);
                }
                catch (Exception ex)
                {
                    await Error.HandleException(ex);
                }
            };
            return pWebView;
        }
    }
}
