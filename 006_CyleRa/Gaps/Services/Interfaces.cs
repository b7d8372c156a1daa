using System;
using System.IO;
using System.Threading.Tasks;

namespace CyleRa.Services
{
    public enum CropShapeType
    {
        Rectangle = 0,
        Oval,
    }

    /// <summary>Recorte e redimensionamento de imagens feitos pela plataforma.</summary>
    public interface IImageCropperService
    {
        Task<Stream> ShowCropFromFile(Stream imageFile, CropShapeType pCropShapeType, string title = null, int aspectRatioX = 1, int aspectRatioY = 1);

        Task<Stream> ResizeImage(Stream imageData, double width, double height, int compressQuality = 90);
    }

    /// <summary>Estado do GPS do aparelho, implementado pela plataforma.</summary>
    public interface IGeolocationService
    {
        Task<bool> VerificarLocalizacaoAtiva();

        Task AbrirConfiguracaoLocalizacao();
    }

    public static class ExceptionExtension
    {
        /// <summary>Mesmo tratamento do Error.HandleException, a partir da excecao.</summary>
        public static Task HandleException(this Exception pEx, bool pToast = false, bool pNoShow = false)
        {
            return Error.HandleException(pEx, pToast, pNoShow);
        }
    }
}
