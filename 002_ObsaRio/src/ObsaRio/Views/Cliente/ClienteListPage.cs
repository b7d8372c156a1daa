/*
 * Shows a tabbed list of clients with an optional Favorites tab and an always-present Search tab.
 * On init it loads favorites from ClienteRepresentanteService and, if the FV_LISTAR_TODOS_CLIENTES
 * setting is true, loads the whole list by searching with an empty string. Searches come from the
 * entry's Completed event or from speech recognition, and each search replaces the Clientes
 * collection. Tapping a client either closes the page and returns that client, or opens
 * ClienteDetail for it. Long tap and the item's menu button reload the client and its addresses
 * from a fresh DB context to offer call, WhatsApp, e-mail, map and order actions.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using TaldaNo.Configuracoes;
using TaldaNo.Enderecos;
using TaldaNo.Pessoas;
using CyleRa;
using CyleRa.Components;
using CyleRa.DataBase;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Util;
using ObsaRio.Views.Pedido;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace ObsaRio.Views.Cliente
{
    /// <summary>
    /// Tabbed client list page typed on ClienteModel; the tab content is built in
    /// InitializeComponent from the ClientesFavoritos and Clientes collections.
    /// </summary>
    public class ClienteListPage : BaseTabbedPage<ClienteModel>
    {
        /// <summary>
        /// Provides the phone, WhatsApp, e-mail and map actions used by both contact menus.
        /// </summary>
        private readonly ClienteService ClienteService;
        /// <summary>
        /// Only used to fetch the representative's favorite clients in CarregarFavoritos.
        /// </summary>
        private readonly ClienteRepresentanteService ClienteRepresentanteService;
        /// <summary>
        /// Only used to check the PedidoAlterarOperacaoUsuario permission before the "Alterar
        /// Operação" menu option is added.
        /// </summary>
        private readonly UsuarioService UsuarioService;
        /// <summary>
        /// Used by Ouvir to capture a spoken search text.
        /// </summary>
        private ISpeechToText SpeechToText;

        #region Propriedades
        /// <summary>
        /// When true, tapping a client closes the page with that client as its result instead of
        /// opening the detail page.
        /// </summary>
        public bool FecharAoSelecionar { get => _FecharAoSelecionar; set { if (FecharAoSelecionar == value) return; _FecharAoSelecionar = value; OnPropertyChanged(); } } bool _FecharAoSelecionar = false;
        /// <summary>
        /// When true, BloqueiaInativo disables inactive clients in the search list so they cannot
        /// be tapped.
        /// </summary>
        public bool NaoPermiteSelecionarInativos { get => _NaoPermiteSelecionarInativos; set { if (NaoPermiteSelecionarInativos == value) return; _NaoPermiteSelecionarInativos = value; OnPropertyChanged(); } } bool _NaoPermiteSelecionarInativos = false;

        /// <summary>
        /// Bound as the Favorites tab's items source; the setter skips notification when the same
        /// instance is assigned again.
        /// </summary>
        public ObservableCollection<ClienteModel> ClientesFavoritos { get => _ClientesFavoritos; set { if (Equals(_ClientesFavoritos, value)) return; _ClientesFavoritos = value; OnPropertyChanged(); } } ObservableCollection<ClienteModel> _ClientesFavoritos = new ObservableCollection<ClienteModel>();
        /// <summary>
        /// Bound to the search entry; the ordinal comparison means a change in letter case alone
        /// still raises PropertyChanged.
        /// </summary>
        public string TextoPesquisa { get => _TextoPesquisa; set { if (string.Equals(_TextoPesquisa, value, StringComparison.Ordinal)) return; _TextoPesquisa = value; OnPropertyChanged(); } } string _TextoPesquisa = "";
        /// <summary>
        /// Replaced as a whole by FiltraCliente; assigning a new instance raises PropertyChanged so
        /// the bound search list picks up the new results.
        /// </summary>
        public ObservableCollection<ClienteModel> Clientes { get => _Clientes; set { if (Equals(_Clientes, value)) return; _Clientes = value; OnPropertyChanged(); } } ObservableCollection<ClienteModel> _Clientes = new ObservableCollection<ClienteModel>();
        #endregion

        /// <summary>
        /// Stores the injected services; the service provider goes to the base page.
        /// </summary>
        public ClienteListPage(UsuarioService pUsuarioService,
                            ClienteService pClienteService,
                            ClienteRepresentanteService pClienteRepresentanteService,
                            ISpeechToText pSpeechToText,
                            IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
            ClienteService = pClienteService;
            ClienteRepresentanteService = pClienteRepresentanteService;
            UsuarioService = pUsuarioService;
            SpeechToText = pSpeechToText;
        }

        /// <summary>
        /// Favorites load first; the full list is only queried when the setting is enabled,
        /// defaulting to false when unset.
        /// </summary>
        protected override async Task OnInitAsync()
        {
            await CarregarFavoritos();

            if (await ConfigService.Get(Config.FV_LISTAR_TODOS_CLIENTES, false))
                await FiltraCliente("");
        }

        /// <summary>
        /// Shared tap handler for the items of both lists.
        /// </summary>
        public async Task OnItemListTapped(ClienteModel pCliente)
        {
            if (FecharAoSelecionar)
            {
                // Returns the chosen client to whoever opened this page and skips the detail
                // navigation.
                await Close(pCliente);
                return;
            }

            // Loads the detail page with the client Id before showing it, so it opens on that
            // record.
            var clienteDetail = PageFactory.GetPage<ClienteDetail>();
            await clienteDetail.Carregar(pCliente.Id);
            await clienteDetail.Show();
        }

        /// <summary>
        /// Opens ClienteDetail without calling Carregar, so no existing client is loaded; both
        /// floating add buttons use this.
        /// </summary>
        async Task GoIncludeCliente()
        {
            var clienteDetail = PageFactory.GetPage<ClienteDetail>();
            await clienteDetail.Show();
        }

        /// <summary>
        /// Long-tap menu: the action is chosen first, and the client is then loaded even if the
        /// user cancelled, in which case no case of the switch matches.
        /// </summary>
        async Task OnItemListLongTapped(string pIdCliente)
        {
            var action = await Alert.DisplayActionSheet("Selecione a opção desejada:", "Cancelar", null, "Telefonar", "WhatsApp", "Mostrar no Mapa", "E-mail");

            // The context lives until the method ends, so the awaited actions below run while it
            // is still open.
            using var dbContext = DBContextFactory.NewDBContext();
            var cliente = await dbContext.Cliente.GetAsync(pIdCliente, true, false);
            // Addresses are loaded explicitly because every action below reads cliente.Enderecos.
            await dbContext.Entry(cliente).Collection(c => c.Enderecos).LoadAsync();

            switch (action)
            {
                case "Telefonar":
                    {
                        // Takes both Telefone and Celular from every address and drops the empty
                        // ones, so two addresses with ("A", "") and ("B", "C") give A, B, C. The
                        // query is deferred and runs again on each Count, First and ToArray.
                        var telefones = cliente.Enderecos.SelectMany(e => new List<string>() { e.Telefone, e.Celular }).Where(t => !string.IsNullOrEmpty(t));
                        if (telefones.Count() == 0)
                        {
                            await Alert.DisplayAlert("Desculpe", "Não existe um número de telefone cadastrado.", "OK");
                            break;
                        }

                        // With more than one number the user picks one; duplicate numbers stay in
                        // the list.
                        if (telefones.Count() > 1)
                        {
                            var telefone = await Alert.DisplayActionSheet("Selecione o número de telefone desejado:", "Cancelar", null, telefones.ToArray());
                            // A dismissed sheet can give null or empty, and the cancel button
                            // gives "Cancelar"; both end the action without calling.
                            if (string.IsNullOrEmpty(telefone) || telefone == "Cancelar")
                                break;

                            await ClienteService.LigarParaTelefone(telefone);
                            break;
                        }

                        // Exactly one number remains, so it is dialed without asking.
                        await ClienteService.LigarParaTelefone(telefones.First());
                        break;
                    }
                case "Mostrar no Mapa":
                    {
                        // Only the Principal address is used here; if there is none, nothing
                        // happens and no message is shown.
                        var endereco = cliente.Enderecos.FirstOrDefault(e => e.Tipo == TipoEnderecoEnum.Principal);
                        if (endereco == null)
                            break;

                        // The map label is Fantasia, with Nome passed to OrValue as the
                        // alternative.
                        await ClienteService.AbrirMapa(endereco, cliente.Fantasia.OrValue(cliente.Nome));
                        break;
                    }
                case "E-mail":
                    {
                        var endereco = cliente.Enderecos.FirstOrDefault(e => e.Tipo == TipoEnderecoEnum.Principal);
                        // Ends silently when there is no Principal address or its first e-mail is
                        // empty or missing.
                        if (endereco == null || string.IsNullOrEmpty(endereco.Emails.FirstOrDefault()?.Email))
                            break;

                        await ClienteService.EnviarEmail(endereco.Emails.First().Email);
                        break;
                    }
                case "WhatsApp":
                    {
                        // WhatsApp only considers Celular, unlike the call case which also accepts
                        // Telefone.
                        var celulares = cliente.Enderecos.Select(e => e.Celular).Where(c => !string.IsNullOrEmpty(c));
                        if (celulares.Count() == 0)
                        {
                            await Alert.DisplayAlert("Desculpe", "Não existe um número de celular cadastrado.", "OK");
                        }
                        else if (celulares.Count() > 1)
                        {
                            // Same picking flow as the call case; cancel or a dismissed sheet
                            // sends nothing.
                            var celular = await Alert.DisplayActionSheet("Selecione o número de WhatsApp desejado:", "Cancelar", null, celulares.ToArray());
                            if (!string.IsNullOrEmpty(celular) && celular != "Cancelar")
                            {
                                // Opens the conversation with an empty message text.
                                await ClienteService.MensagemWhatsApp(celular, "");
                            }
                        }
                        else
                        {
                            await ClienteService.MensagemWhatsApp(celulares.First(), "");
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Converter for the search item's IsEnabled: it returns false only when
        /// NaoPermiteSelecionarInativos is set and the client is inactive. For example, flag true
        /// with Ativo false gives false, and every other combination gives true.
        /// </summary>
        public bool BloqueiaInativo(bool pClienteAtivo)
        {
            if (NaoPermiteSelecionarInativos && !pClienteAtivo)
                return false;

            return true;
        }

        /// <summary>
        /// Rebuilds the tabs from scratch. The Favorites tab is only added if ClientesFavoritos has
        /// items at the moment this runs, and Search is always the last tab.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = "Cliente";
            Children.Clear();

            if (ClientesFavoritos.Any())
            {
                Children.Add(new ContentPage { Title = "Favoritos", 
                                               IconImageSource = new IconImageSource(MaterialIconsEnum.star),
                                               Content = ClienteListPageFavorito });
            }

            Children.Add(new ContentPage { Title = "Pesquisar",
                                            IconImageSource = new IconImageSource(MaterialIconsEnum.search),
                                            Content = ClienteListPagePesquisa });
        }

        /// <summary>
        /// Awaits the service's result, converts it to an observable collection and assigns it,
        /// which raises PropertyChanged for the Favorites list.
        /// </summary>
        protected async Task CarregarFavoritos()
        {
            // The inner await gets the query from the service and the outer await materializes it.
            ClientesFavoritos = await (await ClienteRepresentanteService.BuscarClientesFavoritos()).ToObservableCollectionAsync();
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new view. It is bound to ClientesFavoritos and
        /// has the same tap, long-tap and add-button wiring as the search list.
        /// </summary>
        View ClienteListPageFavorito => new ListTyped<ClienteModel>()
                                            .BindItemsSource(this, c => c.ClientesFavoritos)
                                            .SetItemTemplate(async (ClienteModel pCliente) =>
                                            {
                                                // Shows Fantasia in bold when present, otherwise
                                                // Nome. The second line with Nome only appears when
                                                // Fantasia is filled, so Nome is never shown twice.
                                                return new Frame { Margin = new Thickness(10, 5, 10, 5),
                                                                   Content = new StackLayout { Children = { new Label { Text = string.IsNullOrEmpty(pCliente.Fantasia) ? pCliente.Nome : pCliente.Fantasia, FontAttributes = FontAttributes.Bold }.SetFontSize(17),
                                                                                                            new Label { Text = pCliente.Nome, IsVisible = !string.IsNullOrEmpty(pCliente.Fantasia) }.SetFontSize(14),
                                                                                                            new Label { Text = pCliente.DocumentoComMascara }.SetFontSize(14)
                                                                                                           }
                                                                                             }.SetTapCommand(async () => { await OnItemListTapped(pCliente); }, false).SetLongTapCommand(async () => { await OnItemListLongTapped(pCliente.Id); })
                                                                 };
                                            }).AddFloatingButton(new FloatingButton(MaterialIconsEnum.add).SetTapCommand(GoIncludeCliente)); 

        /// <summary>
        /// A null text is ignored, but an empty string still runs QueryListaClientes; OnInitAsync
        /// relies on this to list all clients.
        /// </summary>
        protected async Task FiltraCliente(string pTexto)
        { 
            if (pTexto != null) 
            { 
                // A short-lived context per search, disposed when the method returns.
                using var dbContext = DBContextFactory.NewDBContext(); 
                // Replaces the whole collection rather than editing it, so the list rebinds to the
                // new results.
                Clientes = await dbContext.Cliente.QueryListaClientes(pTexto).ToObservableCollectionAsync(); 
                // The toast is not awaited; it only reports that the search found nothing and
                // leaves the empty list in place.
                if (!Clientes.Any()) 
                    Alert.DisplayToast("Nenhum cadastro foi localizado utilizando este filtro!"); 
            } 
        }

        /// <summary>
        /// Voice search: the recognized text is written to TextoPesquisa, and so into the bound
        /// entry, before the search runs.
        /// </summary>
        async Task Ouvir()
        {
            var texto = await SpeechToText.StartSpeechToText("Deseja localizar qual cliente?");

            // An empty recognition result leaves both the text and the current list unchanged.
            if (!texto.IsEmpty())
            {
                TextoPesquisa = texto;
                await FiltraCliente(texto);
            }
        }

        /// <summary>
        /// Search tab: an entry bound to TextoPesquisa that runs FiltraCliente on Completed, plus a
        /// microphone button hidden on iOS, above the bound result list.
        /// </summary>
        View ClienteListPagePesquisa => new StackLayout { Children ={ new Frame { Margin = new Thickness(5, 5, 5, 0), Padding = new Thickness(10, 0, 10, 10), 
                                                                                   Content = new InputGroup(() => new Entry { Placeholder = "Localizar por Código, CNPJ/CPF, Razão Social ou Fantasia" }.SetFontSize(14)
                                                                                                                                         .Bind(this, c => c.TextoPesquisa)
                                                                                                                                         .OnCompleted(FiltraCliente), 
                                                                                                             () => new IconButton(MaterialIconsEnum.mic) { IsVisible = Device.RuntimePlatform != Device.iOS }.SetTapCommand(Ouvir))
                                                                                 },
                                                                       new ListTyped<ClienteModel>()
                                                                            .BindItemsSource(this, c => c.Clientes)
                                                                            .SetItemTemplate(async (ClienteModel pCliente) =>
                                                                            {
                                                                                // Each result is a four-row grid: the name (gray
                                                                                // when inactive) with a menu button beside it, then
                                                                                // Nome, Código and the masked document. The grid's
                                                                                // IsEnabled is bound to Ativo through
                                                                                // BloqueiaInativo, so inactive clients can be
                                                                                // disabled.
                                                                                return new Frame { Margin = new Thickness(5, 5, 5, 5), Padding = 0,
                                                                                                   Content = new Grid { Padding = 10,
                                                                                                                        RowDefinitions = { new RowDefinition { Height = GridLength.Auto },
                                                                                                                                            new RowDefinition { Height = GridLength.Auto },
                                                                                                                                            new RowDefinition { Height = GridLength.Auto },
                                                                                                                                            new RowDefinition { Height = GridLength.Auto }},
                                                                                                                        ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(90, GridUnitType.Auto) },
                                                                                                                                              new ColumnDefinition { Width = new GridLength(10, GridUnitType.Auto) }},
                                                                                                                        Children ={ new Label { Text = string.IsNullOrEmpty(pCliente.Fantasia)? pCliente.Nome : pCliente.Fantasia,
                                                                                                                                                TextColor = pCliente.Ativo ? TemaStyle.TitleTextColor : Color.Gray, FontAttributes = FontAttributes.Bold }.SetFontSize(17).Row(0).Column(0),
                                                                                                                                    new IconButton(MaterialIconsEnum.more_vert) { TextColor = TemaStyle.PlaceholderColor, Margin = new Thickness(0,0,0,0), HeightRequest = 5, WidthRequest = 5 }.SetTapCommand(async () =>
                                                                                                                                    {
                                                                                                                                        // The menu button opens its own context on each tap
                                                                                                                                        // and reloads the client instead of using the list
                                                                                                                                        // item's data.
                                                                                                                                        using (var dbContext = DBContextFactory.NewDBContext())
                                                                                                                                        {
                                                                                                                                            // Uses the same GetAsync arguments as the long-tap
                                                                                                                                            // handler.
                                                                                                                                            var cliente = await dbContext.Cliente.GetAsync(pCliente.Id, true, false);
                                                                                                                                            await dbContext.Entry(cliente).Collection(c => c.Enderecos).LoadAsync();
                                                                                                                                            // A null address collection counts as empty through
                                                                                                                                            // the ?? true, so the menu is never built without an
                                                                                                                                            // address.
                                                                                                                                            if (!cliente.Enderecos?.Any() ?? true)
                                                                                                                                            {
                                                                                                                                                await DialogService.DisplayAlert("Atenção", "Este cliente não possui um endereço cadastrado!");
                                                                                                                                                return; 
                                                                                                                                            }

                                                                                                                                            // Text color is only forced to black off iOS; iOS
                                                                                                                                            // keeps the menu's default.
                                                                                                                                            var menu = Device.RuntimePlatform == Device.iOS ? new MenuActionSheet() : new MenuActionSheet { TextColor = Color.Black };
                                                                                                                                            menu.TitleBack = TemaStyle.NavigationBarColor;
                                                                                                                                            menu.TitleTextColor = TemaStyle.TitleTextColor;

                                                                                                                                            // The call option takes all non-empty Telefone
                                                                                                                                            // values, never Celular, and hands the whole list to
                                                                                                                                            // LigarParaTelefones.
                                                                                                                                            if (cliente.Enderecos.Count(e => !string.IsNullOrEmpty(e.Telefone)) > 0)
                                                                                                                                            {
                                                                                                                                                menu.AddOption(new MenuActionSheetOption("Realizar Chamada", () => ClienteService.LigarParaTelefones(cliente.Enderecos.Where(e => !string.IsNullOrEmpty(e.Telefone)).Select(e => e.Telefone).ToList()), MaterialIconsEnum.phone));
                                                                                                                                            }

                                                                                                                                            // WhatsApp uses the first non-empty Celular; the
                                                                                                                                            // option only appears when at least one exists.
                                                                                                                                            if (cliente.Enderecos.Count(e => !string.IsNullOrEmpty(e.Celular)) > 0)
                                                                                                                                            {
                                                                                                                                                menu.AddOption(new MenuActionSheetOption("Mensagem WhatsApp", () => ClienteService.MensagemWhatsApp(cliente.Enderecos.Where(e => !string.IsNullOrEmpty(e.Celular)).Select(e => e.Celular).FirstOrDefault(), ""), MaterialIconsEnum.whatsapp));
                                                                                                                                            }
                                                                                                                                            
                                                                                                                                            // Falls back to the first address when there is no
                                                                                                                                            // Principal one. The earlier check means at least
                                                                                                                                            // one address exists here.
                                                                                                                                            var endereco = cliente.Enderecos.FirstOrDefault(e => e.Tipo == TipoEnderecoEnum.Principal) ?? cliente.Enderecos.FirstOrDefault();
                                                                                                                                            // When Emails is null the comparison with 0 is
                                                                                                                                            // false, so the option is skipped. The first e-mail
                                                                                                                                            // is trimmed before it is sent.
                                                                                                                                            if (endereco.Emails?.Count() > 0)
                                                                                                                                                menu.AddOption(new MenuActionSheetOption("Email", () => ClienteService.EnviarEmail(endereco.Emails.First().Email?.Trim()), MaterialIconsEnum.mail_outline));

                                                                                                                                            // The map option is always added, using the same
                                                                                                                                            // address chosen above.
                                                                                                                                            menu.AddOption(new MenuActionSheetOption("Mostrar no Mapa", () => ClienteService.AbrirMapa(endereco, cliente.Fantasia.OrValue(cliente.Nome)), MaterialIconsEnum.map));

                                                                                                                                            // The order option only appears for users with the
                                                                                                                                            // PedidoAlterarOperacaoUsuario permission.
                                                                                                                                            if (await UsuarioService.UsuarioLogadoTemPermissao(Permissoes.PedidoAlterarOperacaoUsuario))
                                                                                                                                            {
                                                                                                                                                menu.AddOption(new MenuActionSheetOption("Alterar Operação", async () => 
                                                                                                                                                {
                                                                                                                                                    // Starts a new order for this client and the chosen
                                                                                                                                                    // address and shows it modally.
                                                                                                                                                    var pedido = PageFactory.GetPage<PedidoDetail>();
                                                                                                                                                    await pedido.NovoParaCliente(cliente.Id, endereco.Id);
                                                                                                                                                    await pedido.Show(TipoAberturaEnum.PopModal);
                                                                                                                                                }, MaterialIconsEnum.settings));
                                                                                                                                            }

                                                                                                                                            // Shows the menu after every option has been added;
                                                                                                                                            // the context is disposed only after it returns.
                                                                                                                                            await menu.Show();
                                                                                                                                            }
                                                                                                                                    }, true).AlignSelf(FlexAlignSelf.End).Row(0).Column(1),

                                                                                                                                    new Label { Text = pCliente.Nome.Trim(), IsVisible = !string.IsNullOrEmpty(pCliente.Fantasia) }.SetFontSize(14).Row(1).Column(0).ColumnSpan(2),
                                                                                                                                    new Label { Text = "Código: " + pCliente.Id, IsVisible = !string.IsNullOrEmpty(pCliente.Id) }.SetFontSize(14).Row(2).Column(0).ColumnSpan(2),
                                                                                                                                    new Label { Text = pCliente.DocumentoComMascara }.SetFontSize(14).Row(3).Column(0).ColumnSpan(2),
                                                                                                                                    }
                                                                                                                      }.Bind(pCliente, c => c.Ativo, b => BloqueiaInativo(b), null, VisualElement.IsEnabledProperty).SetTapCommand(async () => { await OnItemListTapped(pCliente); }, false).SetLongTapCommand(async () => { await OnItemListLongTapped(pCliente.Id); })
                                                                                                                      };
                                                                            }).AddFloatingButton(new FloatingButton(MaterialIconsEnum.add).SetTapCommand(GoIncludeCliente)) 
                                                                    }
                                            };

    }
}
