/*
 * Lets the user choose, check and save the API base address by typing it, scanning a QR code,
 * searching the local network through IpService, or looking it up from a company ID through
 * MobileHttpApiHandler. Every path ends in SetUrlAPI, which adds a scheme if missing, validates
 * the address, saves it to ConfigService and updates UrlApi. The two CancellationTokenSource
 * properties also act as "search running" flags: while one is non-null, the bound controls change
 * icon, placeholder and enabled state, and each search sets its flag back to null in a finally
 * block. Sair finishes the flow by resolving, validating and closing.
 */
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Valmelor_Api;
using TaldaNo.Configuracoes;
using CyleRa.Components;
using CyleRa.Https;
using CyleRa.Services;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using System.Threading;
using Application = Xamarin.Forms.Application;
using ObjectExtension = JaldaTo.ObjectExtension;
using System.Diagnostics;
using static Xamarin.Forms.Grid;

namespace CyleRa.Pages
{
    public class UrlApiPage : BaseContentPage
    {
        protected readonly Scanner Scanner;
        readonly IpService IpService;
        readonly MobileHttpApiHandler MobileHttpApiHandler;

        /// <summary>
        /// The ordinal equality check skips the assignment and the change notification when the
        /// value is unchanged, so bindings are not refreshed for nothing; the other string setters
        /// follow the same pattern.
        /// </summary>
        public string IpDispositivoAtual { get => _IpDispositivoAtual; set
            {
                if (string.Equals(_IpDispositivoAtual, value, StringComparison.Ordinal))
                    return;

                _IpDispositivoAtual = value;
                OnPropertyChanged(nameof(IpDispositivoAtual));
            }
        }
        public string UrlApi
        {
            get => _urlApi;
            set
            {
                if (string.Equals(_urlApi, value, StringComparison.Ordinal))
                    return;

                _urlApi = value;
                OnPropertyChanged(nameof(UrlApi));
            }
        }

        public string IdEmpresa
        {
            get => _idEmpresa;
            set
            {
                if (string.Equals(_idEmpresa, value, StringComparison.Ordinal))
                    return;

                _idEmpresa = value;
                OnPropertyChanged(nameof(IdEmpresa));
            }
        }

        private bool _HabilitarConexaoPorID=false;
        public bool HabilitarConexaoPorID { get => _HabilitarConexaoPorID;
            set
            {
                if (_HabilitarConexaoPorID == value)
                    return;

                _HabilitarConexaoPorID = value;
                // HabilitarCampoId is computed from this flag, so its notification must be raised
                // here too, or the ID entry's enabled state would go stale.
                OnPropertyChanged(nameof(HabilitarCampoId));
                OnPropertyChanged(nameof(HabilitarConexaoPorID));
            }
        }
        /// <summary>
        /// The ID entry is editable only while ID lookup is switched on and no ID lookup is
        /// running.
        /// </summary>
        public bool HabilitarCampoId => HabilitarConexaoPorID && BuscaEnderecoValmelorTask == null;

        private CancellationTokenSource _BuscaEnderecoApiTask;
        public CancellationTokenSource BuscaEnderecoApiTask
        {
            get => _BuscaEnderecoApiTask;
            set
            {
                if (Equals(_BuscaEnderecoApiTask, value))
                    return;

                _BuscaEnderecoApiTask = value;
                OnPropertyChanged(nameof(BuscaEnderecoApiTask));
            }
        }

        private CancellationTokenSource _BuscaEnderecoValmelorTask;
        public CancellationTokenSource BuscaEnderecoValmelorTask
        {
            get => _BuscaEnderecoValmelorTask;
            set
            {
                if (Equals(_BuscaEnderecoValmelorTask, value))
                    return;

                _BuscaEnderecoValmelorTask = value;
                // A lookup starting or ending changes HabilitarCampoId, so its notification is
                // raised alongside this one.
                OnPropertyChanged(nameof(HabilitarCampoId));
                OnPropertyChanged(nameof(BuscaEnderecoValmelorTask));
            }
        }

        string _urlApi = "";
        string _IpDispositivoAtual = "";
        string _idEmpresa = "";

        public UrlApiPage(
            Scanner pScanner, 
            IpService pIpService, 
            IServiceProvider pServiceProvider,
            MobileHttpApiHandler mobileHttpApiHandler) : base(pServiceProvider)
        {
            Scanner = pScanner;
            this.IpService = pIpService;
            MobileHttpApiHandler = mobileHttpApiHandler;
            SemLoadInicializacao = true;
        }

        protected async override Task OnAfterFirstAppearingAsync()
        {
            UrlApi = await ConfigService.Get<string>(Config.GERAL_URL_API, false);
            IdEmpresa = await ConfigService.Get<string>(Config.GERAL_ID_EMPRESA, false);
            // The toggle starts switched on only when a company ID was saved earlier.
            HabilitarConexaoPorID = !IdEmpresa.IsEmpty();
        }
        public async Task<string> GetCurrentIpAdrres()
        {
            // The device IP is fetched once and cached. A later call queries again only if the
            // cached value is still empty.
            if (string.IsNullOrEmpty(IpDispositivoAtual))
                IpDispositivoAtual = await IpService.GetCurrentIpAdress();

            return IpDispositivoAtual;
        }
        public async Task SetUrlAPI(string pNewUrl)
        {
            var urlAnterior = await ConfigService.Get<string>(Config.GERAL_URL_API, false);

            if (urlAnterior != pNewUrl)
            {
                try
                {
                    pNewUrl = pNewUrl.Trim();
                    if (!pNewUrl.ToLower().StartsWith("http://") && !pNewUrl.ToLower().StartsWith("https://"))
                        pNewUrl = "http://" + pNewUrl.Trim();

                    // Validation runs before saving, so an address that fails here is never
                    // stored.
                    await LibHttpApi.ValidaEnderecoAPI(pNewUrl);

                    await ConfigService.Set(Config.GERAL_URL_API, pNewUrl);

                    UrlApi = pNewUrl;
                }
                catch (UriFormatException)
                {
                    // On failure, the field goes back to the saved address. If none was saved, the
                    // user's text stays so it can be corrected.
                    UrlApi = (urlAnterior.IsEmpty()) ? UrlApi : urlAnterior;
                    throw new ValmelorException("Não foi possível conectar ao servidor através do endereço informado!\r\nURL Inválida!");

                }
                catch (Exception)
                {
                    UrlApi = (urlAnterior.IsEmpty()) ? UrlApi : urlAnterior;

                    throw;
                }
            }
        }

        public async Task SetUrlApiByQrCode()
        {
            // SetUrlAPI receives the scanned text, so it is normalized and validated just like
            // typed input.
            await Scanner.Scan(async pResult =>
            {
                await this.SetUrlAPI(pResult);
            });
        }

        public async Task LocalizarEnderecoServidor()
        {
            try
            {
                // Creating the source marks the network search as running. This disables the
                // address entry, the QR button and Ok, and turns the search button into a cancel
                // button.
                BuscaEnderecoApiTask = new CancellationTokenSource();
                var result = await this.IpService.FindIpAdressServerAPI(BuscaEnderecoApiTask);

                if (string.IsNullOrEmpty(result))
                    throw new ValmelorException("Não foi possível encontrar o endereço da API automaticamente!"
                        + Environment.NewLine + Environment.NewLine + "Informe manualmente o endereço da API para continuar!");

                await SetUrlAPI(result);
            }
            finally
            {
                // Resetting in finally brings the UI back after success, failure or cancellation.
                BuscaEnderecoApiTask = null;
            }
        }


        public async Task LocalizarEnderecoServidorValmelor()
        {
            try
            {
                BuscaEnderecoValmelorTask = new CancellationTokenSource();
                string result = "";

                try
                {
                    result = await MobileHttpApiHandler.ObterEnderecoAPI(IdEmpresa, BuscaEnderecoValmelorTask);
                }
                catch(TaskCanceledException)
                {
                    throw new ValmelorException("Não foi possível encontrar o endereço da API no servidor da Valmelor!"
                        + Environment.NewLine + Environment.NewLine + "Informe manualmente o endereço da API para continuar!");
                }

                if (string.IsNullOrEmpty(result))
                    throw new ValmelorException("Não foi possível encontrar o endereço da API no servidor da Valmelor!"
                        + Environment.NewLine + Environment.NewLine + "Informe manualmente o endereço da API para continuar!");

                await SetUrlAPI(result);

                // The company ID is saved only after its address has been validated and stored.
                await ConfigService.Set(Config.GERAL_ID_EMPRESA, IdEmpresa);
            }
            finally
            {
                BuscaEnderecoValmelorTask = null;
            }
        }

        public async Task CancelaBuscaServidor()
        {
            // Signals the token passed to FindIpAdressServerAPI. Nothing happens when no search is
            // running.
            BuscaEnderecoApiTask?.Cancel();
        }

        public async Task CancelaBuscaServidorValmelor()
        {
            BuscaEnderecoValmelorTask?.Cancel();
        }

        public async Task Sair()
        {
            // With ID lookup switched on, the address is always resolved again from the ID first,
            // and any address typed in the field is replaced.
            if (HabilitarConexaoPorID)
            {
                if (string.IsNullOrEmpty(IdEmpresa))
                    throw new ValmelorException("CNPJ da empresa não informado!");

                await LocalizarEnderecoServidorValmelor();
            }

            if (string.IsNullOrEmpty(UrlApi))
                throw new ValmelorException("Endereço do servidor não informado!");

            // Saves a manually edited address. A value equal to the saved one is accepted without
            // checking it again.
            await SetUrlAPI(UrlApi);

            await Close();
        }

        /// <summary>
        /// Builds the layout and binds controls to the search flags. The search buttons use
        /// naoDesativarComponente so they stay tappable while a search runs and can cancel it.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = "Endereço da API";

            var result = new Frame
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 20
            };

            var stackLayout = new StackLayout
            {
                Children =
                        {
                            new FlexLayout
                            {
                                JustifyContent = FlexJustify.SpaceBetween,
                                Children =
                                {
                                    new Label { Text = "Utilizar o CNPJ para obter o endereço da API", VerticalTextAlignment = TextAlignment.Center }.SetFontSize(NamedSize.Micro),
                                    new Xamarin.Forms.Switch { IsToggled = false, HeightRequest=25 }
                                    .Bind(this, v => v.HabilitarConexaoPorID)
                                    .Bind(this, v => v.BuscaEnderecoValmelorTask, task => task == null, VisualElement.IsEnabledProperty)
                                },
                            },
                            new InputGroup(()=>
                                new Entry { Placeholder = "CNPJ da Empresa", Keyboard = Keyboard.Numeric }
                                .Bind(this, v=>v.IdEmpresa)
                                .Bind(this, v=>v.HabilitarCampoId, BindingMode.Default, Entry.IsEnabledProperty),
                                ()=> new IconButton(MaterialIconsEnum.search)
                                    .SetTapCommand(()=>BuscaEnderecoValmelorTask==null
                                        ? LocalizarEnderecoServidorValmelor()
                                        : CancelaBuscaServidorValmelor(), naoDesativarComponente: true)
                                    .Bind(this, x=>x.BuscaEnderecoValmelorTask, task=> task==null ? MaterialIconsEnum.search : MaterialIconsEnum.highlight_off, Button.TextProperty)
                                    .Bind(this, x=>x.HabilitarConexaoPorID, BindingMode.Default, VisualElement.IsEnabledProperty))
                                .Bind(this, v =>v.HabilitarConexaoPorID, BindingMode.Default, VisualElement.IsVisibleProperty),

                            new InputGroup(()=> 
                                new Entry { Placeholder = "Endereço da API:", Keyboard = Keyboard.Url }
                                .Bind(this, v=>v.UrlApi)
                                .Bind(this, v=>v.BuscaEnderecoApiTask, task=> task==null ? "Endereço da API:" : "Buscando API...", Entry.PlaceholderProperty)
                                .Bind(this, v=>v.BuscaEnderecoApiTask, task=> task==null, Entry.IsEnabledProperty),
                                ()=> new FlexLayout  
                                    { 
                                        WidthRequest=60, 
                                        Children=
                                        {
                                            new IconButton(MaterialIconsEnum.qr_code_scanner)
                                            .SetTapCommand(SetUrlApiByQrCode, true)
                                            .Bind(this,v=>v.BuscaEnderecoApiTask, task=> task==null, VisualElement.IsEnabledProperty),
                                            new IconButton(MaterialIconsEnum.search)
                                            .SetTapCommand(()=>BuscaEnderecoApiTask==null
                                                ? LocalizarEnderecoServidor()
                                                : CancelaBuscaServidor(), naoDesativarComponente: true)
                                                .Bind(this, x=>x.BuscaEnderecoApiTask, task=> task==null ? MaterialIconsEnum.search : MaterialIconsEnum.highlight_off, Button.TextProperty)
                                        }
                                    }),
                                
                            new Label { Padding = 10 }
                                .SetValueAsync(async () => { var ipAtual = await this.GetCurrentIpAdrres(); return "Ip Atual:" + ipAtual; })
                        }
            };

            stackLayout.Children.Add(
                new FlexLayout
                {
                    JustifyContent = FlexJustify.End,
                    Children =
                    {
                        new Button { Text = "Ok" }
                        .Bind(this, x => x.BuscaEnderecoApiTask, task => task == null, Button.IsEnabledProperty)
                        .SetTapCommand(Sair, true)
                    }
                }
            );

            result.Content = stackLayout;
            Content = result;
        }
    }
}
