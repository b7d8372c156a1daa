// Stand-in for ZXing.Net.Mobile.Forms (ZXingScannerPage) and ZXing (Result): there is no camera; while the
// scanner page is shown, the text screen asks the person to type the code the camera would have read.
// A code answered raises OnScanResult; a cancel goes back from the page, as the back key would.
using System;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Libs.Phone;

namespace ZXing
{
    public class Result
    {
        public Result(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        CancellationTokenSource _scanning;

        public event ScanResultDelegate OnScanResult;

        public string DefaultOverlayTopText { get; set; }
        public string DefaultOverlayBottomText { get; set; }
        public bool DefaultOverlayShowFlashButton { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_scanning != null) return;
            _scanning = new CancellationTokenSource();
            Scan(_scanning.Token);
        }

        protected override void OnDisappearing()
        {
            _scanning?.Cancel();
            _scanning = null;
            base.OnDisappearing();
        }

        async void Scan(CancellationToken token)
        {
            try
            {
                var message = string.Join(" ", new[] { DefaultOverlayTopText, DefaultOverlayBottomText, "Type the code that the camera reads." }
                    .Where(t => !string.IsNullOrWhiteSpace(t)));
                var code = await Screen.AskText("scanner", string.IsNullOrEmpty(Title) ? "Scanner" : Title, message, "code", token);
                if (token.IsCancellationRequested) return;
                if (code == null)
                {
                    var stack = Navigation.NavigationStack;
                    if (stack.LastOrDefault() == this) await Navigation.PopAsync();
                    else if (stack.Contains(this)) Navigation.RemovePage(this);
                    return;
                }
                _scanning = null;
                OnScanResult?.Invoke(new Result(code.Trim()));
            }
            catch (Exception e)
            {
                ScreenLayers.Notice("error", e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
