using System.IO;
using System.Threading.Tasks;

namespace CyleRa.Services
{
    /// <summary>Recorte e redimensionamento de imagens feitos pela plataforma.</summary>
    public interface IImageCropperService
    {
        Task<Stream> ShowCropFromFile(Stream imageFile, CropShapeType pCropShapeType, string title = null, int aspectRatioX = 1, int aspectRatioY = 1);

        Task<Stream> ResizeImage(Stream imageData, double width, double height, int compressQuality = 90);
    }
}
