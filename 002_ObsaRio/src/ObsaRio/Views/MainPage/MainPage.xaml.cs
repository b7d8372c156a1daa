/*
 * Shows a start page as HTML in a WebView. OnInitAsync reads the HTML from the configuration entry
 * FV_PAGINA_INICIAL. If that entry is empty, it falls back to an HTML file embedded in the
 * assembly. The page keeps one HtmlWebViewSource object, and both the WebView and OnInitAsync use
 * that same object.
 */
using JaldaTo;
using TaldaNo.Configuracoes;
using CyleRa.Pages;
using CyleRa.Services;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObsaRio.Views
{
    public class MainPage : BaseContentPage
    {
        private readonly FileService FileService;

        /// <summary>
        /// InitializeComponent gives this same object to the WebView, and OnInitAsync changes its
        /// Html property. The setter only runs when the whole source object is replaced.
        /// </summary>
        private HtmlWebViewSource _webViewSource = new HtmlWebViewSource();
        public HtmlWebViewSource WebViewSource
        {
            get { return _webViewSource; }
            set
            {
                if (Equals(_webViewSource, value))
                    return;

                _webViewSource = value;
                OnPropertyChanged();
            }
        }

        public MainPage(IServiceProvider pServiceProvider, FileService FileService) : base(pServiceProvider)
        {
            this.FileService = FileService;
        }

        protected override async Task OnInitAsync()
        {
            string Html = await ConfigService.Get<string>(Config.FV_PAGINA_INICIAL, false);
            // Configured HTML wins whenever it is not empty. The embedded file is only a fallback.
            if(!Html.IsEmpty())
            {
                WebViewSource.Html = Html;
            }
            else
            {
                var assembly = Assembly.GetExecutingAssembly();
                // The resource name must match the embedded file's namespace-qualified path, or no
                // stream is found.
                using (var stream = assembly.GetResourceStream("ObsaRio.Views.MainPage.MainPage.html"))
                using (var reader = new StreamReader(stream))
                {
                    var text = await reader.ReadToEndAsync();
                    // The template uses the marker "[logo]", which becomes the image file name.
                    // For example, src="[logo]" turns into src="splash_logo.png".
                    WebViewSource.Html = text.Replace("[logo]", "splash_logo.png");
                    Console.WriteLine(text);
                }
            }
        }

        protected override void InitializeComponent()
        {
            Title = "Página Inicial";
            Content = new Frame
            {
                Content = new WebView { Source = this.WebViewSource }
            };
        }
    }
}
