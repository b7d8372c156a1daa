/*
 * Builds a Xamarin.Forms card for one order item. The card shows the product description, a
 * customer history button, the product image, the internal code and SKU, and a price-table picker.
 * The constructor resolves services from the page's service provider, stores the flags and tax
 * rates, and then builds the whole layout once through InitilizeComponents. Callers attach
 * handlers with the fluent Set... methods, which replace no-op defaults. GetPrecosProduto can
 * rewrite the item's price-table id, which the picker's ReloadView is bound to.
 */
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using TaldaNo.Pedidos;
using TaldaNo.Produtos;
using CyleRa.Components;
using CyleRa.DataBase;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Services;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace ObsaRio.Components
{
    /// <summary>
    /// A Frame whose content is assembled in code rather than XAML. Its bindable state is exposed
    /// through properties that raise OnPropertyChanged, so bindings created in InitilizeComponents
    /// can follow them.
    /// </summary>
    public class CardItemVariacaoComponent : Frame
    {
        private readonly IServiceProvider ServiceProvider;
        private readonly DBContextFactory DbContextFactory;
        private readonly ItemPedidoFVService ItemPedidoService;
        private readonly ProdutoService ProdutoService;
        private readonly ConfigService ConfigService;
        /// <summary>
        /// Backing fields for the notifying properties below; each setter returns early when the
        /// new value equals the stored one, so no change event fires for a repeat assignment.
        /// </summary>
        private IBasePage _paginaAtual;
        private PedidoFVModel _pedido;
        private System.Collections.ObjectModel.ObservableCollection<string> _idsTabelasPrecoLiberadas;
        private bool _paginaVariacao;
        private bool _permiteEditar;
        private bool _naoAlterarQuantidade;
        private int _quantidadeCasasDecimais;
        private decimal _aliquotaIPI;
        private decimal _aliquotaST;
        public IBasePage PaginaAtual { get => _paginaAtual; set { if (Equals(_paginaAtual, value)) return; _paginaAtual = value; this.OnPropertyChanged(); } }
        public PedidoFVModel Pedido { get => _pedido; set { if (Equals(_pedido, value)) return; _pedido = value; this.OnPropertyChanged(); } }
        /// <summary>
        /// Only the constructor assigns this, so the collection instance is fixed per card, but its
        /// Count is bound by the ReloadView and reacts to items being added or removed by the
        /// owner.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> IdsTabelasPrecoLiberadas { get => _idsTabelasPrecoLiberadas; private set { if (Equals(_idsTabelasPrecoLiberadas, value)) return; _idsTabelasPrecoLiberadas = value; this.OnPropertyChanged(); } }

        public bool PaginaVaricao
        {
            get => _paginaVariacao;
            set { if (_paginaVariacao == value) return; _paginaVariacao = value; this.OnPropertyChanged(); }
        }

        public bool PermiteEditar
        {
            get
            => _permiteEditar;
            set { if (_permiteEditar == value) return; _permiteEditar = value; this.OnPropertyChanged(); }
        }

        public bool NaoAlterarQuantidade
        {
            get => _naoAlterarQuantidade;
            set
            { if (_naoAlterarQuantidade == value) return; _naoAlterarQuantidade = value; this.OnPropertyChanged(); }
        }

        /// <summary>
        /// Filled from the PRODUTO_QUANTIDADE_DECIMAIS setting in the constructor.
        /// </summary>
        protected int QuantidadeCasasDecimais
        {
            get => _quantidadeCasasDecimais;
            set
            { if (_quantidadeCasasDecimais == value) return; _quantidadeCasasDecimais = value; this.OnPropertyChanged(); }
        }

        /// <summary>
        /// Both rates come from the item's Ipi and ST objects, falling back to 0 when those are
        /// null.
        /// </summary>
        public decimal AliquotaIPI { get => _aliquotaIPI; set { if (this._aliquotaIPI == value) return; _aliquotaIPI = value; this.OnPropertyChanged(); } }
        public decimal AliquotaST { get => _aliquotaST; set { if (this._aliquotaST == value) return; _aliquotaST = value; this.OnPropertyChanged(); } }

        // EVENTS
        private Func<PedidoFVItemModel, Task> RemoveEvent = (c) => Task.CompletedTask;

        /// <summary>
        /// Handlers start as delegates returning Task.CompletedTask, so awaiting one before a
        /// caller sets it completes immediately with no effect.
        /// </summary>
        private Func<PedidoFVItemModel, Task> AbrirVariacaoEvent = (d) => Task.CompletedTask;

        private Func<IGrouping<string, TabelaPrecoProdutoModel>, Task> TabelaPrecoAlteradaEvent = (e) => Task.CompletedTask;

        /// <summary>
        /// Order matters here: ServiceProvider must be set before any GetRequiredService call, and
        /// PaginaAtual, Pedido and IdsTabelasPrecoLiberadas must be set before InitilizeComponents,
        /// because the layout reads the page theme and its price and history callbacks use these
        /// values.
        /// </summary>
        public CardItemVariacaoComponent(IBasePage pPage, PedidoFVItemModel pItem, PedidoFVModel pPedido, bool pEditar, System.Collections.ObjectModel.ObservableCollection<string> pIdsTabelasPrecoLiberadas, bool pNaoAlterarQuantidade = false, bool pPaginaVariacao = false)
        {
            this.ServiceProvider = pPage.ServiceProvider;
            this.PaginaAtual = pPage;
            this.PaginaVaricao = pPaginaVariacao;
            this.DbContextFactory = ServiceProvider.GetRequiredService<DBContextFactory>();
            this.ItemPedidoService = ServiceProvider.GetRequiredService<ItemPedidoFVService>();
            this.ProdutoService = ServiceProvider.GetRequiredService<ProdutoService>();
            this.ConfigService = ServiceProvider.GetRequiredService<ConfigService>();
            this.NaoAlterarQuantidade = pNaoAlterarQuantidade;
            Pedido = pPedido;
            this.PermiteEditar = pEditar;
            IdsTabelasPrecoLiberadas = pIdsTabelasPrecoLiberadas;
            // Read synchronously so the value is ready before the layout is built.
            QuantidadeCasasDecimais = ConfigService.GetSync<int>(TaldaNo.Configuracoes.Config.PRODUTO_QUANTIDADE_DECIMAIS);
            AliquotaIPI = pItem.Ipi != null ? pItem.Ipi.Aliquota : 0;
            AliquotaST = pItem.ST != null ? pItem.ST.Aliquota : 0;
            InitilizeComponents(pItem);
        }

        /// <summary>
        /// Opens a new DB context per call. A missing product yields the not-found text with the
        /// id; otherwise the trimmed description, plus a space and the trimmed packaging when that
        /// is non-empty, e.g. " Arroz " and "5kg" give "Arroz 5kg".
        /// </summary>
        public async Task<string> GetDescricaoProduto(PedidoFVItemModel pItem)
        {
            ProdutoModel? produto = await DbContextFactory.NewDBContext().Produto.GetAsync(pItem.Id_Produto);
            return produto == null ? "PRODUTO " + pItem.Id_Produto + " NÃO LOCALIZADO" : produto?.Descricao.Trim() + (!string.IsNullOrEmpty(produto?.Embalagem) ? " " + produto?.Embalagem.Trim() : "");
        }

        /// <summary>
        /// Gets the item's prices grouped by price-table id, limited to the released table ids. If
        /// the item's current table id is not among the keys, it is overwritten with the first key,
        /// or null when no group exists; e.g. keys "A","B" with current "C" leave the item on "A".
        /// </summary>
        private async Task<System.Collections.ObjectModel.ObservableCollection<IGrouping<string, TabelaPrecoProdutoModel>>> GetPrecosProduto(PedidoFVItemModel pItem)
        {
            System.Collections.ObjectModel.ObservableCollection<IGrouping<string, TabelaPrecoProdutoModel>> precosAgrupados = await ItemPedidoService.GetPrecosProdutoAgrupado(pItem.Id_Produto, IdsTabelasPrecoLiberadas);
            if (!precosAgrupados.Any(p => p.Key == pItem.TabelaPreco.Id_TabelaPreco))
                pItem.TabelaPreco.Id_TabelaPreco = precosAgrupados.FirstOrDefault()?.Key;
            return precosAgrupados;
        }

        /// <summary>
        /// Picker display text for one group, looked up by its key through the item service.
        /// </summary>
        private async Task<string> GetDescricaoComboTabelaPreco(IGrouping<string, TabelaPrecoProdutoModel> pPrecoProduto)
        {
            return await ItemPedidoService.GetDescricaoComboTabelaPrecoVariacao(pPrecoProduto.Key);
        }

        /// <summary>
        /// Forwards the picker selection to whatever handler SetOnTabelaPrecoAlterada installed.
        /// </summary>
        private async Task TrocaPrecoProduto(IGrouping<string, TabelaPrecoProdutoModel> pPrecoProduto)
        {
            await this.TabelaPrecoAlteradaEvent(pPrecoProduto);
        }

        /// <summary>
        /// Each Set... method stores a single handler, replacing the previous one, and returns this
        /// so calls can be chained after the constructor.
        /// </summary>
        public CardItemVariacaoComponent SetOnRemoveProduto(Func<PedidoFVItemModel, Task> pFunc)
        {
            this.RemoveEvent = pFunc;
            return this;
        }

        public CardItemVariacaoComponent SetOnAbrirVariacao(Func<PedidoFVItemModel, Task> pFunc)
        {
            this.AbrirVariacaoEvent = pFunc;
            return this;
        }

        public CardItemVariacaoComponent SetOnTabelaPrecoAlterada(Func<IGrouping<string, TabelaPrecoProdutoModel>, Task> pFunc)
        {
            this.TabelaPrecoAlteradaEvent = pFunc;
            return this;
        }

        /// <summary>
        /// Requires Pedido to be set. With a customer on the order it resolves the description and
        /// opens the local product history for that customer; with an empty customer id it only
        /// shows a toast.
        /// </summary>
        public async Task Historico(PedidoFVItemModel pItem)
        {
            if (!Pedido.Id_Cliente.IsEmpty())
            {
                string descricaoProduto = await GetDescricaoProduto(pItem);

                await ProdutoService.ShowHistoricoProdutoClienteLocal(pItem.Id_Produto, descricaoProduto, Pedido.Id_Cliente);
            }
            else
            {
                Alert.DisplayToast("Nenhum cliente selecionado para apresentar o histórico.");
            }
        }

        /// <summary>
        /// Replaces Content with two stacked grids. The top grid splits 8:1:1, with the description
        /// in column 0 and the history button in column 2, leaving column 1 as spacing. The bottom
        /// grid splits 33:66: the image spans both rows of column 0; column 1 holds the code label,
        /// then a ReloadView. That view's Reload property is bound to the order's payment
        /// condition, the item's price-table id and the released-table count, and it wraps the
        /// price-table picker, which is enabled by PermiteEditar.
        /// </summary>
        public void InitilizeComponents(PedidoFVItemModel pItem)
        {
            this.Content = new StackLayout()
            {
                Children =
                {
                    new Grid()
                    {
                        ColumnDefinitions=
                        {
                            new ColumnDefinition(){Width=new GridLength(8,GridUnitType.Star) },
                            new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star) },
                        },
                        RowDefinitions=
                        {
                            new RowDefinition(){Height=GridLength.Auto}
                        },
                        Children=
                        {
                            new Label()
                            {
                                // Plain assignment, so the theme color is copied at build time and
                                // later theme changes do not reach this label.
                                TextColor=PaginaAtual.TemaStyle.TitleTextColor,
                                FontAttributes=FontAttributes.Bold,
                            }.SetValueAsync(()=>GetDescricaoProduto(pItem)).SetFontSize(17).Row(0).Column(0),
                            new IconButton(MaterialIconsEnum.history)
                            {
                                HeightRequest=5,
                                WidthRequest=5,
                                TextColor=PaginaAtual.TemaStyle.PlaceholderColor,
                            }.SetTapCommand(()=> this.Historico(pItem)).AlignSelf(Xamarin.Forms.FlexAlignSelf.End).Row(0).Column(2),
                        }
                    },
                    new Grid()
                    {
                        ColumnDefinitions=
                        {
                            new ColumnDefinition(){Width=new GridLength(33,GridUnitType.Star) },
                            new ColumnDefinition(){Width=new GridLength(66,GridUnitType.Star) },
                        },
                        RowDefinitions=
                        {
                            new RowDefinition(){Height=GridLength.Auto},
                            new RowDefinition(){Height=GridLength.Auto},
                        },
                        Children =
                        {
                            new Image()
                                {
                                    // The image's IsEnabled follows PermiteEditar. Zoom loads the
                                    // product's image streams, passing an empty id when Id_Produto
                                    // is null.
                                    Margin=0,

                                }.SetImageSource(()=>ItemPedidoService.GetImagemProduto(pItem)).OpenZoomClick(async ()=>await ProdutoService.GetStreamImagens(pItem.Id_Produto ?? "")).RowSpan(2).Row(0).Bind(this,c=>c.PermiteEditar,BindingMode.Default,IsEnabledProperty),
                            new Label().SetFontSize(10).SetValueAsync(async ()=>
                            {
                                // Label text is produced asynchronously once; each lookup uses its
                                // own new DB context.
                                ProdutoModel? produto = await DbContextFactory.NewDBContext().Produto.GetAsync(pItem.Id_Produto);

                                var codigoInterno = produto?.CodigoInterno;

                                // The same id is read again, and this result supplies the barcode
                                // shown as SKU.
                                ProdutoModel? produtoSku = await DbContextFactory.NewDBContext().Produto.GetAsync(pItem.Id_Produto);

                                // A null product or field concatenates as an empty string, so a
                                // missing product still gives "Código Interno:  SKU: " rather than
                                // an exception.
                                return "Código Interno: " + codigoInterno + " SKU: " + produtoSku?.CodigoBarras;

                            }).Row(0).Column(1),
                            new ReloadView().Row(1).Column(1).Bind(this,c=>c.Pedido.Id_CondicaoPagamento,BindingMode.Default,ReloadView.ReloadProperty).Bind(pItem,c=>c.TabelaPreco.Id_TabelaPreco,BindingMode.Default,ReloadView.ReloadProperty).Bind(this,c=>c.IdsTabelasPrecoLiberadas.Count,BindingMode.Default,ReloadView.ReloadProperty).SetContent(()=>new PickerTyped<IGrouping<string, TabelaPrecoProdutoModel>>()
                            {
                                Title = "Tabela de Preço"
                            }.SetFontSize(14).SetItemsSource(()=>GetPrecosProduto(pItem)).SetItemDysplay(pPreco=>GetDescricaoComboTabelaPreco(pPreco)).BindItemKey((IGrouping<string, TabelaPrecoProdutoModel> i) => i.Key,pItem,item => item.TabelaPreco.Id_TabelaPreco,BindingMode.OneWay).SetSelectedItemChangedEvent(pPreco => TrocaPrecoProduto(pPreco),false)).Bind(this,c=>c.PermiteEditar,BindingMode.Default,VisualElement.IsEnabledProperty)
                        }
                    },
                }
            };
        }
    }
}
