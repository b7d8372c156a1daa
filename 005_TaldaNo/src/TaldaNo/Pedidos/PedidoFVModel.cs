/*
 * Holds one sales order as a bindable model: every stored property's setter goes through
 * SetProperty of the NotifyPropertyChanged base, and Id, Ativo and DateUpdated satisfy IModelo.
 * The order points to its client, type, payment condition, user, representative and delivery
 * address by string keys, and five of these also have navigation objects that are kept out of
 * JSON. CalculaValorTotal derives the total from Itens without writing it into ValorTotal. It
 * rounds with Math.Round's default to-even rule, so a sum of 10.125 gives 10.12 and 10.135 gives
 * 10.14.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Serialization;
using JaldaTo.Reflection;
using JaldaTo.TipoFreteNFe;
using TaldaNo.Enderecos;
using TaldaNo.Pessoas;

namespace TaldaNo.Pedidos
{
    /// <summary>A sales order ("pedido de força de vendas"); its Id exists from creation on.</summary>
    public class PedidoFVModel : NotifyPropertyChanged<PedidoFVModel>, IModelo
    {
        /// <summary>
        /// Guid.ToString() with no format gives the 36-character lowercase hyphenated form, and
        /// each new instance gets a different one, so two orders built offline do not share a key.
        /// </summary>
        private string _Id = Guid.NewGuid().ToString();
        /// <summary>
        /// The key fields and CodigoInterno start as null, while both observation texts start as
        /// empty strings, so on a new order only the observations can be read without a null check.
        /// </summary>
        private string _CodigoInterno, _Id_Cliente, _Id_TipoPedido, _Id_CondicaoPagamento, _Id_Usuario, _Id_Representante,
            _Id_EnderecoEntrega, _ObservacaoPedido = "", _ObservacaoEntrega = "";
        /// <summary>
        /// Only Ativo starts true; PedidoPendente, Bonificacao and Marcado start false.
        /// </summary>
        private bool _PedidoPendente, _Bonificacao, _Ativo = true, _Marcado;
        /// <summary>
        /// Uses the device's local clock (DateTime.Now, not UTC) at construction.
        /// </summary>
        private DateTime _DateCreated = DateTime.Now;
        private DateTime? _DateUpdated;
        /// <summary>
        /// The three decimals start at 0, and ValorTotal stays 0 until a caller assigns it, for
        /// example with the result of CalculaValorTotal.
        /// </summary>
        private decimal _ValorTotal, _Latitude, _Longitude;
        private TipoFreteEnum _TipoFrete;
        /// <summary>
        /// A new order gets its own StatusPedido, whose Status is the enum's first value, EMABERTO
        /// (0).
        /// </summary>
        private StatusPedido _StatusPedido = new StatusPedido();
        /// <summary>
        /// Starts empty rather than null, but the public setter accepts null, in which case
        /// CalculaValorTotal returns 0 instead of throwing.
        /// </summary>
        private ObservableCollection<PedidoFVItemModel> _Itens = new ObservableCollection<PedidoFVItemModel>();
        private ClienteModel _Id_ClienteNavigation;
        private TipoPedidoModel _Id_TipoPedidoNavigation;
        private CondicaoPagamentoModel _Id_CondicaoPagamentoNavigation;
        private ClienteEnderecoModel _Id_EnderecoEntregaNavigation;
        private UsuarioModel _Id_UsuarioNavigation;

        public string Id { get => _Id; set => SetProperty(ref _Id, value); }
        /// <summary>The code shown to the person while the order is pending (the server's Id comes after sending).</summary>
        public string CodigoInterno { get => _CodigoInterno; set => SetProperty(ref _CodigoInterno, value); }
        public string Id_Cliente { get => _Id_Cliente; set => SetProperty(ref _Id_Cliente, value); }
        public string Id_TipoPedido { get => _Id_TipoPedido; set => SetProperty(ref _Id_TipoPedido, value); }
        public string Id_CondicaoPagamento { get => _Id_CondicaoPagamento; set => SetProperty(ref _Id_CondicaoPagamento, value); }
        public string Id_Usuario { get => _Id_Usuario; set => SetProperty(ref _Id_Usuario, value); }
        public string Id_Representante { get => _Id_Representante; set => SetProperty(ref _Id_Representante, value); }
        public string Id_EnderecoEntrega { get => _Id_EnderecoEntrega; set => SetProperty(ref _Id_EnderecoEntrega, value); }
        public string ObservacaoPedido { get => _ObservacaoPedido; set => SetProperty(ref _ObservacaoPedido, value); }
        public string ObservacaoEntrega { get => _ObservacaoEntrega; set => SetProperty(ref _ObservacaoEntrega, value); }
        /// <summary>True while the order exists only on the phone (not yet sent).</summary>
        public bool PedidoPendente { get => _PedidoPendente; set => SetProperty(ref _PedidoPendente, value); }
        /// <summary>Bonus order: no payment condition is required.</summary>
        public bool Bonificacao { get => _Bonificacao; set => SetProperty(ref _Bonificacao, value); }
        public bool Ativo { get => _Ativo; set => SetProperty(ref _Ativo, value); }
        public DateTime DateCreated { get => _DateCreated; set => SetProperty(ref _DateCreated, value); }
        public DateTime? DateUpdated { get => _DateUpdated; set => SetProperty(ref _DateUpdated, value); }
        public decimal ValorTotal { get => _ValorTotal; set => SetProperty(ref _ValorTotal, value); }
        public decimal Latitude { get => _Latitude; set => SetProperty(ref _Latitude, value); }
        public decimal Longitude { get => _Longitude; set => SetProperty(ref _Longitude, value); }
        public TipoFreteEnum TipoFrete { get => _TipoFrete; set => SetProperty(ref _TipoFrete, value); }
        public virtual StatusPedido StatusPedido { get => _StatusPedido; set => SetProperty(ref _StatusPedido, value); }
        public virtual ObservableCollection<PedidoFVItemModel> Itens { get => _Itens; set => SetProperty(ref _Itens, value); }

        /// <summary>Selected in the pending list for sending (not stored).</summary>
        [JsonIgnore] public bool Marcado { get => _Marcado; set => SetProperty(ref _Marcado, value); }

        /// <summary>
        /// JsonIgnore keeps these navigation objects out of System.Text.Json output, and their
        /// setters are protected, so outside code sets only the Id_ string keys.
        /// </summary>
        [JsonIgnore] public virtual ClienteModel Id_ClienteNavigation { get => _Id_ClienteNavigation; protected set => SetProperty(ref _Id_ClienteNavigation, value); }
        [JsonIgnore] public virtual TipoPedidoModel Id_TipoPedidoNavigation { get => _Id_TipoPedidoNavigation; protected set => SetProperty(ref _Id_TipoPedidoNavigation, value); }
        [JsonIgnore] public virtual CondicaoPagamentoModel Id_CondicaoPagamentoNavigation { get => _Id_CondicaoPagamentoNavigation; protected set => SetProperty(ref _Id_CondicaoPagamentoNavigation, value); }
        [JsonIgnore] public virtual ClienteEnderecoModel Id_EnderecoEntregaNavigation { get => _Id_EnderecoEntregaNavigation; protected set => SetProperty(ref _Id_EnderecoEntregaNavigation, value); }
        [JsonIgnore] public virtual UsuarioModel Id_UsuarioNavigation { get => _Id_UsuarioNavigation; protected set => SetProperty(ref _Id_UsuarioNavigation, value); }

        /// <summary>The order total: the sum of the items' net totals (taxes included), rounded to cents.</summary>
        public decimal CalculaValorTotal() => Math.Round(Itens?.Sum(i => i.ValorTotalLiquido) ?? 0m, 2);
    }
}
