/*
 * Page that shows either a remote URL or an inline HTML string in a WebView. InitializeComponent
 * builds the view with the URI value at that moment. OnAppearingAsync reapplies the source each
 * time the page appears, preferring URI over Html, so values set after construction take effect
 * then.
 */
using CyleRa.Util;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Pages
{
    public class WebViewPage : BaseContentPage
    {
        public WebView webview;

        public string URI = "";
        public string Html = "";

        public WebViewPage(IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {

        }

        protected override async Task OnAppearingAsync()
        {
            if (webview != null)
            {
                if (!string.IsNullOrEmpty(URI))
                {
                    webview.Source = URI;
                }
                else if (!string.IsNullOrEmpty(Html))
                {
                    HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                    htmlSource.Html = Html;

                    // The HTML source is assigned through the main-thread dispatcher; the URI
                    // branch assigns directly.
                    DeviceUtil.BeginInvokeOnMainThread(() =>
                    {
                        webview.Source = htmlSource;
                    });
                }
            }
        }

        /// <summary>
        /// The WebView fills a StackLayout that becomes the whole page content, and Title is set to
        /// "" when null.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = Title ?? "";

            this.webview = new WebView
            {
                Source = URI,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            webview.Navigated += OnNavigated;
            StackLayout InvisibleLayout = new StackLayout();
            InvisibleLayout.Children.Add(webview);
            this.Content = InvisibleLayout;
        }
    }
}
