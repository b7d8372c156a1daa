/*
 * Shows the indicators web page inside a WebView behind a loading popup. On init it opens the
 * popup, reads the stored login token and API base URL from configuration, and builds the page URL
 * from them. The popup is closed when the WebView reports a navigation, and both calls use the
 * same per-page key.
 */
using Microsoft.Extensions.DependencyInjection;
using Valmelor_Authentication_Interfaces;
using JaldaTo;
using JaldaTo.Utils.Http;
using TaldaNo.Configuracoes;
using TaldaNo.Pedidos;
using CyleRa.Components;
using CyleRa.Pages;
using System;
using System.Dynamic;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace ObsaRio.Views.Indicadores
{
    public class IndicadoresPage : BaseContentPage
    {
        /// <summary>
        /// Token, UrlAPI and Url start as empty strings, and their setters raise PropertyChanged
        /// only when the value actually changes (ordinal comparison).
        /// </summary>
        string _Token = "";
        public string Token
        {
            get => _Token;
            set
            {
                if (string.Equals(_Token, value, StringComparison.Ordinal))
                    return;
                _Token = value;
                OnPropertyChanged();
            }
        }

        string _UrlAPI = "";
        public string UrlAPI
        {
            get => _UrlAPI;
            set
            {
                if (string.Equals(_UrlAPI, value, StringComparison.Ordinal))
                    return;
                _UrlAPI = value;
                OnPropertyChanged();
            }
        }

        string _Url = "";
        public string Url
        {
            get => _Url;
            set
            {
                if (string.Equals(_Url, value, StringComparison.Ordinal))
                    return;
                _Url = value;
                OnPropertyChanged();
            }
        }

        readonly LoadingPopup LoadingPopup;
        /// <summary>
        /// A new key for each page instance, passed to both OpenLoadPopup and CloseLoadPopup.
        /// </summary>
        readonly string GuidLoadingNavigation = Guid.NewGuid().ToString();

        public IndicadoresPage(IServiceProvider pServiceProvider, LoadingPopup loadingPopup) : base(pServiceProvider)
        {
            this.LoadingPopup = loadingPopup;
        }

        protected override async Task OnInitAsync()
        {
            await this.LoadingPopup.OpenLoadPopup(this.GuidLoadingNavigation);
            var login = await this.ConfigService
                    .Get<LoginApiModel>(Config.AUTHENTICACAO_LOGIN, false);

            // With no stored login, or a login whose token is null, Token remains an empty string.
            if (login != null)
            {
                this.Token = login.Token ?? "";
            }

            this.UrlAPI = await this.ConfigService
                .Get<string>(Config.GERAL_URL_API, false);

            UriBuilder builder = new UriBuilder(UrlAPI);
            // The URL keeps the API host and takes the indicators path; the API base URL itself
            // and the token are then added as the url-api and auth parameters.
            builder = HttpUtil.SetPath(builder, "web/direct/indicadores");
            builder = HttpUtil.SetParam(builder, UrlAPI, "url-api");
            builder = HttpUtil.SetParam(builder, this.Token, "auth");


            this.Url = builder.ToString();
        }

        protected override void InitializeComponent()
        {
            this.Title = "Indicadores";
            this.Content = new StackLayout
            {
                Children =
                {
                    (new WebView { Source = this.Url, VerticalOptions = LayoutOptions.FillAndExpand }).OnNavigated(async (w) => {
                        await this.LoadingPopup.CloseLoadPopup(this.GuidLoadingNavigation);
                    })
                }
            };
        }

        /// <summary>
        /// Closes the loading popup under the same key used when it was opened in OnInitAsync.
        /// </summary>
        async Task OnWebViewNavigated(WebView w)
        {
            await this.LoadingPopup.CloseLoadPopup(this.GuidLoadingNavigation);
        }
    }
}
