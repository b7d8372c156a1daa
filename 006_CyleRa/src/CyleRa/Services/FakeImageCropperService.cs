/*
 * Implements the cropper contract without doing any work: the crop call and the resize call both
 * return the stream they were given, unchanged, and ignore the shape, size and quality arguments.
 */
using JaldaTo.Exceptions;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyleRa.Services
{
    public class FakeImageCropperService : IImageCropperService
    {
        public async Task<Stream> ShowCropFromFile(Stream imageFile, CropShapeType pCropShapeType, string title = null, int aspectRatioX = 1, int aspectRatioY = 1)
        {
            return imageFile;
        }

        public async Task<Stream> ResizeImage(Stream imageData, double width, double height, int compressQuality = 90)
        {
            return imageData;
        }
    }
}
