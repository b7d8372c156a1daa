// Stand-in for Xamarin.Essentials (MediaPicker, FileBase/FileResult, Screenshot). The camera and the gallery
// are the person at the screen: they answer with the path of an image file on this machine, or cancel.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Libs.Phone;

namespace Xamarin.Essentials
{
    public class FileBase
    {
        public FileBase(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath)) throw new ArgumentNullException(nameof(fullPath));
            FullPath = Path.GetFullPath(fullPath);
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync()
            => Ask("camera", "Camera", "Take a photo: answer with the path of an image file on this machine");

        public static Task<FileResult> PickPhotoAsync()
            => Ask("gallery", "Photos", "Pick a photo: answer with the path of an image file on this machine");

        /// <summary>Asks until the person names a file that exists, or cancels (null).</summary>
        static async Task<FileResult> Ask(string kind, string title, string message)
        {
            while (true)
            {
                var path = await Screen.AskText(kind, title, message, "path of the image");
                if (string.IsNullOrWhiteSpace(path)) return null;
                path = path.Trim().Trim('"');
                if (File.Exists(path)) return new FileResult(path);
                message = "No such file: " + path + ". Answer with the path of an image file on this machine";
            }
        }
    }

    public static class Screenshot
    {
        /// <summary>The phone's screen is text, not pixels: there is nothing to capture.</summary>
        public static Task<ScreenshotResult> CaptureAsync()
            => Task.FromException<ScreenshotResult>(new FeatureNotSupportedException("The text screen has no pixels to capture."));
    }

    public class ScreenshotResult
    {
        ScreenshotResult() { }
        public Task<Stream> OpenReadAsync() => Task.FromException<Stream>(new FeatureNotSupportedException());
    }
}
