/*
 * Holds the quantity an order item assigns to one product variation, linked to the item through
 * Id_PedidoItem and to the variation through Id_Variacao. Setters store only changed values and
 * notify through the base class. Id_PrecoProduto and ValorUnitario can be read and set but are
 * left out of JSON, as are the two navigation objects, so a serialized variation carries just its
 * ids and quantity.
 */
using System;
using System.Text.Json.Serialization;
using JaldaTo.Reflection;
using TaldaNo.Produtos;

namespace TaldaNo.Pedidos
{
    public class PedidoFVItemVariacaoModel : NotifyPropertyChanged<PedidoFVItemVariacaoModel>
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

        public string Id_PedidoItem
        {
            get { return this._Id_PedidoItem; }
            set
            {
                if( string.Equals( this._Id_PedidoItem, value, StringComparison.Ordinal ) ) return;
        
                this._Id_PedidoItem = value;
                this.OnPropertyChanged( nameof( this.Id_PedidoItem ) );
            }
        }

        /// <summary>
        /// Unlike the item's Quantidade, this setter announces only itself; nothing here updates
        /// the parent item's quantity or totals when a variation quantity changes.
        /// </summary>
        public decimal Quantidade
        {
            get { return this._Quantidade; }
            set
            {
                if( decimal.Equals( this._Quantidade, value ) ) return;
        
                this._Quantidade = value;
                this.OnPropertyChanged( nameof( this.Quantidade ) );
            }
        }

        /// <summary>
        /// JsonIgnore keeps this price id out of serialized output, so after deserialization it
        /// stays null until set in code.
        /// </summary>
        [JsonIgnore]
        public virtual string Id_PrecoProduto
        {
            get { return this._Id_PrecoProduto; }
            set
            {
                if( string.Equals( this._Id_PrecoProduto, value, StringComparison.Ordinal ) ) return;
        
                this._Id_PrecoProduto = value;
                this.OnPropertyChanged( nameof( this.Id_PrecoProduto ) );
            }
        }

        /// <summary>
        /// Also excluded from JSON, so a deserialized variation reports a unit price of 0 until one
        /// is assigned.
        /// </summary>
        [JsonIgnore]
        public virtual decimal ValorUnitario
        {
            get { return this._ValorUnitario; }
            set
            {
                if( decimal.Equals( this._ValorUnitario, value ) ) return;
        
                this._ValorUnitario = value;
                this.OnPropertyChanged( nameof( this.ValorUnitario ) );
            }
        }
        
        /// <summary>
        /// Back reference to the owning item. Its setter is protected, so it cannot be filled from
        /// outside the type hierarchy, and because JSON ignores it, serializing does not loop back
        /// from a variation into the item's Variacoes collection.
        /// </summary>
        [JsonIgnore]
        public virtual PedidoFVItemModel Id_PedidoItemNavigation
        {
            get { return this._Id_PedidoItemNavigation; }
            protected set
            {
                if( Equals( this._Id_PedidoItemNavigation, value ) ) return;
        
                this._Id_PedidoItemNavigation = value;
                this.OnPropertyChanged( nameof( this.Id_PedidoItemNavigation ) );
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
        /// All fields start at their defaults: null strings and references, and zero quantity and
        /// price.
        /// </summary>
        private string _Id;
        private string _Id_Variacao;
        private string _Id_PedidoItem;
        private decimal _Quantidade;
        private string _Id_PrecoProduto;
        private decimal _ValorUnitario;
        private PedidoFVItemModel _Id_PedidoItemNavigation;
        private ProdutoVariacaoModel _Id_VariacaoNavigation;
    }
}
