/*
 * Lists sales orders in two tabs: pending orders, which can still be edited and sent, and a
 * searchable history of orders already sent. On startup it loads the pending orders from a new
 * database context and checks how long it has been since the last sync, which can turn off adding
 * and editing. Tapping a card opens the order detail page. That page is editable for pending
 * orders and read-only for history. After the detail page closes, the lists are reloaded. A long
 * press starts a selection mode, which swaps toolbar buttons so the marked pending orders can be
 * sent through the order service.
 */
using TaldaNo.Configuracoes;
using TaldaNo.Pedidos;
using CyleRa.Components;
using CyleRa.DataBase;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Util;
using JaldaTo;
using JaldaTo.Converter.Currency;
using JaldaTo.Exceptions;
using JaldaTo.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Markup;
using System.Collections.ObjectModel;
using NordaNor;

namespace ObsaRio.Views.Pedido
{
    public class PedidoList : BaseTabbedPage
    {
        /// <summary>
        /// Used only by Enviar, to send the marked pending orders.
        /// </summary>
        private readonly PedidoFVService PedidoService;
        /// <summary>
        /// Used only by Ouvir, to turn speech into a search text.
        /// </summary>
        private readonly ISpeechToText SpeechToText;
        private bool mostraLista = true;

        public bool bMostraLista
        {
            get { return mostraLista; }
            set
            {
                if (mostraLista == value)
                    return;
                mostraLista = value;
                OnPropertyChanged(nameof(bMostraLista));
            }
        }

        private bool permiteAdicionar = true;
        /// <summary>
        /// Gates adding and editing. It is set by VerificaPeriodoSincronizacao and bound to
        /// IsEnabled of both floating add buttons and of every pending card. It is also passed to
        /// the read-only detail page.
        /// </summary>
        public bool PermiteAdicionar
        {
            get { return permiteAdicionar; }
            set
            {
                if (permiteAdicionar == value)
                    return;
                permiteAdicionar = value;
                OnPropertyChanged(nameof(PermiteAdicionar));
            }
        }

        public PedidoList(PedidoFVService pPedidoService, ISpeechToText pSpeechToText, IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
            PedidoService = pPedidoService;
            SpeechToText = pSpeechToText;
        }

        /// <summary>
        /// Passes true so that loading the pending orders here does not call ReloadComponents. The
        /// sync check runs only after the list is filled.
        /// </summary>
        protected override async Task OnInitAsync()
        {
            await CarregasPedidos(true);
            await VerificaPeriodoSincronizacao();
        }

        /// <summary>
        /// Replaces PedidosPendentes with a new collection rather than editing the old one, so the
        /// bound list picks up the change. By default the components are rebuilt afterwards, so the
        /// pending tab can appear or disappear with the count.
        /// </summary>
        private async Task CarregasPedidos(bool pNotRecreateComponentes = false)
        {
            var dbContext = DBContextFactory.NewDBContext();

            PedidosPendentes = await dbContext
                .PedidoFV
                .QueryLista()
                .ApenasPendentes()
                .ToObservableCollectionAsync();

            if (!pNotRecreateComponentes)
            {
                ReloadComponents();
            }
        }

        protected override Task OnAppearingAsync()
        {
            // Empties the search field each time the page appears. Historico keeps whatever the
            // last search produced.
            TextoPesquisa = string.Empty;
            return base.OnAppearingAsync();
        }

        /// <summary>
        /// If no last-sync date is stored, PermiteAdicionar is left as it is. A limit of 0 or less
        /// turns the check off.
        /// </summary>
        private async Task VerificaPeriodoSincronizacao()
        {
            DateTime? ultimaSinc = await ConfigService.Get<DateTime?>(Config.FV_DATA_ULTIMA_SINCRONIZACAO);
            int? tempoMaximoSemSincronizar = await ConfigService.Get<int>(Config.FV_TEMPO_MAXIMO_SEM_SINCRONIZAR);
            if (ultimaSinc != null)
            {
                // Both operands are nullable, so the difference is a TimeSpan?. ultimaSinc was
                // checked just above, so .Value below is present.
                var intervalo = DateTime.Now - ultimaSinc;
                // Example: last sync 30 hours ago with a limit of 24 gives 30 >= 24, so the alert
                // is shown and adding is blocked. With a limit of 48, the result is 30 < 48, so
                // adding is allowed.
                if (tempoMaximoSemSincronizar > 0 && intervalo.Value.TotalHours >= tempoMaximoSemSincronizar)
                {
                    await Alert.DisplayAlert("ATENÇÃO", $"Não é permitido incluir e alterar pedidos sem ter sincronizado por {tempoMaximoSemSincronizar} horas.", "OK");
                    PermiteAdicionar = false;
                }
                else
                    PermiteAdicionar = true;
            }
        }

        private ToolbarItem buttonEnvio;
        /// <summary>
        /// Created in InitializeComponent but placed on the toolbar only by ToggleModoSelecao,
        /// while selection mode is on.
        /// </summary>
        public ToolbarItem ButtonEnvio
        {
            get { return buttonEnvio; }
            private set
            {
                if (Equals(buttonEnvio, value))
                    return;
                buttonEnvio = value;
                OnPropertyChanged(nameof(ButtonEnvio));
            }
        }

        private ToolbarItem toolbarSairModoSelecao;
        public ToolbarItem buttonSairModoSelecao
        {
            get { return toolbarSairModoSelecao; }
            private set
            {
                if (Equals(toolbarSairModoSelecao, value))
                    return;
                toolbarSairModoSelecao = value;
                OnPropertyChanged(nameof(buttonSairModoSelecao));
            }
        }

        private ToolbarItem toolbarMarcarTodos;
        /// <summary>
        /// MarcarTodos and DesmarcarTodos swap this button and buttonDesmarcarTodos in the same
        /// toolbar slot, so only one of the two is shown at a time.
        /// </summary>
        public ToolbarItem buttonMarcarTodos
        {
            get { return toolbarMarcarTodos; }
            private set
            {
                if (Equals(toolbarMarcarTodos, value))
                    return;
                toolbarMarcarTodos = value;
                OnPropertyChanged(nameof(buttonMarcarTodos));
            }
        }

        private ToolbarItem toolbarDesmarcarTodos;
        public ToolbarItem buttonDesmarcarTodos
        {
            get { return toolbarDesmarcarTodos; }
            private set
            {
                if (Equals(toolbarDesmarcarTodos, value))
                    return;
                toolbarDesmarcarTodos = value;
                OnPropertyChanged(nameof(buttonDesmarcarTodos));
            }
        }

        /// <summary>
        /// Clears and rebuilds the tabs and recreates the four toolbar buttons on every call. The
        /// "Não Enviados" tab is added only when PedidosPendentes has items. The history tab is
        /// always added. So the pending tab depends on the list having been loaded before this
        /// runs.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = "Pedido";
            Children.Clear();
            ButtonEnvio = new ToolbarItem()
                .Icon(MaterialIconsEnum.cloud_upload)
                .SetTapCommand(Enviar);
            buttonSairModoSelecao = new ToolbarItem()
                .Icon(MaterialIconsEnum.arrow_back)
                .SetTapCommand(SairModoSelecao, false);
            buttonMarcarTodos = new ToolbarItem()
                .Icon(MaterialIconsEnum.check_circle_outline)
                .SetTapCommand(MarcarTodos, false);
            buttonDesmarcarTodos = new ToolbarItem()
                .Icon(MaterialIconsEnum.radio_button_unchecked)
                .SetTapCommand(DesmarcarTodos, false);
            if (PedidosPendentes.Count > 0)
            {
                Children.Add(new ContentPage()
                {
                    Title = "Não Enviados",
                    IconImageSource = new IconImageSource(MaterialIconsEnum.file_upload_off),
                    Content = ViewPendentes
                });
            }
            Children.Add(new ContentPage()
            {
                Title = "Todos os Pedidos",
                IconImageSource = new IconImageSource(MaterialIconsEnum.badge),
                Content = ViewHistorico
            });
        }

        private string textoPesquisa = string.Empty;
        /// <summary>
        /// Two-way bound to the search entry. The ordinal comparison skips the change notification
        /// when the same text is set again.
        /// </summary>
        public string TextoPesquisa
        {
            get { return textoPesquisa; }
            set
            {
                if (string.Equals(textoPesquisa, value, StringComparison.Ordinal))
                    return;
                textoPesquisa = value;
                OnPropertyChanged(nameof(TextoPesquisa));
            }
        }

        private ObservableCollection<PedidoFVModel> historico = new ObservableCollection<PedidoFVModel>();
        public ObservableCollection<PedidoFVModel> Historico
        {
            get { return historico; }
            set
            {
                if (Equals(historico, value))
                    return;
                historico = value;
                OnPropertyChanged(nameof(Historico));
            }
        }

        /// <summary>
        /// Runs when the search entry is completed or after speech input. A null or empty text
        /// returns without touching Historico. The text is trimmed and upper-cased. Only orders
        /// that are not pending are searched. Id and CodigoInterno must match exactly, while the
        /// client name and the local date string match by substring.
        /// </summary>
        protected async Task FiltrarHistorico(string pTexto)
        {
            if (!string.IsNullOrEmpty(pTexto))
            {
                pTexto = pTexto.Trim().ToUpper();
                var dbContext = DBContextFactory.NewDBContext();

                var retorno = await dbContext
                    .PedidoFV
                    .QueryLista()
                    .Where(c => !c.PedidoPendente && (
                        c.Id_ClienteNavigation.Nome.Contains(pTexto) ||
                        c.Id == pTexto ||
                        c.CodigoInterno == pTexto ||
                        c.DateCreated.DbToLocalString().Contains(pTexto)))
                    .ToObservableCollectionAsync();

                // Sorts by Id converted to int, not as text. Example: Ids "9", "10" and "2" give
                // 10, 9, 2, where a text sort would give "9", "2", "10".
                Historico = retorno
                    .OrderByDescending(i => i.Id.To<int>()).ToObservableCollection();
            }
        }

        /// <summary>
        /// Prompts for speech. Only a non-empty result is written into the search box and used to
        /// filter. Otherwise the current search and list stay as they are.
        /// </summary>
        private async Task Ouvir()
        {
            var texto = await SpeechToText.StartSpeechToText("Deseja localizar qual pedido?");
            if (!texto.IsEmpty())
            {
                TextoPesquisa = texto;
                await FiltrarHistorico(texto);
            }
        }

        /// <summary>
        /// Cancelled, invoiced and partly invoiced orders get fixed tints. Open orders and any
        /// other status fall back to the theme's card background.
        /// </summary>
        private Color GetCorStatus(PedidoFVStatusEnum pStatus)
        {
            switch (pStatus)
            {
                case PedidoFVStatusEnum.CANCELADO: return Color.FromRgb(255, 148, 148);
                case PedidoFVStatusEnum.FATURADO: return Color.FromRgb(135, 250, 148);
                case PedidoFVStatusEnum.PARCIALMENTEFATURADO: return Color.FromRgb(250, 255, 148);
                case PedidoFVStatusEnum.EMABERTO: default:
                    return TemaStyle.CardBackgroundColor;
            }
        }

        /// <summary>
        /// Unlisted statuses give an empty string, so the card then shows just "Status: ".
        /// </summary>
        private string GetLabelStatus(PedidoFVStatusEnum pStatus)
        {
            switch (pStatus)
            {
                case PedidoFVStatusEnum.CANCELADO: return "Pedido cancelado";
                case PedidoFVStatusEnum.FATURADO: return "Pedido faturado";
                case PedidoFVStatusEnum.PARCIALMENTEFATURADO: return "Pedido parcialmente faturado";
                case PedidoFVStatusEnum.EMABERTO: return "Pedido em aberto";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// This is an expression-bodied property, so each read builds a new layout and new
        /// controls. The mic button is hidden on iOS.
        /// </summary>
        protected View ViewHistorico => new StackLayout()
        {
            Children = {
                new Frame()
                {
                    Margin = new Thickness(5, 5, 5, 0),
                    Padding = new Thickness(10, 0,10,10),
                    Content = new InputGroup(() => new Entry()
                    {
                        Placeholder = "Localizar por Código, Data do Pedido, ou Razão Social do Cliente"
                    }.SetFontSize(14).Bind(this, c => c.TextoPesquisa).OnCompleted(FiltrarHistorico, true), () => new IconButton(MaterialIconsEnum.mic)
                    {
                        IsVisible = Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.iOS
                    }.SetTapCommand(Ouvir, false))
                },
                new ListTyped<PedidoFVModel>()
                    .BindItemsSource(this, c => c.Historico)
                    .SetItemTemplate(async (pPedido) => new Frame()
                    {
                        Margin = new Thickness(10, 5, 10, 5),
                        Padding = new Thickness(5, 5, 5, 5),
                        BackgroundColor = GetCorStatus(pPedido.StatusPedido.Status),
                        Content = new Grid()
                        {
                            RowSpacing = 0,
                            ColumnSpacing = 5,
                            RowDefinitions = {
                                new RowDefinition() { Height = GridLength.Auto },
                                new RowDefinition() { Height = GridLength.Auto },
                                new RowDefinition() { Height = GridLength.Auto },
                            },
                            ColumnDefinitions = {
                                new ColumnDefinition() { Width = new GridLength(28, GridUnitType.Star) },
                                new ColumnDefinition() { Width = new GridLength(22, GridUnitType.Star) },
                                new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Star) },
                                new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Star) },
                            },
                            Children = {
                                new Label()
                                {
                                    // Client and order type are read through navigations that may
                                    // be null, so a missing relation shows an empty label instead
                                    // of throwing.
                                    Text = pPedido.Id_ClienteNavigation?.Nome,
                                    Padding = new Thickness(10, 10,10,0),
                                    FontAttributes = FontAttributes.Bold,
                                    LineBreakMode = LineBreakMode.WordWrap
                                }.SetFontSize(14).Row(0).Column(0).ColumnSpan(3),
                                new Label()
                                {
                                    Text = "Pedido:",
                                    TextColor = TemaStyle.PlaceholderColor,
                                    Padding = new Thickness(10, 0,0,0)
                                }.SetFontSize(14).Row(1).Column(0),
                                new Label()
                                {
                                    Text = string.IsNullOrEmpty(pPedido.CodigoInterno) ? pPedido.Id : $"{pPedido.Id}\n({pPedido.CodigoInterno})",
                                    Padding = new Thickness(10, 0,0,10),
                                }.SetFontSize(14).Row(2).Column(0),
                                new Label()
                                {
                                    Text = "Data:",
                                    TextColor = TemaStyle.PlaceholderColor
                                }.SetFontSize(14).Row(1).Column(1),
                                new Label()
                                {
                                    Text = pPedido.DateCreated.ToString("dd/MM/yyyy"),
                                }.SetFontSize(14).Row(2).Column(1),
                                new Label()
                                {
                                    Text = "Total:",
                                    TextColor = TemaStyle.PlaceholderColor
                                }.SetFontSize(14).Row(1).Column(2),
                                new Label()
                                {
                                    Text = CurrencyConverter.ToString(pPedido.ValorTotal, 2),
                                }.SetFontSize(14).Row(2).Column(2),
                                new Label()
                                {
                                    Text = "Tipo:",
                                    TextColor = TemaStyle.PlaceholderColor,
                                    Padding = new Thickness(0,0,10,0)
                                }.SetFontSize(14).Row(1).Column(3),
                                new Label()
                                {
                                    Text = pPedido.Id_TipoPedidoNavigation?.Descricao,
                                    Padding = new Thickness(0,0,10,10),
                                }.SetFontSize(14).Row(2).Column(3),
                                new Label()
                                {
                                    Text = $"Status: {GetLabelStatus(pPedido.StatusPedido.Status)}",
                                    Padding = new Thickness(0,10,0,0),
                                }.SetFontSize(10).Row(0).Column(3)
                            }
                        }.SetTapCommand(async () =>
                        {
                            // Passes false, so a history card opens the detail page read-only. In
                            // selection mode it toggles the mark instead.
                            await OnItemListTapped(pPedido, false);
                        }, false)
                    })
                    .AddFloatingButton(new FloatingButton(MaterialIconsEnum.add).SetTapCommand(GoIncludePedido, false)
                    .Bind(this, e => e.PermiteAdicionar, BindingMode.Default, VisualElement.IsEnabledProperty))
            }
        };

        private bool emModoSelecao = false;
        /// <summary>
        /// Set only through ToggleModoSelecao. While true, a tap on a pending card marks or unmarks
        /// it instead of opening it.
        /// </summary>
        public bool EmModoSelecao
        {
            get { return emModoSelecao; }
            set
            {
                if (emModoSelecao == value)
                    return;
                emModoSelecao = value;
                OnPropertyChanged(nameof(EmModoSelecao));
            }
        }

        private ObservableCollection<PedidoFVModel> pedidosPendentes = new ObservableCollection<PedidoFVModel>();
        public ObservableCollection<PedidoFVModel> PedidosPendentes
        {
            get { return pedidosPendentes; }
            set
            {
                if (Equals(pedidosPendentes, value))
                    return;
                pedidosPendentes = value;
                OnPropertyChanged(nameof(PedidosPendentes));
            }
        }

        /// <summary>
        /// In selection mode a tap behaves like a long press and toggles the mark. Otherwise it
        /// loads the order into a detail page, either editable or read-only with PermiteAdicionar
        /// passed on. It then shows the page as a modal and waits for it to close. Finally it
        /// reloads the pending list and rebuilds the components, since CarregasPedidos is called
        /// with its default false.
        /// </summary>
        private async Task OnItemListTapped(PedidoFVModel pPedido, bool pPermiteEditar)
        {
            if (EmModoSelecao)
                await OnLongPress(pPedido);
            else
            {
                var pedidoDetailPage = PageFactory.GetPage<PedidoDetail>();
                if (pPermiteEditar)
                {
                    await pedidoDetailPage.Carregar(pPedido.Id);
                }
                else
                    await pedidoDetailPage.CarregarLeitura(pPedido.Id, PermiteAdicionar);
                await pedidoDetailPage.Show(TipoAberturaEnum.InsideModal);
                await pedidoDetailPage.WaitClose();
                await CarregasPedidos();
            }
        }

        /// <summary>
        /// Entering selection mode happens before the quote check. So a blocked quote still turns
        /// selection mode on even though its mark is not changed.
        /// </summary>
        private async Task OnLongPress(PedidoFVModel pPedido)
        {
            if (!EmModoSelecao)
            {
                ToggleModoSelecao();
            }
            // The setting is read on every press. When it is on, the order type is looked up in a
            // new database context.
            if (await ConfigService.Get<bool>(Config.FV_BLOQUEIA_ENVIO_ORCAMENTO))
            {
                //Valida para não enviar orçamentos se estiver parametrizado
                var dbContext = DBContextFactory.NewDBContext();
                var tipoPedido = await dbContext.TipoPedido.GetAsync(pPedido.Id_TipoPedido);
                // Throws before Marcado changes, so a quote can never become marked this way. A
                // null type lookup is not treated as a quote.
                if (tipoPedido?.Orcamento == true)
                    throw new ValmelorException("Não é permitido enviar orçamentos para o servidor, altere o tipo de pedido deste registro!");
            }
            // Flips the mark, so a second long press on a marked order unmarks it. The card's
            // background binding turns light blue while it is marked.
            pPedido.Marcado = !pPedido.Marcado;
        }

        /// <summary>
        /// Opens the detail page without loading an order, then reloads the lists once it closes so
        /// a newly saved order shows up.
        /// </summary>
        private async Task GoIncludePedido()
        {
            var page = PageFactory.GetPage<PedidoDetail>();
            await page.Show(TipoAberturaEnum.InsideModal);
            await page.WaitClose();
            await CarregasPedidos();
        }

        /// <summary>
        /// Like ViewHistorico, each read builds a new list. Cards are bound to the order's Marcado
        /// flag for their colour and to PermiteAdicionar for IsEnabled. When the sync limit is
        /// exceeded, pending cards therefore cannot be tapped or long-pressed.
        /// </summary>
        protected View ViewPendentes => new ListTyped<PedidoFVModel>()
            .BindItemsSource(this, c => c.PedidosPendentes)
            .SetItemTemplate(async (pPedido) => new Frame()
            {
                Margin = new Thickness(10, 5, 10, 5),
                Padding = new Thickness(5, 5, 5, 5),
                Content = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                    RowDefinitions = {
                        new RowDefinition() { Height = GridLength.Auto },
                        new RowDefinition() { Height = GridLength.Auto },
                        new RowDefinition() { Height = GridLength.Auto },
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Star) },
                    },
                    Children = {
                        new Label()
                        {
                            // NoWrap keeps the client name on one line across all four columns,
                            // where the history card wraps it over three.
                            Text = pPedido.Id_ClienteNavigation?.Nome,
                            TextColor = TemaStyle.TitleTextColor,
                            Padding = new Thickness(10, 10,10,0),
                            FontAttributes = FontAttributes.Bold,
                            LineBreakMode = LineBreakMode.NoWrap
                        }.SetFontSize(14).Row(0).Column(0).ColumnSpan(4),
                        new Label()
                        {
                            Text = "Código:",
                            TextColor = TemaStyle.PlaceholderColor,
                            Padding = new Thickness(10, 0,0,0)
                        }.SetFontSize(14).Row(1).Column(0),
                        new Label()
                        {
                            Text = pPedido.CodigoInterno,
                            Padding = new Thickness(10, 0,0,0),
                        }.SetFontSize(14).Row(2).Column(0),
                        new Label()
                        {
                            Text = "Data:",
                            TextColor = TemaStyle.PlaceholderColor,
                            Padding = new Thickness(10, 0,0,0)
                        }.SetFontSize(14).Row(1).Column(1),
                        new Label()
                        {
                            Text = pPedido.DateCreated.ToString("dd/MM/yyyy"),
                            Padding = new Thickness(10, 0,0,0)
                        }.SetFontSize(14).Row(2).Column(1),
                        new Label()
                        {
                            Text = "Total:",
                            TextColor = TemaStyle.PlaceholderColor
                        }.SetFontSize(14).Row(1).Column(2),
                        new Label()
                        {
                            Text = CurrencyConverter.ToString(pPedido.ValorTotal, 2),
                        }.SetFontSize(14).Row(2).Column(2),
                        new Label()
                        {
                            Text = "Tipo:",
                            TextColor = TemaStyle.PlaceholderColor,
                            Padding = new Thickness(0,0,10,0)
                        }.SetFontSize(14).Row(1).Column(3),
                        new Label()
                        {
                            Text = pPedido.Id_TipoPedidoNavigation?.Descricao,
                            Padding = new Thickness(0,0,10,10),
                        }.SetFontSize(14).Row(2).Column(3)
                    }
                }.SetTapCommand(() => OnItemListTapped(pPedido, true), false)
                .SetLongTapCommand(() => OnLongPress(pPedido), false)
                .Bind(pPedido, c => c.Marcado, (marcado) => marcado ? Color.LightBlue : Color.Default, null, VisualElement.BackgroundColorProperty)
                .Bind(this, e => e.PermiteAdicionar, BindingMode.Default, VisualElement.IsEnabledProperty)
            })
            .AddFloatingButton(new FloatingButton(MaterialIconsEnum.add).SetTapCommand(GoIncludePedido, false).Bind(this, e => e.PermiteAdicionar, BindingMode.Default, VisualElement.IsEnabledProperty));

        /// <summary>
        /// Sends only the pending orders whose Marcado is true. If none are marked, a warning is
        /// shown and nothing else happens.
        /// </summary>
        private async Task Enviar()
        {
            var pedidosParaEnvio = (from p in PedidosPendentes where p.Marcado select p);
            if (pedidosParaEnvio.Count() > 0)
            {
                if (await Alert.DisplayAlert("Atenção", "Deseja enviar o(s) pedido(s) selecionado(s)? \r\nTodo pedido enviado será movido para a aba Histórico e não poderá ser editado.", "Sim", "Não"))
                {
                    // If sending throws, the success alert, the exit from selection mode and the
                    // reload below do not run, and the marks stay set.
                    await PedidoService.EnviaRegistroApi(pedidosParaEnvio);

                    await Alert.DisplayAlert("Atenção", "Pedido(s) enviado(s) com sucesso!", "OK");
                    // Leaves selection mode, which removes the selection buttons, before the
                    // reload rebuilds the tabs.
                    ToggleModoSelecao();
                    await CarregasPedidos();
                    // An empty pending list means the rebuild should drop the "Não Enviados" tab,
                    // so the load and rebuild run once more in that case.
                    if (PedidosPendentes.Count == 0)
                    {
                        // Tabs possuem error para remover
                        await CarregasPedidos();
                    }
                }
            }
            else
            {
                await Alert.DisplayAlert("Atenção", "Nenhum pedido selecionado!", "OK");
            }
        }

        /// <summary>
        /// Clears every mark before leaving selection mode, so nothing stays marked for the next
        /// selection.
        /// </summary>
        private async Task SairModoSelecao()
        {
            await DesmarcarTodos();
            ToggleModoSelecao();
        }

        /// <summary>
        /// Marks every pending order. When the quote block setting is on, each order's type is
        /// looked up and quotes are skipped quietly, unlike OnLongPress, which throws. The setting
        /// is read again for each order.
        /// </summary>
        private async Task MarcarTodos()
        {
            await PedidosPendentes.ForEachAsync(async (pPedido) =>
            {
                if (await ConfigService.Get<bool>(Config.FV_BLOQUEIA_ENVIO_ORCAMENTO))
                {
                    //Valida para não enviar orçamentos se estiver parametrizado    
                    var dbContext = DBContextFactory.NewDBContext();
                    var tipoPedido = await dbContext.TipoPedido.GetAsync(pPedido.Id_TipoPedido);
                    if (tipoPedido?.Orcamento == true)
                        return;
                }
                pPedido.Marcado = true;
            });

            // Toolbar changes are posted to the main thread. IndexOf returns -1 when the button is
            // not on the toolbar, and the check also skips index 0. In both cases no swap happens.
            DeviceUtil.BeginInvokeOnMainThread(() =>
            {
                int index = ToolbarItems.IndexOf(buttonMarcarTodos);
                if (index > 0)
                {
                    ToolbarItems.Remove(buttonMarcarTodos);
                    ToolbarItems.Insert(index, buttonDesmarcarTodos);
                }
            });
        }

        /// <summary>
        /// Clears Marcado on every pending order, with no quote check, then puts the mark-all
        /// button back in the slot of the unmark-all button.
        /// </summary>
        private async Task DesmarcarTodos()
        {
            PedidosPendentes.ForEach((pPedido) =>
            {
                pPedido.Marcado = false;
            });

            DeviceUtil.BeginInvokeOnMainThread(() =>
            {
                int index = ToolbarItems.IndexOf(buttonDesmarcarTodos);
                if (index > 0)
                {
                    ToolbarItems.Remove(buttonDesmarcarTodos);
                    ToolbarItems.Insert(index, buttonMarcarTodos);
                }
            });
        }

        /// <summary>
        /// The flag flips at once, but the toolbar change is queued on the main thread. Entering
        /// adds exit, send and mark-all in that order. Leaving removes both the mark-all and
        /// unmark-all buttons, since either one may be on the toolbar at that point.
        /// </summary>
        private void ToggleModoSelecao()
        {
            EmModoSelecao = !EmModoSelecao;
            DeviceUtil.BeginInvokeOnMainThread(() =>
            {
                if (EmModoSelecao)
                {
                    ToolbarItems.Add(buttonSairModoSelecao);
                    ToolbarItems.Add(ButtonEnvio);
                    ToolbarItems.Add(buttonMarcarTodos);
                }
                else
                {
                    ToolbarItems.Remove(ButtonEnvio);
                    ToolbarItems.Remove(buttonSairModoSelecao);
                    ToolbarItems.Remove(buttonMarcarTodos);
                    ToolbarItems.Remove(buttonDesmarcarTodos);
                }
            });
        }
    }
}
