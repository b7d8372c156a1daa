/*
 * Gets an image stream from the camera or the photo library, from a solid colour, or from a
 * screenshot, and hands cropping to the injected cropper. To pick an image, an action sheet is
 * shown and then the media picker runs on the main thread. The chosen file is opened for reading
 * only after the try block. Failures become ValmelorException messages, except a choice of the
 * extra button, which reaches the caller as DropSelectedException.
 */
using JaldaTo;
using JaldaTo.Exceptions;
using CyleRa.Components;
using CyleRa.Configuration;
using CyleRa.Util;
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyleRa.Services
{
    public class ImagemService
    {
        readonly IServiceProvider ServiceProvider;
        readonly ISpecificPlatform SpecificPlatform;
        readonly IImageCropperService ImageCropperService;

        public ImagemService(IServiceProvider pServiceProvider, ISpecificPlatform pSpecificPlatform, IImageCropperService pImageCropperService)
        {
            ServiceProvider = pServiceProvider;
            SpecificPlatform = pSpecificPlatform;
            ImageCropperService = pImageCropperService;
        }

        /// <summary>
        /// Returns null when the sheet is cancelled or nothing is picked. Choosing dropButton
        /// throws DropSelectedException instead, so callers can tell the extra option apart from a
        /// cancel.
        /// </summary>
        public async Task<Stream> SelectImage(string title = "", string photoLibraryTitle = "Biblioteca de Fotos", string cameraTitle = "Tirar uma Foto", string dropButton = null)
        {
            FileBase imagemSelecionada = null;
            string action;

            try
            {
                action = await Alert.DisplayActionSheet(title, "Cancelar", dropButton, cameraTitle, photoLibraryTitle);

                await DeviceUtil.InvokeOnMainThreadAsync(async () =>
                {
                    if (action == cameraTitle)
                    {
                        imagemSelecionada = await MediaPicker.CapturePhotoAsync();
                    }
                    else if (action == photoLibraryTitle)
                    {
                        imagemSelecionada = await MediaPicker.PickPhotoAsync();
                    }
                    else if (action == dropButton)
                    {
                        throw new DropSelectedException();
                    }
                });
            }
            catch (PermissionException ex)
            {
                throw new ValmelorException($"A permissão para esta funcionalidade não está liberada: {ex.Message}");
            }

            catch (DropSelectedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ValmelorException("Não é possível acessar a imagem selecionada na pasta de origem." +
                    $"{Environment.NewLine}{Environment.NewLine}" +
                    $"Por favor, mova ou faça uma cópia da imagem para a pasta de Fotos do smartphone ou selecione outra imagem.\n{ex.Message}");
            }

            // Opening the stream happens outside the try, so a read failure here reaches the
            // caller unwrapped.
            if (imagemSelecionada != null)
            {
                return await imagemSelecionada.OpenReadAsync();
            }

            return null;

        }

        public async Task<Stream> CropImage(Stream imageFile, CropShapeType pCropShapeType, string title = null, int aspectRatioX = 1, int aspectRatioY = 1)
        {
            return await ImageCropperService.ShowCropFromFile(imageFile, pCropShapeType, title, aspectRatioX, aspectRatioY);
        }

        public async Task<Stream> CreateImageFromColor(System.Drawing.Color pColor)
        {
            // The yield makes the method return to its caller before the Skia drawing runs.
            await Task.Yield();

            // Only R, G and B are copied, so the single pixel is opaque whatever alpha pColor had.
            var skColor = new SKColor(pColor.R, pColor.G, pColor.B);
            using var skBitmap = new SKBitmap(1, 1, false);

            using var surface = new SKCanvas(skBitmap);
            surface.Clear(skColor);

            using var pixmap = skBitmap.PeekPixels();
            using var skImage = SKImage.FromPixels(pixmap);
            // The image is encoded in the default format. Passing true lets the returned stream
            // own the encoded data, so the data outlives the disposal of the image, the pixmap,
            // the canvas and the bitmap.
            return skImage.Encode().AsStream(true);
        }

        public async Task<Stream> ScreenShot()
        {
            try
            {
                // The capture runs on the main thread. The source stream is disposed only after
                // its content has been passed to CreateMemoryStream, and any failure is rethrown
                // as a ValmelorException.
                var screen = await DeviceUtil.InvokeOnMainThreadAsync(Screenshot.CaptureAsync);
                using var streamImagem = await screen.OpenReadAsync();
                return await streamImagem.CreateMemoryStream();
            }
            catch (Exception ex)
            {
                throw ValmelorException.CreateInstance(ex, "Não foi possível capturar a tela!");
            }
        }

        public class DropSelectedException : Exception
        {

        }
    }
}
