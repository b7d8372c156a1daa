/*
 * Takes an image stream, a CropShapeType, an optional title and an aspect ratio that defaults to
 * 1:1, and returns a Task of Stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace CyleRa.Services
{
    /// <summary>Recorte de imagens feito pela plataforma.</summary>
    public interface IImageCropperService
    {
        Task<Stream> ShowCropFromFile(Stream imageFile, CropShapeType pCropShapeType, string title = null, int aspectRatioX = 1, int aspectRatioY = 1);
    }
}
