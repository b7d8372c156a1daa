/*
 * Drives a tabbed form that creates or edits one client record, with tabs for general data,
 * addresses and contacts, all bound to the Cliente model this page holds. Carregar marks the page
 * as editing a stored client and reads the lock setting. OnInitAsync then either builds a new
 * client with one commercial address and one contact, or loads the stored one and reads its
 * favorite flag; in both cases it loads the city list grouped by state. Completing an address CEP
 * calls BuscarCEP, which queries a Correios endpoint, may go through a captcha page, and fills
 * address fields unless the CEP matches the one from the CNPJ card lookup. SaveCliente upper-cases
 * the names, writes the client and closes the page.
 */
using ObsaRio.Views.Cliente.Component;
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Integrations.Correios;
using JaldaTo.Utils.LibHttps.Overrides;
using JaldaTo.Validations;
using CyleRa.Pages;
using CyleRa.Components;
using CyleRa.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit;
using TaldaNo.Configuracoes;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NordaNor;
using Microsoft.EntityFrameworkCore;
using TaldaNo.Pessoas;
using TaldaNo.Enderecos;
using Xamarin.CommunityToolkit.Markup;
using JaldaTo.Utils.HttpClients;
using JaldaTo.Valmelor_Api;
using JaldaTo.Integrations.Captcha;
using System.Net.Http;

namespace ObsaRio.Views.Cliente
{
    /// <summary>
    /// The view builders bind controls to properties of this page, so the page is its own binding
    /// source and each setter below raises change notifications.
    /// </summary>
    public class ClienteDetail : BaseTabbedPage
    {
        #region ViewModel
        /// <summary>
        /// Supplies NewCliente and InsertOrUpdate, plus the phone and map actions that the tab
        /// buttons call.
        /// </summary>
        private readonly ClienteService ClienteService;
        /// <summary>
        /// Reads and writes whether the current client is marked as favorite.
        /// </summary>
        private readonly ClienteRepresentanteService ClienteRepresenanteService;
        private bool editar;
        /// <summary>
        /// True once Carregar has run, meaning a stored client is shown. While it is true, the
        /// Dados tab disables the pessoa type, the document, the CNPJ lookup and the fiscal
        /// pickers, and Favoritar writes the favorite at once instead of leaving it to SaveCliente.
        /// </summary>
        public bool Editar { 
            get => editar;
            set
            {
                // The equality guard stops repeated assignments from raising notifications that
                // would re-run bindings.
                if (editar == value) return;
                editar = value;
                // Also notifies the Dados tab property, because that view's code label reads
                // Editar and Cliente.Id once at build time instead of through bindings.
                OnPropertyChanged(nameof(ClienteDetailPageTabDados));
                OnPropertyChanged(nameof(Editar));
            } 
        }

        /// <summary>
        /// Read from configuration in Carregar. When true, it disables the free-text fields, every
        /// address and contact control and the add and remove buttons, each bound through an
        /// inverted value.
        /// </summary>
        private bool bloquearAlteracao;
        public bool BloquearAlteracao { 
            get => bloquearAlteracao;
            set
            {
                if (bloquearAlteracao == value) return;
                bloquearAlteracao = value;
                OnPropertyChanged(nameof(BloquearAlteracao));
            }
        }

        /// <summary>
        /// Starts as an empty model so bindings made in InitializeComponent have a non-null source
        /// before OnInitAsync replaces it.
        /// </summary>
        private ClienteModel cliente = new ClienteModel();
        public ClienteModel Cliente { 
            get => cliente;
            set
            {
                if (Equals(cliente, value)) return;
                cliente = value;
                OnPropertyChanged(nameof(ClienteDetailPageTabDados));
                OnPropertyChanged(nameof(Cliente));
            }
        }

        /// <summary>
        /// Shown as the star toolbar icon. Favoritar toggles it, and it is persisted either
        /// immediately or on save.
        /// </summary>
        private bool clienteFavorito;
        public bool ClienteFavorito { 
            get => clienteFavorito;
            set
            {
                if (clienteFavorito == value) return;
                clienteFavorito = value;
                OnPropertyChanged(nameof(ClienteFavorito));
            }
        }

        /// <summary>
        /// Keeps the CEP returned by the CNPJ card lookup, which BuscarCEP compares with the CEP it
        /// finds to decide whether to overwrite the address. It starts empty so that comparison has
        /// a string before any card lookup.
        /// </summary>
        private string cepCartaoCNPJ = string.Empty;
        public string CEPCartaoCNPJ
        {
            get => cepCartaoCNPJ;
            set
            {
                // The comparison is ordinal, so any difference in characters counts as a change.
                if (string.Equals(cepCartaoCNPJ, value, StringComparison.Ordinal)) return;
                cepCartaoCNPJ = value;
                OnPropertyChanged(nameof(CEPCartaoCNPJ));
            }
        }

        private int? selecionarAba;
        public int? SelecionarAba
        {
            get => selecionarAba;
            set
            {
                if (selecionarAba == value) return;
                selecionarAba = value;
                OnPropertyChanged(nameof(SelecionarAba));
            }
        }
        #endregion

        /// <summary>
        /// Null means a new client. Only Carregar sets it, and OnInitAsync reads it to choose
        /// between creating and loading.
        /// </summary>
        private string IdCliente = null;

        /// <summary>
        /// Starts empty so GetCidadesDoEstado returns an empty list instead of failing before
        /// BuscaCidades has filled it.
        /// </summary>
        private Dictionary<EstadoEnum, ObservableCollection<CidadeModel>> cidadesPorEstado = new Dictionary<EstadoEnum, ObservableCollection<CidadeModel>>();
        private List<CidadeModel> cidades = new List<CidadeModel>();

        /// <summary>
        /// Only stores the services; all loading happens in OnInitAsync.
        /// </summary>
        public ClienteDetail(ClienteService pClienteService, ClienteRepresentanteService pClienteRepresenanteService, IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
            ClienteService = pClienteService;
            ClienteRepresenanteService = pClienteRepresenanteService;
        }

        /// <summary>
        /// Reads IdCliente, so Carregar must run before this method for a stored client to be
        /// loaded; otherwise a new client is created.
        /// </summary>
        protected override async Task OnInitAsync()
        {
            if (string.IsNullOrEmpty(IdCliente))
            {
                this.Cliente = await ClienteService.NewCliente();
                // Seeds one commercial address and one empty contact so each tab starts with a
                // form. The delete buttons show only when a list has more than one item, so the UI
                // always keeps at least one of each.
                this.Cliente.Enderecos.Add(new ClienteEnderecoModel() { Tipo = TipoEnderecoEnum.Comercial });
                this.Cliente.Contatos.Add(new ClienteContatoModel());
            }
            else
            {
                var db = this.DBContextFactory.NewDBContext();
                // A stored ID with no matching row aborts initialization with an exception instead
                // of showing an empty form.
                this.Cliente = await db.Cliente.GetClienteForCadastro(db, IdCliente)
                    ?? throw new Exception("Cliente com ID " + IdCliente + " não encontrado");
            }

            // The favorite status is read only for stored clients. A new client keeps whatever
            // Favoritar set until SaveCliente writes it.
            if (Editar)
                ClienteFavorito = await ClienteRepresenanteService.ClienteEhFavorito(this.Cliente);

            // Loads all cities each time the page initializes; the address tab's city pickers read
            // them through GetCidadesDoEstado.
            await BuscaCidades();
        }

        /// <summary>
        /// Prepares the page to edit a stored client: records the ID, switches on edit mode and
        /// reads whether changes are blocked, passing false as the fallback value.
        /// </summary>
        public async Task Carregar(string pIdCliente)
        {
            IdCliente = pIdCliente;
            Editar = true;
            BloquearAlteracao = await ConfigService.Get<bool>(Config.FV_BLOQUEAR_ALTERACOES_CLIENTES, false);
        }

        /// <summary>
        /// Flips the flag first so the toolbar icon updates. For a stored client the new value is
        /// written at once; for a new client SaveCliente writes it after the client has been
        /// inserted.
        /// </summary>
        public async Task Favoritar()
        {
            ClienteFavorito = !ClienteFavorito;
            if (Editar)
            {
                await ClienteRepresenanteService.InsertOrUpdateClienteFavorito(this.Cliente, ClienteFavorito);
            }
        }

        /// <summary>
        /// Order matters here: names are upper-cased before the write, the client is written before
        /// its favorite flag, and the page closes last.
        /// </summary>
        public async Task SaveCliente()
        {
            padraoCaixaAlta();
            // The second argument is true for a client that was not loaded through Carregar.
            await ClienteService.InsertOrUpdate(this.Cliente, !this.Editar);

            // Only new clients save the favorite here, because stored clients already saved it in
            // Favoritar.
            if (!Editar)
                await ClienteRepresenanteService.InsertOrUpdateClienteFavorito(this.Cliente, ClienteFavorito);

            await this.Close(false);
        }

        /// <summary>
        /// Upper-cases the name and trade name in place using the current culture, and leaves null
        /// values null. Example: "Loja Central" becomes "LOJA CENTRAL".
        /// </summary>
        public void padraoCaixaAlta()
        {
            this.Cliente.Nome = this.Cliente.Nome?.ToUpper();
            this.Cliente.Fantasia = this.Cliente.Fantasia?.ToUpper();
        }

        /// <summary>
        /// Builds the page chrome: a star toolbar item bound to ClienteFavorito that calls
        /// Favoritar, a save item that calls SaveCliente, and three tabs filled from the view
        /// properties. Each of those properties builds a new control tree every time it is read, so
        /// each tab gets exactly the tree created here.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = "Cliente";
            Children.Clear();
            ToolbarItems.Add(new ToolbarItem()
                .BindIcon(this, c => c.ClienteFavorito, favorito => favorito ? MaterialIconsEnum.star : MaterialIconsEnum.star_border)
                .SetTapCommand(Favoritar)
            );

            ToolbarItems.Add(new ToolbarItem()
                .Icon(MaterialIconsEnum.save)
                .SetTapCommand(SaveCliente, true)
            );

            Children.Add(new ContentPage()
            {
                Title = "Dados",
                IconImageSource = new IconImageSource(MaterialIconsEnum.person),
                Content = ClienteDetailPageTabDados
            });

            Children.Add(new ContentPage()
            {
                Title = "Endereço",
                IconImageSource = new IconImageSource(MaterialIconsEnum.home),
                Content = ClienteDetailPageTabEndereco
            });

            Children.Add(new ContentPage()
            {
                Title = "Contatos",
                IconImageSource = new IconImageSource(MaterialIconsEnum.contact_page),
                Content = ClienteDetailPageTabContatos
            });
        }

        /// <summary>
        /// Asks for confirmation, and on yes empties the contact's e-mail list and then removes the
        /// contact from the client. The delete button that calls this is hidden when only one
        /// contact remains.
        /// </summary>
        public async Task RemoverContato(ClienteContatoModel contato)
        {
            var result = await Alert.DisplayAlert("Atenção!", "Você confirma a exclusão deste contato", "Sim", "Não");
            if (result)
            {
                contato.Emails.Clear();
                this.Cliente.Contatos.Remove(contato);
            }
        }

        /// <summary>
        /// Marked async but completes synchronously; the new empty contact appears through the
        /// bound collection.
        /// </summary>
        public async Task AdicionaContato()
        {
            var novoContato = new ClienteContatoModel();
            this.Cliente.Contatos.Add(novoContato);
        }

        #region Cliente Detail Page TabContatos
        /// <summary>
        /// Builds the Contatos tab: one card per contact in Cliente.Contatos, plus an add button.
        /// The phone masks take ten digits for Telefone and eleven for Celular, so 1133334444 is
        /// shown as (11) 3333-4444. Each card's delete button is visible only while the client has
        /// more than one contact.
        /// </summary>
        View ClienteDetailPageTabContatos => new StackLayout
        {
            Children =
            {
                new CollectionViewTyped<ClienteContatoModel>
                {
                    // Keeps the last item in view when the list changes, so a contact added with
                    // the button below scrolls into sight.
                    ItemsUpdatingScrollMode = Xamarin.Forms.ItemsUpdatingScrollMode.KeepLastItemInView
                }.BindItemsSource(this, c=> c.Cliente.Contatos)
                .SetItemTemplate(async (ClienteContatoModel contato) =>
                {
                    // The template runs once per contact and binds its fields to that contact
                    // object, while the enabled state still binds to this page's
                    // BloquearAlteracao.
                    return new ScrollView()
                    {
                        Content = new Frame()
                        {
                            Margin = new Thickness(0, 0, 0, 10),
                            Content = new StackLayout
                            {
                                Children =
                                {
                                    new Entry { Placeholder= "Nome" }.SetFontSize(17)
                                    .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .Bind(contato, t => t.Nome),

                                    new Entry { Placeholder= "Setor" }.SetFontSize(17)
                                    .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .Bind(contato, t => t.Setor),

                                    new StackLayout
                                    {
                                        Children =
                                        {
                                            new InputGroup(() => new Entry()
                                            {
                                                Placeholder= "Telefone",
                                                Keyboard = Keyboard.Telephone,
                                            }.SetFontSize(17)
                                            .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                            .BindUnMaskedText(contato, t => t.Telefone)
                                            .Mask<Entry>("(##) ####-####"),
                                            () => new IconButton(MaterialIconsEnum.phone)
                                            .SetTapCommand(()=> ClienteService.LigarParaTelefone(contato.Telefone))),

                                            new InputGroup(() => new Entry()
                                            {
                                                Placeholder= "Celular",
                                                Keyboard = Keyboard.Telephone,
                                            }.SetFontSize(17)
                                            .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear,  propertyGet: VisualElement.IsEnabledProperty)
                                            .BindUnMaskedText(contato, t => t.Celular)
                                            .Mask<Entry>("(##) #####-####"),
                                            () => new IconButton(MaterialIconsEnum.phone)
                                            .SetTapCommand(()=> ClienteService.LigarParaTelefone(contato.Celular))),

                                            new EmailListComponent(this, contato.Emails)
                                            .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty),
                                        }
                                    },

                                    new Button()
                                    {
                                        Text = "Excluir o Contato"
                                    }.Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .SetTapCommand(()=> RemoverContato(contato))
                                    .Bind(this, c => c.Cliente.Contatos.Count, count => count > 1, propertyGet: VisualElement.IsVisibleProperty)
                                }
                            }
                        }
                    };
                }),
                new Button()
                {
                    Text = "Adicionar novo contato",
                    Margin = new Thickness(5, 5, 5, 15)
                }.Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                .SetTapCommand(AdicionaContato)
            }
        };
        #endregion

        /// <summary>
        /// Runs the card lookup only for a document that passes CnpjCpf.Validar, checking a null
        /// document as an empty string. The card page is pushed and awaited. A returned result
        /// fills the client and its CEP goes into CEPCartaoCNPJ; a null result leaves the client
        /// unchanged and sets CEPCartaoCNPJ to null.
        /// </summary>
        public async Task ConsultarCartaoCNPJ()
        {
            if (!CnpjCpf.Validar(Cliente.Documento ?? ""))
            {
                await Alert.DisplayAlert("Atenção", "O número do documento informado não é um CNPJ válido." + Environment.NewLine + Environment.NewLine + "Por favor, corrija o número e tente novamente.", "OK");
                return;
            }

            CartaoCnpjPage cartaoCnpjPage = PageFactory.GetPage<CartaoCnpjPage>();
            cartaoCnpjPage.Cnpj = Cliente.Documento ?? "";

            await cartaoCnpjPage.Show(TipoAberturaEnum.InNavigationPush);
            var retorno = await cartaoCnpjPage.WaitReturn();
            retorno?.UpdateCliente(Cliente);
            // Keeping the card's CEP lets BuscarCEP skip overwriting the address when the user
            // then completes the same CEP.
            CEPCartaoCNPJ = retorno?.cep;
        }

        #region Cliente Detail Page TabDados
        /// <summary>
        /// Builds the Dados tab. The pessoa type, the document, the CNPJ lookup button and the
        /// three fiscal pickers are disabled while Editar is true, so they can be set only on a new
        /// client; the other inputs follow BloquearAlteracao. Placeholders, masks and the second
        /// document's keyboard change with TipoPessoa: Juridica shows CNPJ, Razão Social and
        /// Inscrição Estadual with a text keyboard, and any other value shows CPF, Nome and RG with
        /// a numeric one.
        /// </summary>
        View ClienteDetailPageTabDados => new ScrollView
        {
            Content = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label()
                        {
                            // Read once when this tree is built rather than bound, so it reflects
                            // Editar and Cliente.Id as they were at that moment.
                            IsVisible = Editar,
                            Text = $"Código: {this.Cliente.Id}"
                        }.SetFontSize(NamedSize.Small)
                        .Row(1)
                        .Column(0)
                        .ColumnSpan(2),

                        new PickerTyped<TipoPessoaEnum>
                        {
                            Title = "Pessoa"
                        }.SetFontSize(14)
                        .Bind(this, c => c.Editar, editar => !editar, propertyGet: VisualElement.IsEnabledProperty)
                        .BindSelectedItem(this, c => c.Cliente.TipoPessoa),
                        
                        new Entry { Keyboard= Keyboard.Numeric, }.SetFontSize(17)
                        .Bind(this, c => c.Editar, editar => !editar, propertyGet: VisualElement.IsEnabledProperty)
                        .BindMask(this, c => c.Cliente.TipoPessoa, (TipoPessoaEnum t) => Cliente.GetMascaraDocumento())
                        .BindUnMaskedText(this, c => c.Cliente.Documento)
                        .Bind(this, c => c.Cliente.TipoPessoa, (TipoPessoaEnum pTipoPessoa) => pTipoPessoa == TipoPessoaEnum.Juridica ? "CNPJ" : "CPF", propertyGet: Entry.PlaceholderProperty),

                        new Button()
                        {
                            Margin = new Thickness(0, 6, 0, 6),
                            Text = "Consultar o Cartão do CNPJ"
                        }.SetImageResource("CyleRa.Assets.Images.receita_federal.svg", TemaStyle.SecondaryTextColor, 30)
                        .Bind(this, c => c.Editar, editar => !editar, propertyGet:VisualElement.IsEnabledProperty)
                        .SetTapCommand(ConsultarCartaoCNPJ)
                        .Bind(this, c => c.Cliente.TipoPessoa, (TipoPessoaEnum tipoPessoa) => tipoPessoa == TipoPessoaEnum.Juridica, propertyGet: VisualElement.IsVisibleProperty),

                        new Editor { AutoSize = EditorAutoSizeOption.TextChanges }.SetFontSize(17)
                        .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                        .Bind(this, c => c.Cliente.Nome)
                        .Bind(this, c => c.Cliente.TipoPessoa, (TipoPessoaEnum pTipoPessoa) => pTipoPessoa == TipoPessoaEnum.Juridica ? "Razão Social" : "Nome", propertyGet: Entry.PlaceholderProperty),

                        new Editor { AutoSize = EditorAutoSizeOption.TextChanges }.SetFontSize(17)
                        .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                        .Bind(this, c => c.Cliente.Fantasia)
                        .Bind(this, c => c.Cliente.TipoPessoa, (TipoPessoaEnum pTipoPessoa) => pTipoPessoa == TipoPessoaEnum.Juridica ? "Nome Fantasia" : "Apelido", propertyGet: Entry.PlaceholderProperty),

                        new Entry { Placeholder = "Pessoa de contato" }.SetFontSize(17)
                        .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                        .Bind(this, c => c.Cliente.Contato),
                        
                        new Grid{
                            RowSpacing=0,
                            ColumnSpacing=0,
                            ColumnDefinitions = 
                            {
                                new ColumnDefinition()
                                {
                                    // The star column takes the width left over after the fixed 30
                                    // units for the checkbox and 60 for its label.
                                    Width = new GridLength(10, GridUnitType.Star)
                                },
                                new ColumnDefinition()
                                {
                                    Width = new GridLength(30, GridUnitType.Absolute)
                                },
                                new ColumnDefinition()
                                {
                                    Width = new GridLength(60, GridUnitType.Absolute)
                                }
                            },
                            Children =
                            {
                                new Entry().SetFontSize(17)
                                .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                .Column(0)
                                .BindMask<Entry, ClienteDetail, TipoPessoaEnum>(this, c => c.Cliente.TipoPessoa, t => Cliente.GetMascaraDocumento2())
                                .BindUnMaskedText(this, c => c.Cliente.Documento2)
                                .Bind(this, c => c.Cliente.TipoPessoa, (TipoPessoaEnum pTipoPessoa) => pTipoPessoa == TipoPessoaEnum.Juridica ? "Inscrição Estadual" : "Registro Geral (RG)", propertyGet: Entry.PlaceholderProperty)
                                .Bind(this, c => c.Cliente.TipoPessoa, (TipoPessoaEnum pTipoPessoa) => pTipoPessoa == TipoPessoaEnum.Juridica ? Keyboard.Text : Keyboard.Numeric, propertyGet: InputView.KeyboardProperty),

                                new CheckBox()
                                .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                .Bind(this, c => c.Cliente.NaoContribuinte)
                                .CenterVertical()
                                .Column(1),

                                new Label
                                {
                                    VerticalTextAlignment = TextAlignment.Center,
                                    Text = "Não Contribuinte"
                                }.SetFontSize(10)
                                .Column(2),
                            }
                        },
                        
                        new NullableDatePicker()
                        .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                        .Bind(this, c => c.Cliente.Nascimento, propertyGet: NullableDatePicker.NullableDateProperty)
                        .Bind(this, c => c.Cliente.TipoPessoa, (TipoPessoaEnum pTipoPessoa) => pTipoPessoa == TipoPessoaEnum.Juridica ? "Data de Fundação" : "Data Aniversário", propertyGet: DatePickerExtension.LabelProperty),

                        new PickerTyped<TipoContribuinteEnum>
                        {
                            Title = "Tipo do Contribuinte",
                        }.Bind(this, c=> c.Editar, editar => !editar, propertyGet: VisualElement.IsEnabledProperty)
                        .BindSelectedItem(this, c => c.Cliente.TipoContribuinte),

                        new PickerTyped<TipoEnquadramentoFiscalEnum>
                        {
                            Title = "Enquadramento Fiscal",
                        }.Bind(this, c=> c.Editar, editar => !editar, propertyGet: VisualElement.IsEnabledProperty)
                        .BindSelectedItem(this, c => c.Cliente.TipoEnquadramentoFiscal),

                        new PickerTyped<TipoPorteEnum>
                        {
                            Title = "Porte da Empresa"
                        }.Bind(this, c=> c.Editar, editar => !editar, propertyGet: VisualElement.IsEnabledProperty)
                        .BindSelectedItem(this, c => c.Cliente.TipoPorte)
                    }
                }
            }
        };
        #endregion
        
        /// <summary>
        /// State-to-cities map filled by BuscaCidades, with each list sorted by city name.
        /// </summary>
        public Dictionary<EstadoEnum, ObservableCollection<CidadeModel>> CidadesPorEstado
        {
            get => cidadesPorEstado;
            set
            {
                if (Equals(cidadesPorEstado, value)) return;
                cidadesPorEstado = value;
                OnPropertyChanged(nameof(CidadesPorEstado));
            }
        }

        /// <summary>
        /// Full city list, which BuscarCEP searches to find a city by normalized name and state.
        /// </summary>
        private List<CidadeModel> Cidades
        {
            get => cidades;
            set
            {
                if (Equals(cidades, value)) return;
                cidades = value;
                OnPropertyChanged(nameof(Cidades));
            }
        }

        /// <summary>
        /// Adds an empty address, which the bound list shows and scrolls into view.
        /// </summary>
        public async Task AdicionaEndereco()
        {
            var novoEndereco = new ClienteEnderecoModel();
            this.Cliente.Enderecos.Add(novoEndereco);
        }

        public async Task AdicionaEmailEmBranco(ObservableCollection<EmailModel> pListaEmails)
        {
            if (!pListaEmails.Any(e => string.IsNullOrEmpty(e.Email)))
                pListaEmails.Add(new EmailModel());
        }

        /// <summary>
        /// Loads every city from a new context and groups the cities by state. Sorting before
        /// grouping keeps each group in name order, because LINQ grouping keeps source order:
        /// Santos/SP, Campinas/SP and Niterói/RJ give SP → [Campinas, Santos] and RJ → [Niterói].
        /// </summary>
        private async Task BuscaCidades()
        {
            DBContext context = this.DBContextFactory.NewDBContext();
            var query = context.Cidade.AsTracking().QueryLista();
            Cidades = await query.ToListAsync();

            CidadesPorEstado = Cidades
               .OrderBy(o => o.Nome)
               .GroupBy(c => c.Estado)
               .ToDictionary(c => c.Key, c => c.ToObservableCollection());
        }

        /// <summary>
        /// Returns the shared collection for a state, or a new empty one for a state with no
        /// cities, including before BuscaCidades has finished.
        /// </summary>
        public ObservableCollection<CidadeModel> GetCidadesDoEstado(EstadoEnum pEstado)
        {
            if (!CidadesPorEstado.ContainsKey(pEstado))
                return new ObservableCollection<CidadeModel>();

            return CidadesPorEstado[pEstado];
        }

        /// <summary>
        /// Looks up an address by CEP and copies it into the given address; an empty CEP does
        /// nothing. The plain GET can fail with a ValmelorException that carries captcha data. In
        /// that case a captcha page is shown, and if the user typed the text, the lookup is retried
        /// as a PUT with the solved captcha. A ValmelorException without captcha data is rethrown.
        /// </summary>
        public async Task BuscarCEP(ClienteEnderecoModel pClienteEndereco, string pCep)
        {
            if (!string.IsNullOrEmpty(pCep))
            {
                EnderecoCepModel? enderecoEncontrado = null;

                LibHttpClient httpClient = await LibHttpApi.NewClient();

                try
                {
                    // pCep goes into the query string as given; the CEP entry passes the address's
                    // trimmed Cep value.
                    enderecoEncontrado = await httpClient.GetAsync<EnderecoCepModel>($"correios/consulta-cep?pCep={pCep}");
                }
                catch (ValmelorException ex)
                {
                    // The captcha arrives under the CAPTCHA_REQUIRED key. Without it the error is
                    // not a captcha request and is rethrown below.
                    var dadosCaptcha = ex.Data["CAPTCHA_REQUIRED"].To<CaptchaModel>();


                    if (!dadosCaptcha.IsNotEmpty())
                        throw ex;

                    var captchaPage = this.PageFactory.GetPage<CyleRa.Components.Captcha.CaptchaPage>();
                    captchaPage.CaptchaModelRecebido = dadosCaptcha;
                    // Lets the captcha page fetch a new image through the same client.
                    captchaPage.ReloadCaptcha = () => httpClient.GetAsync<CaptchaModel>("correios/reload-captcha");
                    captchaPage.Label = "Insira o texto da imagem para realizar a consulta de CEP:";

                    await captchaPage.Show(TipoAberturaEnum.InNavigationPush);
                    // Waits for the user to close the captcha page before reading its model back.
                    await captchaPage.WaitClose();
                    dadosCaptcha = captchaPage.CaptchaModelRecebido;

                    // An empty captcha text means the user left without solving it, so no address
                    // is applied.
                    if (!dadosCaptcha.Captcha.IsNotEmpty())
                        return;

                    enderecoEncontrado = await httpClient.PutAsync<CaptchaModel, EnderecoCepModel>($"correios/consulta-cep-captcha?pCep={pCep}", dadosCaptcha);
                }
                finally
                {
                    // Runs on every exit, including the early return and the rethrow, but changes
                    // the address only when IsNotEmpty holds for the result; on those two paths
                    // the result is still null.
                    if (enderecoEncontrado.IsNotEmpty())
                    {
                        var db = this.DBContextFactory.NewDBContext();

                        // Skips the copy when the found CEP equals the CNPJ card CEP after
                        // ApenasNumeros and Trim, so that address data filled from the card is
                        // kept.
                        if (CEPCartaoCNPJ.ApenasNumeros().Trim() != enderecoEncontrado.Cep)
                        {
                            // The city is matched by normalized name and by the state parsed from
                            // Uf; when nothing matches, Id_Cidade becomes null.
                            pClienteEndereco.Id_Cidade = Cidades.FirstOrDefault(d => CartaoCnpjModel.Normaliza(d.Nome) == CartaoCnpjModel.Normaliza(enderecoEncontrado.Cidade) && d.Estado == EnumUtil.Parse<EstadoEnum>(enderecoEncontrado.Uf.Trim()))?.Id;
                            // Complemento is always replaced, while the street and district keep
                            // the typed value when the lookup returns them empty.
                            pClienteEndereco.Complemento = enderecoEncontrado.Complemento2;

                            if (!string.IsNullOrEmpty(enderecoEncontrado.End))
                                pClienteEndereco.Logradouro = enderecoEncontrado.End;

                            if (!string.IsNullOrEmpty(enderecoEncontrado.Bairro))
                                pClienteEndereco.Bairro = enderecoEncontrado.Bairro;

                            // Estado is set from the trimmed Uf, and the city picker's item list
                            // follows that value.
                            pClienteEndereco.Estado = EnumUtil.Parse<EstadoEnum>(enderecoEncontrado.Uf.Trim());
                        }
                    }
                }
            }
        }

        #region Cliente Detail Page TabEndereco
        /// <summary>
        /// Builds the Endereço tab: one card per address plus an add button, with every control
        /// disabled while BloquearAlteracao is true. Completing the CEP entry calls BuscarCEP for
        /// that card's address. The map button passes the address and Fantasia.OrValue(Nome) to
        /// AbrirMapa. Addresses are removed without a confirmation, unlike contacts, and the delete
        /// button is visible only while more than one address exists.
        /// </summary>
        View ClienteDetailPageTabEndereco => new StackLayout
        {
            Children =
            {
                new CollectionViewTyped<ClienteEnderecoModel>
                {
                    // As in the contacts list, a newly added address scrolls into view.
                    ItemsUpdatingScrollMode = Xamarin.Forms.ItemsUpdatingScrollMode.KeepLastItemInView
                }.BindItemsSource(this, c => c.Cliente.Enderecos)
                .SetItemTemplate(async (ClienteEnderecoModel endereco) =>
                {
                    return new ScrollView()
                    {
                        Content = new Frame
                        {
                            Margin = new Thickness(0, 0, 0, 10),
                            Content = new StackLayout
                            {
                                Children =
                                {
                                    new InputGroup(() => new PickerTyped<TipoEnderecoEnum>
                                    {
                                        Title = "Endereço",
                                    }.SetFontSize(17)
                                    .Bind(this, c=> c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .BindSelectedItem(endereco, e => e.Tipo),
                                    () =>
                                        new IconButton(MaterialIconsEnum.location)
                                        .SetTapCommand(()=> ClienteService.AbrirMapa(endereco, Cliente.Fantasia.OrValue(Cliente.Nome)))
                                    ),

                                    new Entry { Placeholder = "Cep", Keyboard = Keyboard.Numeric }
                                    .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .BindUnMaskedText(endereco, e => e.Cep)
                                    .Mask<Entry>("##.###-###")
                                    .OnCompleted(texto => BuscarCEP(endereco, endereco.Cep.Trim())),

                                    new Entry()
                                    {
                                        Placeholder = "Logradouro"
                                    }.Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .Bind(endereco, e => e.Logradouro)
                                    .LostFocus(async () => { }),

                                    new Entry { Placeholder = "Número" }
                                    .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .AddBehavior(new NumericBehavior { BlankIfZero = true })
                                    .Bind(endereco, e => e.Numero),

                                    new Entry { Placeholder = "Complemento" }
                                    .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .Bind(endereco, e => e.Complemento),

                                    new Entry { Placeholder = "Bairro" }
                                    .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .Bind(endereco, e => e.Bairro),

                                    new FlexLayout()
                                    {
                                        Children =
                                        {
                                            new PickerTyped<EstadoEnum>
                                            {
                                                // The UF picker takes 20% of the row and the city
                                                // picker 80%.
                                                Title= "UF",
                                            }.Bind(this, c=> c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                            .BindSelectedItem(endereco, e => e.Estado)
                                            .FlexSize(0.2,true),

                                            new ReloadView().SetContent(()=>
                                            {
                                                // Built inside a ReloadView whose reload property is
                                                // bound to Id_Cidade. Its items come from
                                                // GetCidadesDoEstado and refresh when the address's
                                                // Estado changes.
                                                return new PickerTyped<CidadeModel>
                                                {
                                                    Title = "Cidade"
                                                }.SetItemDysplay(i=> i.Nome)
                                                .SetItemsSource(async () => GetCidadesDoEstado(endereco.Estado), endereco, d => d.Estado)
                                                .BindItemKey(i => i.Id, endereco, d => d.Id_Cidade , BindingMode.OneWay)
                                                .Valid(async (cidadeOld, cidadeNew) =>
                                                {
                                                    // The key binding runs one way from the model, so
                                                    // the chosen city reaches Id_Cidade only through
                                                    // this callback.
                                                    endereco.Id_Cidade = cidadeNew.Id;
                                                });
                                            })
                                            .FlexSize(0.8,true)
                                            .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                            .Bind(endereco, c => c.Id_Cidade, propertyGet: ReloadView.ReloadProperty),
                                        }
                                    },

                                    new StackLayout
                                    {
                                        Children =
                                        {
                                            new InputGroup(() => new Entry()
                                            {
                                                Placeholder= "Telefone",
                                                Keyboard = Keyboard.Telephone,
                                            }.SetFontSize(17)
                                            .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                            .BindUnMaskedText(endereco, t => t.Telefone)
                                            .Mask<Entry>("(##) ####-####"),
                                            () => new IconButton(MaterialIconsEnum.phone)
                                            .SetTapCommand(()=> ClienteService.LigarParaTelefone(endereco.Telefone))),

                                            new InputGroup(() => new Entry()
                                            {
                                                Placeholder= "Celular",
                                                Keyboard = Keyboard.Telephone,
                                            }.SetFontSize(17)
                                            .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear,  propertyGet: VisualElement.IsEnabledProperty)
                                            .BindUnMaskedText(endereco, t => t.Celular)
                                            .Mask<Entry>("(##) #####-####"),
                                            () => new IconButton(MaterialIconsEnum.phone)
                                            .SetTapCommand(()=> ClienteService.LigarParaTelefone(endereco.Celular))),

                                            new EmailListComponent(this, endereco.Emails)
                                            .Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty),
                                        }
                                    },

                                    new Button()
                                    {
                                        Text = "Excluir o endereço"
                                    }.SetTapCommand(async () =>
                                    {
                                        Cliente.Enderecos.Remove(endereco);
                                    }).Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                                    .Bind(this, c => c.Cliente.Enderecos.Count, count => count > 1, propertyGet: VisualElement.IsVisibleProperty)
                                }
                            }
                        }
                    };
                }),
                new Button()
                {
                    Text = "Adicionar novo endereço",
                    Margin = new Thickness(5, 5, 5, 15)
                }.Bind(this, c => c.BloquearAlteracao, bloquear => !bloquear, propertyGet: VisualElement.IsEnabledProperty)
                .SetTapCommand(AdicionaEndereco)
            }
        };
        #endregion
    }
}
