/*
 * Represents one line of a sales order: identifiers, quantity, unit price, a discount-or-surcharge
 * amount, tax objects, a price-table reference and its variation breakdown. Setters store a value
 * only when it differs and then raise change notifications. Quantidade, ValorUnitario and
 * DescontoAcrescimo also announce the computed gross and net values that depend on them, so bound
 * views refresh those read-only figures. The computed values and the navigation properties carry
 * JsonIgnore, so JSON holds only the stored inputs, and navigation properties can be assigned only
 * from this class or a derived one.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using JaldaTo;
using JaldaTo.Reflection;
using TaldaNo.Produtos;

namespace TaldaNo.Pedidos
{
    public class PedidoFVItemModel : NotifyPropertyChanged<PedidoFVItemModel>
    {
        public string Id
        {
            get { return this._Id; }
            set
            {
                if( string.Equals( this._Id, value, StringComparison.Ordinal ) ) return;
        
                this._Id = value;
                this.OnPropertyChanged( nameof( this.Id ) );
            }
        }

        public string Id_Produto
        {
            get { return this._Id_Produto; }
            set
            {
                if( string.Equals( this._Id_Produto, value, StringComparison.Ordinal ) ) return;
        
                this._Id_Produto = value;
                this.OnPropertyChanged( nameof( this.Id_Produto ) );
            }
        }

        public string Id_Estoque
        {
            get { return this._Id_Estoque; }
            set
            {
                if( string.Equals( this._Id_Estoque, value, StringComparison.Ordinal ) ) return;
        
                this._Id_Estoque = value;
                this.OnPropertyChanged( nameof( this.Id_Estoque ) );
            }
        }

        public string Id_Variacao
        {
            get { return this._Id_Variacao; }
            set
            {
                if( string.Equals( this._Id_Variacao, value, StringComparison.Ordinal ) ) return;
        
                this._Id_Variacao = value;
                this.OnPropertyChanged( nameof( this.Id_Variacao ) );
            }
        }

        /// <summary>
        /// Quantidade feeds all three computed values below, so its setter announces each of them
        /// as well as itself; a new property derived from the quantity must be added to this list
        /// or listeners will show stale numbers.
        /// </summary>
        public decimal Quantidade
        {
            get { return this._Quantidade; }
            set
            {
                if( decimal.Equals( this._Quantidade, value ) ) return;
        
                this._Quantidade = value;

                // Computed values are announced before Quantidade itself, but the field is already
                // stored, so any handler reading them here sees the new results.
                this.OnPropertyChanged( nameof( this.ValorTotalBrutoSemImpostos ) );
                this.OnPropertyChanged( nameof( this.ValorTotalLiquidoSemImpostos ) );
                this.OnPropertyChanged( nameof( this.ValorUnitarioLiquidoSemImpostos ) );
                this.OnPropertyChanged( nameof( this.Quantidade ) );
            }
        }

        public decimal QuantidadeFaturada
        {
            get { return this._QuantidadeFaturada; }
            set
            {
                if( decimal.Equals( this._QuantidadeFaturada, value ) ) return;
        
                this._QuantidadeFaturada = value;
                this.OnPropertyChanged( nameof( this.QuantidadeFaturada ) );
            }
        }

        /// <summary>
        /// Like Quantidade, the unit price enters the gross total and hence both net values, so all
        /// three are notified.
        /// </summary>
        public decimal ValorUnitario
        {
            get { return this._ValorUnitario; }
            set
            {
                if( decimal.Equals( this._ValorUnitario, value ) ) return;
        
                this._ValorUnitario = value;

                this.OnPropertyChanged( nameof( this.ValorTotalBrutoSemImpostos ) );
                this.OnPropertyChanged( nameof( this.ValorTotalLiquidoSemImpostos ) );
                this.OnPropertyChanged( nameof( this.ValorUnitarioLiquidoSemImpostos ) );
                this.OnPropertyChanged( nameof( this.ValorUnitario ) );
            }
        }

        /// <summary>
        /// Static Equals falls back to reference identity unless the type overrides Equals, so
        /// assigning a different object with the same figures still notifies.
        /// </summary>
        public virtual IpiImposto Ipi
        {
            get { return this._Ipi; }
            set
            {
                if( Equals( this._Ipi, value ) ) return;
        
                this._Ipi = value;
                this.OnPropertyChanged( nameof( this.Ipi ) );
            }
        }

        public virtual StImposto ST
        {
            get { return this._ST; }
            set
            {
                if( Equals( this._ST, value ) ) return;
        
                this._ST = value;
                this.OnPropertyChanged( nameof( this.ST ) );
            }
        }

        /// <summary>
        /// ValorTotalLiquido is a stored figure, separate from ValorTotalLiquidoSemImpostos: no
        /// setter here updates or announces it, so it changes only when assigned directly.
        /// </summary>
        public decimal ValorTotalLiquido
        {
            get { return this._ValorTotalLiquido; }
            set
            {
                if( decimal.Equals( this._ValorTotalLiquido, value ) ) return;
        
                this._ValorTotalLiquido = value;
                this.OnPropertyChanged( nameof( this.ValorTotalLiquido ) );
            }
        }

        /// <summary>
        /// It is added to the gross total, so a discount is a negative amount and a surcharge a
        /// positive one. The gross total does not depend on it, which is why only the two net
        /// values are announced.
        /// </summary>
        public decimal DescontoAcrescimo
        {
            get { return this._DescontoAcrescimo; }
            set
            {
                if( decimal.Equals( this._DescontoAcrescimo, value ) ) return;
        
                this._DescontoAcrescimo = value;

                this.OnPropertyChanged( nameof( this.ValorTotalLiquidoSemImpostos ) );
                this.OnPropertyChanged( nameof( this.ValorUnitarioLiquidoSemImpostos ) );
                this.OnPropertyChanged( nameof( this.DescontoAcrescimo ) );
            }
        }

        /// <summary>
        /// Starts as an empty PedidoFVItemTabelaPreco rather than null, so callers can read its
        /// members without a null check unless null is assigned.
        /// </summary>
        public virtual PedidoFVItemTabelaPreco TabelaPreco
        {
            get { return this._TabelaPreco; }
            set
            {
                if( Equals( this._TabelaPreco, value ) ) return;
        
                this._TabelaPreco = value;
                this.OnPropertyChanged( nameof( this.TabelaPreco ) );
            }
        }

        /// <summary>
        /// Starts as an empty collection; replacing the whole collection notifies Variacoes, but
        /// adding or removing entries raises only the collection's own CollectionChanged, not this
        /// property's notification.
        /// </summary>
        public virtual ObservableCollection<PedidoFVItemVariacaoModel> Variacoes
        {
            get { return this._Variacoes; }
            set
            {
                if( Equals( this._Variacoes, value ) ) return;
        
                this._Variacoes = value;
                this.OnPropertyChanged( nameof( this.Variacoes ) );
            }
        }

        // Campos espelhados (calculados)                    
        [JsonIgnore] public decimal ValorTotalBrutoSemImpostos => ( this.Quantidade.OrValue( 1 ) * this.ValorUnitario );                                                                                
        /// <summary>
        /// The net total before taxes is gross plus DescontoAcrescimo; for example, a gross of
        /// 30.00 with DescontoAcrescimo -5.00 gives 25.00.
        /// </summary>
        [JsonIgnore] public decimal ValorTotalLiquidoSemImpostos => ( this.ValorTotalBrutoSemImpostos + this.DescontoAcrescimo );        
        /// <summary>
        /// Divides the net total by the same OrValue(1) quantity used for the gross, so the net
        /// unit price comes from the same quantity as the totals it is derived from.
        /// </summary>
        [JsonIgnore] public decimal ValorUnitarioLiquidoSemImpostos => ( this.ValorTotalLiquidoSemImpostos / this.Quantidade.OrValue( 1 ) );
        /// <summary>
        /// Excluded from JSON, so the owning order's id is not written with the item, and a
        /// deserialized item keeps the empty-string default here.
        /// </summary>
        [JsonIgnore] public string Id_Pedido
        {
            get { return this._Id_Pedido; }
            set
            {
                if( string.Equals( this._Id_Pedido, value, StringComparison.Ordinal ) ) return;
        
                this._Id_Pedido = value;
                this.OnPropertyChanged( nameof( this.Id_Pedido ) );
            }
        }

        /// <summary>
        /// Navigation objects have protected setters and JsonIgnore: outside code can read but not
        /// assign them, and they are never written to JSON, so only the Id_ fields carry the links.
        /// </summary>
        [JsonIgnore]
        public virtual ProdutoModel Id_ProdutoNavigation
        {
            get { return this._Id_ProdutoNavigation; }
            protected set
            {
                if( Equals( this._Id_ProdutoNavigation, value ) ) return;
        
                this._Id_ProdutoNavigation = value;
                this.OnPropertyChanged( nameof( this.Id_ProdutoNavigation ) );
            }
        }

        [JsonIgnore]
        public virtual PedidoFVModel Id_PedidoNavigation
        {
            get { return this._Id_PedidoNavigation; }
            protected set
            {
                if( Equals( this._Id_PedidoNavigation, value ) ) return;
        
                this._Id_PedidoNavigation = value;
                this.OnPropertyChanged( nameof( this.Id_PedidoNavigation ) );
            }
        }

        [JsonIgnore]
        public virtual EstoqueModel Id_EstoqueNavigation
        {
            get { return this._Id_EstoqueNavigation; }
            protected set
            {
                if( Equals( this._Id_EstoqueNavigation, value ) ) return;
        
                this._Id_EstoqueNavigation = value;
                this.OnPropertyChanged( nameof( this.Id_EstoqueNavigation ) );
            }
        }

        [JsonIgnore]
        public virtual ProdutoVariacaoModel Id_VariacaoNavigation
        {
            get { return this._Id_VariacaoNavigation; }
            protected set
            {
                if( Equals( this._Id_VariacaoNavigation, value ) ) return;
        
                this._Id_VariacaoNavigation = value;
                this.OnPropertyChanged( nameof( this.Id_VariacaoNavigation ) );
            }
        }

        /// <summary>
        /// Ids, Ipi, ST and the navigation references start null; only TabelaPreco, Variacoes and
        /// Id_Pedido get non-null initial values.
        /// </summary>
        private string _Id;
        private string _Id_Produto;
        private string _Id_Estoque;
        private string _Id_Variacao;
        private decimal _Quantidade;
        private decimal _QuantidadeFaturada;
        private decimal _ValorUnitario;
        private IpiImposto _Ipi;
        private StImposto _ST;
        private decimal _ValorTotalLiquido;
        private decimal _DescontoAcrescimo;
        private ProdutoModel _Id_ProdutoNavigation;
        private PedidoFVModel _Id_PedidoNavigation;
        private EstoqueModel _Id_EstoqueNavigation;
        private ProdutoVariacaoModel _Id_VariacaoNavigation;
        private PedidoFVItemTabelaPreco _TabelaPreco = new PedidoFVItemTabelaPreco();
        private ObservableCollection<PedidoFVItemVariacaoModel> _Variacoes = new ObservableCollection<PedidoFVItemVariacaoModel>();
        private string _Id_Pedido = "";
    }
}
