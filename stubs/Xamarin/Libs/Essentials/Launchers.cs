// Stand-in for Xamarin.Essentials (Launcher with OpenFileRequest, Map, Email, PhoneDialer, Share): the phone hands these to other
// apps, which are not here; the text screen says what the phone was asked to do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Libs.Phone;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        // The schemes that an app on the phone stand-in answers: the screen notes what was asked.
        static readonly string[] Handled = { "http", "https", "mailto", "tel", "sms", "geo", "file" };

        /// <summary>True for the schemes the stand-in handles; no other app (such as comgooglemaps://) is installed.</summary>
        public static Task<bool> CanOpenAsync(string uri)
            => Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out var u) && Handled.Contains(u.Scheme.ToLowerInvariant()));

        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            Screen.Notice("open", uri);
            return Task.CompletedTask;
        }

        /// <summary>Hands a file of the app to the app that opens its kind (through a content URI on the phone).</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null) throw new ArgumentException("A file to open is required.", nameof(request));
            Screen.Notice("open file", request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public enum NavigationMode { None = 0, Default = 1, Bicycling = 2, Driving = 3, Transit = 4, Walking = 5 }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; } = NavigationMode.None;

        internal string Describe()
            => (string.IsNullOrEmpty(Name) ? "" : " \"" + Name + "\"") + (NavigationMode == NavigationMode.None ? "" : " (" + NavigationMode.ToString().ToLowerInvariant() + ")");
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            Screen.Notice("map", location + (options?.Describe() ?? ""));
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            if (placemark == null) throw new ArgumentNullException(nameof(placemark));
            Screen.Notice("map", placemark + (options?.Describe() ?? ""));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            // A null message throws here, while Xamarin.Essentials accepts null and opens an empty
            // composer.
            if (message == null) throw new ArgumentNullException(nameof(message));
            var text = "to " + string.Join("; ", message.To ?? new List<string>());
            if (!string.IsNullOrEmpty(message.Subject)) text += ", subject \"" + message.Subject + "\"";
            if (!string.IsNullOrEmpty(message.Body)) text += ", body \"" + message.Body + "\"";
            Screen.Notice("e-mail", text);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            Screen.Notice("dial", number);
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath, string contentType)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string ContentType { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null) throw new ArgumentException("A file to share is required.", nameof(request));
            Screen.Notice("share", (string.IsNullOrEmpty(request.Title) ? "" : "\"" + request.Title + "\": ")
                + request.File.FullPath + (request.File.ContentType == null ? "" : " (" + request.File.ContentType + ")"));
            return Task.CompletedTask;
        }
    }
}
