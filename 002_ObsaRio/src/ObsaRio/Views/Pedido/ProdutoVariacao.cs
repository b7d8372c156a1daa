/*
 * Shows an order item's product variations so the user can enter a quantity for each one,
 * optionally filtered by description text and by the selected price table. Carrega stores the
 * item, order, released price table ids and edit flag. OnInitAsync then reads PedidoItem to load
 * the product's variations and pair each with the item's existing variation line.
 * AplicaFiltroVariacoes derives ItemVariacoesVisiveis from ItemVariacoes, and the list in
 * InitializeComponent binds to it. Each quantity edit goes through OnQuantidadeAlterada, which
 * keeps PedidoItem.Variacoes in step and updates the item total. Salvar validates the item and
 * closes the page with true.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using NordaNor;
using ObsaRio.Components;
using JaldaTo;
using JaldaTo.Exceptions;
using TaldaNo.Configuracoes;
using TaldaNo.Pedidos;
using TaldaNo.Produtos;
using CyleRa;
using CyleRa.Components;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Services;
using CyleRa.Util;
using Xamarin.Forms;

namespace ObsaRio.Views.Pedido
{
    public class ProdutoVariacao : BaseContentPage<bool>
    {
        private readonly ProdutoService ProdutoService;
        private ISpeechToText SpeechToText;
        private readonly ProdutoVariacaoService ProdutoVariacaoService;
        private readonly FileService FileService;
        private readonly ItemPedidoFVService ItemPedidoFVService;

        private string textoPesquisa = "";       
        private Xamarin.Forms.ToolbarItem buttonSalvar;
        /// <summary>
        /// Set from speech-to-text messages; the ordinal equality check skips the change
        /// notification when the text is the same.
        /// </summary>
        public string TextoPesquisa { 
            set {
                if (string.Equals(textoPesquisa, value, StringComparison.Ordinal)) return;
                
                textoPesquisa = value;
                OnPropertyChanged(nameof(TextoPesquisa));
            }
            get { return textoPesquisa; }
        }

        private ObservableCollection<ProdutoVariacaoModel> variacoes = new ObservableCollection<ProdutoVariacaoModel>();
        
        public ObservableCollection<ProdutoVariacaoModel> Variacoes {
            set {
                if (object.Equals(variacoes, value)) return;
                
                variacoes = value;
                OnPropertyChanged(nameof(Variacoes));
            }
            get { return variacoes; }
        }


        /// <summary>
        /// One entry per product variation, built in OnInitAsync, holding the quantity already on
        /// the order item or zero.
        /// </summary>
        private ObservableCollection<PedidoFVItemVariacaoModel> itemVariacoes = new ObservableCollection<PedidoFVItemVariacaoModel>();
        
        public ObservableCollection<PedidoFVItemVariacaoModel> ItemVariacoes {
            set {
                if (object.Equals(itemVariacoes, value)) return;
                
                itemVariacoes = value;
                OnPropertyChanged(nameof(ItemVariacoes));
            }
            get { return itemVariacoes; }
        }
        
        /// <summary>
        /// Filtered subset of ItemVariacoes that the list binds to, rebuilt on every
        /// AplicaFiltroVariacoes call.
        /// </summary>
        private ObservableCollection<PedidoFVItemVariacaoModel> itemVariacoesVisiveis = new ObservableCollection<PedidoFVItemVariacaoModel>();
        
        public ObservableCollection<PedidoFVItemVariacaoModel> ItemVariacoesVisiveis {
            set {
                if (object.Equals(itemVariacoesVisiveis, value)) return;
                
                itemVariacoesVisiveis = value;
                OnPropertyChanged(nameof(ItemVariacoesVisiveis));
            }
            get { return itemVariacoesVisiveis; }
        }
                
        protected int QuantidadeCasasDecimais {
            get { return quantidadeCasasDecimais; }
            set {
                if (quantidadeCasasDecimais == value) return;
                
                quantidadeCasasDecimais = value;
                OnPropertyChanged(nameof(QuantidadeCasasDecimais));
            }
        }
        private int quantidadeCasasDecimais = 0;       

        private  ObservableCollection<string> idTabelasPrecoLiberadas = new ObservableCollection<string>();
        
        public  ObservableCollection<string> IdTabelasPrecoLiberadas {
            set {
                if (object.Equals(idTabelasPrecoLiberadas, value)) return;
                
                idTabelasPrecoLiberadas = value;
                OnPropertyChanged(nameof(IdTabelasPrecoLiberadas));
            }
            get { return idTabelasPrecoLiberadas; }
        }

        private PedidoFVItemModel pedidoItem = new PedidoFVItemModel();
        
        public PedidoFVItemModel PedidoItem {
            set {
                if (object.Equals(pedidoItem, value)) return;
                
                pedidoItem = value;
                OnPropertyChanged(nameof(PedidoItem));
            }
            get { return pedidoItem; }
        }

        private PedidoFVModel pedido = new PedidoFVModel();
        
        public PedidoFVModel Pedido {
            set {
                if (object.Equals(pedido, value)) return;
                
                pedido = value;
                OnPropertyChanged(nameof(Pedido));
            }
            get { return pedido; }
        }

        public bool PermiteEditar {
            set {
                if (permiteEditar == value) return;
                
                permiteEditar = value;
                OnPropertyChanged(nameof(PermiteEditar));
            }
            get { return permiteEditar; }
        }

        /// <summary>
        /// Item quantity captured in Carrega; OnPopRequestedAsync compares it with the current
        /// quantity to detect unsaved edits.
        /// </summary>
        private decimal quantidadeAnterior;
        private decimal QuantidadeAnterior {
            set {
                if (decimal.Equals(quantidadeAnterior, value)) return;
                
                quantidadeAnterior = value;
                OnPropertyChanged(nameof(QuantidadeAnterior));
            }
            get { return quantidadeAnterior; }
        }
        
        /// <summary>
        /// Description filter kept between prompts, so reopening the search shows the previous text
        /// and it is reapplied on later filter calls.
        /// </summary>
        string UltimoFiltroVariacao = "";
        /// <summary>
        /// Last price table group received, reused when only the description filter changes.
        /// </summary>
        IGrouping<string, TabelaPrecoProdutoModel> UltimaTabelaPreco;
        private bool permiteEditar = true;

        public ProdutoVariacao(ProdutoService pProdutoService, ProdutoVariacaoService pProdutoVariacaoService, ItemPedidoFVService pItemPedidoFVService, ISpeechToText pSpeechToText, IServiceProvider pServiceProvider, FileService pFileService) 
            : base(pServiceProvider)
        {
            this.ProdutoService = pProdutoService;
            this.SpeechToText = pSpeechToText;
            this.ProdutoVariacaoService = pProdutoVariacaoService;
            this.FileService = pFileService;
            this.ItemPedidoFVService = pItemPedidoFVService;
        }
        
        protected override async Task OnInitAsync()
        {   
            /* Realiza o vinculo com o estado do componente de STT */
            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, pTexto) =>
            {
                this.TextoPesquisa = pTexto;
            });
            
            
            // Decimal places allowed in each quantity entry, passed to its NumericBehavior.
            QuantidadeCasasDecimais = await ConfigService.Get<int>(Config.PRODUTO_QUANTIDADE_DECIMAIS);
                        
            var dbContext = this.DBContextFactory.NewDBContext(false);

            ProdutoModel produto = await dbContext.Produto.GetProdutoForPedido(dbContext, PedidoItem.Id_Produto);
            /* obtem as variações do produto */
            this.Variacoes = await dbContext.ProdutoVariacao.AsTracking().QueryListaPedido().Where(v => v.Id_Produto == produto.Id).ToObservableCollectionAsync();

            // Left join of variations with the item's existing lines. With variations A, B, C and
            // an item holding B with 3, this gives A:0, B:3 (keeping B's Id and Id_PedidoItem),
            // C:0. If two item lines share one Id_Variacao, that variation yields two entries.
            this.ItemVariacoes = this.Variacoes.GroupJoin(PedidoItem.Variacoes,
                    variacao => variacao.Id, 
                    itemPedidoVariacaoJoin => itemPedidoVariacaoJoin.Id_Variacao,
                    (variacao, itemPedidoVariacaoGroup) => new {variacao, itemPedidoVariacaoGroup}
                )
                .SelectMany(
                    pJoin => pJoin.itemPedidoVariacaoGroup.DefaultIfEmpty(),
                    (join, itemPedidoVariacao) => new PedidoFVItemVariacaoModel()
                    {
                        Id = itemPedidoVariacao?.Id,
                        Id_PedidoItem = itemPedidoVariacao?.Id_PedidoItem,
                        Id_Variacao = join.variacao.Id,
                        Quantidade = itemPedidoVariacao?.Quantidade ?? decimal.Zero,
                    }
                ).ToObservableCollection();
 
            
            // No table is passed here, so UltimaTabelaPreco is used. It is null before any table
            // change, and then every entry is shown.
            this.AplicaFiltroVariacoes();            
        }
        
        protected override async Task OnFirstAppearingAsync()
        {
            // The save button is only added when editing is allowed, and it is added on the main
            // thread.
            if (PermiteEditar)
            {
                DeviceUtil.BeginInvokeOnMainThread(() =>
                {
                    ToolbarItems.Add(ButtonSalvar);
                });
            }
        }

        /// <summary>
        /// Only stores state; OnInitAsync reads PedidoItem to find the product, so this needs to
        /// run before initialization.
        /// </summary>
        public async Task Carrega(PedidoFVItemModel pItem, PedidoFVModel pPedidoModel, ObservableCollection<string> pIdsTabelasPrecoLiberadas, bool pPermiteEditar)
        {
            this.IdTabelasPrecoLiberadas = pIdsTabelasPrecoLiberadas;
            this.Pedido = pPedidoModel;
            
            this.PedidoItem = pItem;
            this.PermiteEditar = pPermiteEditar;
            this.QuantidadeAnterior = pItem.Quantidade; 
        }
        
        /// <summary>
        /// Keeps PedidoItem.Variacoes matched to the edited entry. A missing variation is added
        /// only when its quantity is above zero, and then the same object is shared with
        /// ItemVariacoes. An existing line is removed at zero, or otherwise takes the new quantity.
        /// The item total becomes the sum of all lines, so lines of 2 and 5 send 7.
        /// </summary>
        protected async Task OnQuantidadeAlterada(PedidoFVItemVariacaoModel pItemVariacao, decimal pQuantidade)
        {
            pItemVariacao.Quantidade = pQuantidade;

            PedidoFVItemVariacaoModel pedidoFVItemVariacaoLocal = PedidoItem.Variacoes.FirstOrDefault(variacao => variacao.Id_Variacao == pItemVariacao.Id_Variacao);
            if (pedidoFVItemVariacaoLocal == null)
            {
                if (pItemVariacao.Quantidade > 0)
                {
                    PedidoItem.Variacoes.Add(pItemVariacao);
                }
            }
            else
            {
                if (pItemVariacao.Quantidade == 0)
                {
                    PedidoItem.Variacoes.Remove(pedidoFVItemVariacaoLocal);
                }
                else
                {
                    pedidoFVItemVariacaoLocal.Quantidade = pItemVariacao.Quantidade;
                }
            }
                        
            await this.ItemPedidoFVService.AlteraQuantidadeItem(PedidoItem, PedidoItem.Variacoes.Sum(e => e.Quantidade), this.Pedido);
        }

        private async Task Salvar()
        {
            // An item with no variation lines cannot be saved.
            if(PedidoItem.Variacoes.Count == 0)
            {
                throw new ValmelorException("Nenhuma variação selecionada!");
            }

            // Validation runs before Close(true), so a failing validation leaves the page open.
            await this.ItemPedidoFVService.ValidaQuantidadeItem(PedidoItem);
            await Close(true);
        }
        
        protected override async Task<bool> OnPopRequestedAsync()
        {
            // Asks for confirmation only when editing is allowed, the quantity differs from the
            // value saved by Carrega, and the page has not already returned a result. Answering
            // "Não" keeps the page open.
            if (PermiteEditar && QuantidadeAnterior != PedidoItem.Quantidade && !this.Retorno && !await Alert.DisplayAlert("Atenção!", "Deseja sair? Os dados não serão salvos.", "Sim", "Não"))
            {            
                return false;
            }
            return await base.OnPopRequestedAsync();
        }

        /// <summary>
        /// Tries the variation image first, then its color, and finally falls back to the bundled
        /// placeholder picture.
        /// </summary>
        async Task<System.IO.Stream> GetImagemVariacao(string pIdVariacao)
        {
            System.IO.Stream imagem = await this.ProdutoVariacaoService.GetImagemVariacaoOrNull(pIdVariacao);
            
            if (imagem == null)
            {
                imagem = await this.ProdutoVariacaoService.GetCorVariacaoOrNull(pIdVariacao);
            }

            return imagem ?? FileService.GetResourceFile("CyleRa.Assets.Images.produto_sem_imagem.jpg");
        }

        protected async Task ApresentaFiltroVariacoes()
        {
            // A cancelled prompt returns null, which keeps the previous filter; an empty answer
            // clears it.
            UltimoFiltroVariacao = await Alert.DisplayPromptAsync("Procurar por", $"Pesquise pela descrição da variação.{System.Environment.NewLine}{System.Environment.NewLine}Para remover o filtro deixe o campo abaixo em branco e clique em OK.", "OK", "Cancel", null, -1, null, UltimoFiltroVariacao) ?? UltimoFiltroVariacao;

            AplicaFiltroVariacoes();
        }
        
        private void AplicaFiltroVariacoes(IGrouping<string, TabelaPrecoProdutoModel> pTabelaPrecoAtual = null)
        {
            /* sem tabela informada (filtro por descrição), mantém a última escolhida */
            pTabelaPrecoAtual = UltimaTabelaPreco = pTabelaPrecoAtual ?? UltimaTabelaPreco;
            /* coloca as variações em uma carteira diferente para poder aplicar filtragens */
            ObservableCollection<PedidoFVItemVariacaoModel> variacoesFiltradas;
            
            /* faz a filtragem por descrição */
            if (!string.IsNullOrEmpty(UltimoFiltroVariacao))
            {
                // Trimmed and upper-cased once and stored back, so each comparison below is
                // case-insensitive against upper-cased attribute text.
                UltimoFiltroVariacao = UltimoFiltroVariacao.Trim().ToUpper();

                // Every entry came from Variacoes, so First finds a match. An entry stays when any
                // attribute's description or value contains the text: "AZ" matches the value
                // "Azul".
                variacoesFiltradas = ItemVariacoes.Where(itemVariacao => Variacoes.First(variacao => variacao.Id == itemVariacao.Id_Variacao).Atributos.Any(pAtributo => 
                {
                    ProdutoAtributoModel atributo = pAtributo.Id_AtributoNavigation;
                    return atributo != null && (atributo.Descricao.ToUpper().Contains(UltimoFiltroVariacao) || atributo.Valor.ToUpper().Contains(UltimoFiltroVariacao));
                })).ToObservableCollection();
                
            }/* pega todas as variações */
            else     
            {
                variacoesFiltradas = ItemVariacoes;
            }

            
            /* aplica o filtro de tabela de preço */
           
            /* Ao alterar a tabela de preço, atualiza os valores */
            if (pTabelaPrecoAtual != null)
            {
                // Keeps only variations that have an entry in the price table, then copies that
                // entry's price and id onto each one. A variation with no price keeps zero only in
                // the unreachable fallback.
                variacoesFiltradas = variacoesFiltradas                    
                    .Where(itemVariacao => pTabelaPrecoAtual.Any(p => p.Id_Variacao == itemVariacao.Id_Variacao)).ToObservableCollection();

                
                foreach (PedidoFVItemVariacaoModel variacaoVisivel in variacoesFiltradas)
                {
                    variacaoVisivel.ValorUnitario = pTabelaPrecoAtual.Where(p => variacaoVisivel.Id_Variacao == p.Id_Variacao)?.FirstOrDefault()?.Valor ?? decimal.Zero;
                    variacaoVisivel.Id_PrecoProduto = pTabelaPrecoAtual.Where(p => variacaoVisivel.Id_Variacao == p.Id_Variacao)?.FirstOrDefault()?.Id;
                }                

                variacoesFiltradas.ForEach(variacao =>
                {
                    variacao.ValorUnitario = pTabelaPrecoAtual.Where(p => variacao.Id_Variacao == p.Id_Variacao)?.FirstOrDefault()?.Valor ?? decimal.Zero;
                });
            }
            
            // Descending quantity puts variations already ordered first; entries with equal
            // quantities keep their previous relative order.
            ItemVariacoesVisiveis = variacoesFiltradas.OrderByDescending(i => i.Quantidade).ToObservableCollection();            
        }

        
        /// <summary>
        /// Created in InitializeComponent and added to the toolbar in OnFirstAppearingAsync only
        /// when editing is allowed.
        /// </summary>
        public ToolbarItem ButtonSalvar
        {
            get => buttonSalvar;
            private set
            {
                if (object.Equals(buttonSalvar, value))
                    return;
                
                buttonSalvar = value;
                OnPropertyChanged(nameof(ButtonSalvar));
            }
        }

        /// <summary>
        /// Builds a search button, a save button that is created but added later, and the card
        /// component. A price table change on the card reruns AplicaFiltroVariacoes with the new
        /// table. Each list row shows the image, the description, a read-only unit price and an
        /// editable quantity. Quantity text is parsed with the current culture before it reaches
        /// OnQuantidadeAlterada. The read-only total is computed as Quantidade × ValorUnitario.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = "Variações";

            ToolbarItems.Add(new ToolbarItem().Icon(MaterialIconsEnum.search).SetTapCommand(this.ApresentaFiltroVariacoes));
            ButtonSalvar = new ToolbarItem().Icon(MaterialIconsEnum.save).SetTapCommand(this.Salvar);
            
            
            
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        (new CardItemVariacaoComponent(this, PedidoItem, Pedido, PermiteEditar, IdTabelasPrecoLiberadas, true, true)
                        {
                            Padding = 7,
                            Margin = 5,
                        }).SetOnTabelaPrecoAlterada(async (pTabela) => AplicaFiltroVariacoes(pTabela)),
                        
                        /* lista só com as descrições das variações*/
                        new ListTyped<PedidoFVItemVariacaoModel>(){                              
                            HeightRequest = Application.Current.MainPage.Height - 200
                        }.BindItemsSource(this, c => c.ItemVariacoesVisiveis).SetItemTemplate(async (pVariacao) =>
                        {
                            return new Frame
                            {
                                Padding = 5,
                                Margin = 2,
                                Content = new StackLayout()
                                {
                                    Children =
                                    {
                                        new FlexLayout()
                                        {
                                            AlignContent =  Xamarin.Forms.FlexAlignContent.Center,
                                            Children =
                                            {   
                                                new Xamarin.Forms.Image()
                                                {
                                                    Aspect = Aspect.Fill,
                                                    Margin = new Thickness(0, 0, 5, 0)
                                                }.SetImageSource(() => GetImagemVariacao(pVariacao.Id_Variacao ?? "")).FlexSize(0.05),
                                                new StackLayout()
                                                {                                                
                                                    Children =
                                                    {                                                        
                                                        new ScrollView()
                                                        {
                                                            Orientation = ScrollOrientation.Horizontal,
                                                            Content = new Label()
                                                            {
                                                                Padding = new Thickness(0, 10, 10, 0),
                                                                FontAttributes = FontAttributes.Bold,
                                                                TextColor = TemaStyle.TitleTextColor,                                                                
                                                            }.SetValueAsync(() => ProdutoVariacaoService.GetDecricaoVariacao(pVariacao.Id_Variacao ?? "")).SetFontSize(17)
                                                        },
                                                        new FlexLayout()
                                                        {
                                                            Children =
                                                            {
                                                                /* Valor unitário */
                                                                new InputGroup(()=> {
                                                                    var entryValue = new Entry()
                                                                    {
                                                                        Placeholder = "Vlr Unitário",
                                                                        IsReadOnly = true,
                                                                    }
                                                                    .AddBehavior(new CurrencyBehavior()).SetFontSize(14)
                                                                    .Bind(pVariacao, v => v.ValorUnitario);
                                                        
                                                                    return entryValue;
                                                                }, null, () => new Label(){ Text = NumberFormatInfo.CurrentInfo.CurrencySymbol }.SetFontSize(14))
                                                                {
                                                                    Padding = new Thickness(0, 0, 2, 0)
                                                                }.FlexSize(0.5),
                                                                /* Quantidade */
                                                                new InputGroup(()=> { 
                                                                    var entry = new Entry()
                                                                    {
                                                                        Placeholder = "Quantidade",
                                                                        FontAttributes = FontAttributes.Bold,
                                                                    }.AddBehavior(new NumericBehavior()
                                                                    {
                                                                        Decimais = QuantidadeCasasDecimais
                                                                        
                                                                    }).SelectAllTextOnFocus().SetFontSize(14)
                                                                    .Bind(pVariacao, v => v.Quantidade, BindingMode.TwoWay).OnTextChanged((pText) => OnQuantidadeAlterada(pVariacao, pText.To<decimal>(null, CultureInfo.CurrentCulture)))
                                                                    .Bind(this, c => c.PermiteEditar, BindingMode.Default, VisualElement.IsEnabledProperty);
                                                        
                                                                    return entry;
                                                                }, null, () => new Label().SetValueAsync(() => ProdutoService.GetUnidadeMedidaProduto(PedidoItem.Id_Produto ?? "")).SetFontSize(14))
                                                                {
                                                                    Padding = new Thickness(0, 0, 2, 0)
                                                                }.FlexSize(0.5),
                                                                /* Valor total */
                                                                new InputGroup(()=> {
                                                                    var entry = new Entry()
                                                                    {
                                                                        Placeholder = "Vlr Total",
                                                                        IsReadOnly = true,
                                                                    }.AddBehavior(new CurrencyBehavior()).SetFontSize(14)
                                                                     .Bind(pVariacao, v => v.Quantidade, q => q * pVariacao.ValorUnitario)
                                                                     .Bind(this, c => c.PermiteEditar, BindingMode.Default, VisualElement.IsEnabledProperty);
                                                        
                                                                    return entry;
                                                                }, null, () => new Label() { Text = NumberFormatInfo.CurrentInfo.CurrencySymbol }.SetFontSize(14))
                                                                {
                                                                    Padding = new Thickness(2, 0, 0, 0)
                                                                }.FlexSize(0.5),
                                                            },
                                                        }
                                                    }
                                                }.FlexSize(0.95),
                                            }
                                        }
                                    }
                                }

                            };
                        })
                    }
                }
            };
        }
    }
}
