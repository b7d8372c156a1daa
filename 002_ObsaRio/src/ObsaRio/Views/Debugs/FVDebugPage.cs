/*
 * Bulk-creates test clients and test orders from a Xamarin.Forms debug page, using the injected
 * client, order and order-item services. Entries and typed pickers bind to the page's notifying
 * properties, so the two button handlers read whatever counts, ids and quantity the user last
 * entered or picked. Client creation looks up one city in state PR and attaches an address there
 * to every generated client. Order creation repeats the same build, fill, add-item and save
 * sequence for each order, reusing one set of ids and one quantity. Each handler shows a
 * completion alert after its loop ends.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo.Utils.Geradores;
using TaldaNo.Enderecos;
using TaldaNo.Pedidos;
using TaldaNo.Pessoas;
using TaldaNo.Produtos;
using CyleRa.Components;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Util;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace ObsaRio.Views.Debugs
{
    public class FVDebugPage : BaseContentPage
    {
        #region Services

        /// <summary>
        /// Supplied by the constructor and used by the button handlers to create and save records.
        /// </summary>
        private readonly ClienteService ClienteService;
        private readonly PedidoFVService PedidoService;
        private readonly ItemPedidoFVService ItemPedidoService;

        #endregion

        #region Propriedades

        private int _NumeroClientes;
        public int NumeroClientes { 
            get 
            {
                return _NumeroClientes;
            } 
            set 
            {
                // Returning early on an unchanged value keeps OnPropertyChanged from firing again
                // when the bound Entry writes back the same number; every property below uses the
                // same guard.
                if (_NumeroClientes == value)
                    return;

                _NumeroClientes = value;
                OnPropertyChanged(nameof(NumeroClientes));
            } 
        }


        private int _NumeroPedidos;
        public int NumeroPedidos
        {
            get
            {
                return _NumeroPedidos;
            }
            set
            {
                if (_NumeroPedidos == value)
                    return;

                _NumeroPedidos = value;
                OnPropertyChanged(nameof(NumeroPedidos));
            }
        }

        /// <summary>
        /// Id properties start as empty strings, not null, and are passed to the order services
        /// unchanged if the user never fills them in.
        /// </summary>
        private string _IdClientePedido = "";
        public string IdClientePedido
        {
            get
            {
                return _IdClientePedido;
            }
            set
            {
                if (_IdClientePedido == value)
                    return;

                _IdClientePedido = value;
                OnPropertyChanged(nameof(IdClientePedido));
            }
        }

        private string _IdProdutoPedido = "";
        public string IdProdutoPedido
        {
            get
            {
                return _IdProdutoPedido;
            }
            set
            {
                if (_IdProdutoPedido == value)
                    return;

                _IdProdutoPedido = value;
                OnPropertyChanged(nameof(IdProdutoPedido));
            }
        }

        private string _IdCondicaoPagamento = "";
        public string IdCondicaoPagamento
        {
            get
            {
                return _IdCondicaoPagamento;
            }
            set
            {
                if (_IdCondicaoPagamento == value)
                    return;

                _IdCondicaoPagamento = value;
                OnPropertyChanged(nameof(IdCondicaoPagamento));
            }
        }

        private string _IdTabelaPreco = "";
        public string IdTabelaPreco
        {
            get
            {
                return _IdTabelaPreco;
            }
            set
            {
                if (_IdTabelaPreco == value)
                    return;

                _IdTabelaPreco = value;
                OnPropertyChanged(nameof(IdTabelaPreco));
            }
        }

        private string _IdTipoPedido = "";
        public string IdTipoPedido
        {
            get
            {
                return _IdTipoPedido;
            }
            set
            {
                if (_IdTipoPedido == value)
                    return;

                _IdTipoPedido = value;
                OnPropertyChanged(nameof(IdTipoPedido));
            }
        }

        private decimal _Quantidade;
        public decimal Quantidade
        {
            get
            {
                return _Quantidade;
            }
            set
            {
                if (_Quantidade == value)
                    return;

                _Quantidade = value;
                OnPropertyChanged(nameof(Quantidade));
            }
        }

        #endregion

        public FVDebugPage
        (
            IServiceProvider pServiceProvider,
            ClienteService clienteService,
            PedidoFVService pedidoFVService,
            ItemPedidoFVService itemPedidoService
        ) :
            base(pServiceProvider)
        {
            this.ClienteService = clienteService;
            this.PedidoService = pedidoFVService;
            this.ItemPedidoService = itemPedidoService;
        }

        protected override async Task OnInitAsync()
        {
            
        }

        protected async Task CriarCliente()
        {
            // Picks the first city whose state is PR; if there is none, cidade is null and each
            // address gets a null Id_Cidade through the ?. access.
            var cidade = await this.DBContextFactory.NewDBContext()
                .Cidade
                .FirstOrDefaultAsync((c) => c.Estado == EstadoEnum.PR);

            // The counter is 1-based, so names run from "Cliente teste 1" to "Cliente teste N"; a
            // count of zero or less creates nothing but still shows the alert.
            for (var i = 1; i <= NumeroClientes; i++)
            {
                var cliente = await ClienteService.NewCliente();
                cliente.Documento = GeradorCnpj.Gerar();
                cliente.Nome = $"Cliente teste {i}";
                cliente.NaoContribuinte = true;
                cliente.Enderecos.Add(new ClienteEnderecoModel()
                {
                    Bairro = $"Bairro teste {i}",
                    Cep = "99999999",
                    Estado = EstadoEnum.PR,
                    Logradouro = $"Rua teste {i}",
                    Id_Cidade = cidade?.Id,
                    Tipo = TipoEnderecoEnum.Principal,
                });

                // Each client is saved inside the loop, so an exception stops the loop after the
                // earlier clients were already passed to InsertOrUpdate.
                await ClienteService.InsertOrUpdate(cliente, true);
            }

            await CyleRa.Components.Alert.DisplayAlert("Concluído", "Concluído!", "OK");
        }

        protected async Task CriarPedidos()
        {
            // Every order in the loop uses the same type, client, payment condition, product,
            // price table and quantity.
            for(var i = 1; i <= NumeroPedidos; i++)
            {
                var novoPedido = await PedidoService.NewPedido();

                // Type, client and payment condition are set on the order before its item is
                // created from it.
                await PedidoService.TrocaTipoPedido(novoPedido, IdTipoPedido);
                await PedidoService.TrocaClientePedido(novoPedido, IdClientePedido);
                await PedidoService.TrocaCondicaoPagamento(novoPedido, IdCondicaoPagamento);

                var item = await ItemPedidoService.NewItem(novoPedido, IdProdutoPedido, IdTabelaPreco, 0, 0);

                // The quantity is applied to the item before the item is added to the order and
                // the order is saved.
                await ItemPedidoService.AlteraQuantidadeItem(item, Quantidade, novoPedido);

                await ItemPedidoService.AddItemPedido(novoPedido, item);

                await PedidoService.SavePedido(novoPedido, null, true);
            }

            await CyleRa.Components.Alert.DisplayAlert("Concluído", "Concluído!", "OK");
        }

        /// <summary>
        /// The layout has one frame for client creation and a second frame with a four-row,
        /// three-column grid for orders. Each picker loads its items from a new DB context.
        /// BindItemKey writes the selected item's Id into the matching string property, two-way.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Title = "Debug";

            this.Content = new StackLayout
            {
                Children = {
                    new Frame
                    {
                        Content = new StackLayout
                        {
                            Children = {
                                new Entry
                                {
                                    Placeholder = "Número de Clientes",
                                    Keyboard = Keyboard.Numeric
                                }.Bind(this, (c) => c.NumeroClientes),
                                new Button
                                {
                                    Text = "Criar Cadastros"
                                }.SetTapCommand(CriarCliente, true)
                            }
                        }
                    },
                    new Frame
                    {
                        Content = new Grid
                        {
                            Children = {
                                new Entry
                                {
                                    Placeholder = "Número de Pedidos",
                                    Keyboard = Keyboard.Numeric
                                }
                                .Bind(this, (c) => c.NumeroPedidos)
                                .Row(0).Column(0).ColumnSpan(3), //L1 C1-3
                                new PickerTyped<TipoPedidoModel>
                                {
                                    Title = "Tipo do pedido"
                                }.SetItemsSource(() => NewDBContext().TipoPedido.QueryLista().ToObservableCollectionAsync())
                                .SetItemDysplay((i) => i.Descricao)
                                .BindItemKey((i) => i.Id, this, (c) => c.IdTipoPedido, BindingMode.TwoWay)
                                .Row(1).Column(0), //L2 C1
                                new Entry
                                {
                                    Placeholder = "Cliente",
                                    Keyboard = Keyboard.Numeric
                                }
                                .Bind(this, (c) => c.IdClientePedido)
                                .Row(1).Column(1),
                                new PickerTyped<CondicaoPagamentoModel>
                                {
                                    Title = "Condição de Pagamento"
                                }.SetItemsSource(() => NewDBContext().CondicaoPagamento.QueryLista().ToObservableCollectionAsync())
                                .SetItemDysplay((i) => i.Descricao)
                                .BindItemKey((i) => i.Id, this, (c) => c.IdCondicaoPagamento, BindingMode.TwoWay)
                                .Row(1).Column(2),
                                new Entry
                                {
                                    Placeholder = "Produto",
                                    Keyboard = Keyboard.Numeric
                                }
                                .Bind(this, (c) => c.IdProdutoPedido)
                                .Row(2).Column(0), //L3 C1
                                new PickerTyped<TabelaPrecoModel>
                                {
                                    Title = "Tabela de Preço"
                                }
                                .SetFontSize(14)
                                .SetItemsSource(() => NewDBContext().TabelaPreco.QueryLista().ToObservableCollectionAsync())
                                .SetItemDysplay((pPreco) => pPreco.Descricao)
                                .BindItemKey((i) => i.Id, this, (c) => c.IdTabelaPreco, BindingMode.TwoWay)
                                .Row(2).Column(1), //L3 C2
                                new Entry
                                {
                                    Placeholder = "Quantidade",
                                    Keyboard = Keyboard.Numeric
                                }
                                .Bind(this, (c) => c.Quantidade)
                                .Row(2).Column(2), //L3 C3
                                new Button
                                {
                                    Text = "Criar Pedidos"
                                }
                                .SetTapCommand(CriarPedidos, true)
                                .Row(3).Column(0).ColumnSpan(3), //L4 C1-3
                            }
                        }
                    }
                }
            };
        }
    }
}
