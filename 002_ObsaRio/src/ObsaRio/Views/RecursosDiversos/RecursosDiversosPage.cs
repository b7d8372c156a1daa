/*
 * Opens a web page in a WebView and shows a loading popup while it loads. OnInitAsync opens the
 * popup and reads the saved login and two configuration entries. From these it builds Url: the
 * configured path goes on the API base address, and the API address and token are added as query
 * parameters. When the WebView reports that it has navigated, the popup with the same key is
 * closed.
 */
using JaldaTo;
using TaldaNo.Configuracoes;
using CyleRa.Components;
using CyleRa.Pages;
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObsaRio.Views.RecursosDiversos
{
    public class RecursosDiversosPage : BaseContentPage
    {

        private readonly LoadingPopup LoadingPopup;

        private string _token = "";
        public string Token
        {
            get => _token;
            set
            {
                if (string.Equals(_token, value, StringComparison.Ordinal))
                    return;

                _token = value;
                OnPropertyChanged();
            }
        }

        private string _urlApi = "";
        public string UrlAPI
        {
            get => _urlApi;
            set
            {
                if (string.Equals(_urlApi, value, StringComparison.Ordinal))
                    return;

                _urlApi = value;
                OnPropertyChanged();
            }
        }
        private string _url = "";
        public string Url
        {
            get => _url;
            set
            {
                if (string.Equals(_url, value, StringComparison.Ordinal))
                    return;

                _url = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A new key for each page instance. The close call in OnNavigated must use the same key as
        /// the open call in OnInitAsync.
        /// </summary>
        private readonly string GuidLoadingNavigation = Guid.NewGuid().ToString();
        public RecursosDiversosPage(IServiceProvider pServiceProvider, LoadingPopup loadingPopup) : base(pServiceProvider)
        {
            LoadingPopup = loadingPopup;
        }

        protected override async Task OnInitAsync()
        {
            await LoadingPopup.OpenLoadPopup(GuidLoadingNavigation);
            var login = await ConfigService.Get<Valmelor_Authentication_Interfaces.LoginApiModel>(Config.AUTHENTICACAO_LOGIN, false);
            // With no saved login, Token keeps its empty value and an empty auth parameter is
            // still added.
            if(login != null)
            {
                Token = login.Token ?? "";
            }
            UrlAPI = await ConfigService.Get<string>(Config.GERAL_URL_API, false);
            // The configured API address gives the scheme, host and port, and the path is then
            // replaced with FV_URL_RECURSOS_DIVERSOS.
            var urlBuilder = new UriBuilder(UrlAPI);
            var path = await ConfigService.Get<string>(Config.FV_URL_RECURSOS_DIVERSOS, false);
            var uri = HttpUtil.SetPath(urlBuilder, path ?? "");
            // The parameter names url-api and auth are what the loaded page receives.
            uri = HttpUtil.SetParam(uri, UrlAPI, "url-api");
            uri = HttpUtil.SetParam(uri, Token, "auth");

            Url = uri.ToString();
        }

        protected override void InitializeComponent()
        {
            Title = "Recursos Diversos";
            var stack = new StackLayout();
            stack.Children.Add(
                new WebView
                {
                    Source = Url,
                    VerticalOptions = LayoutOptions.FillAndExpand
                }
                .OnNavigated(async (WebView w) =>
                {
                    await LoadingPopup.CloseLoadPopup(GuidLoadingNavigation);
                })
            );
            Content = stack;
        }
    }
}
