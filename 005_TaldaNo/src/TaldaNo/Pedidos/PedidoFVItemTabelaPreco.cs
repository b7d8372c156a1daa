/*
 * Records which price table, and which product price within it, an order item used, plus the price
 * value itself, raising change notifications only when a value actually changes. The two links are
 * stored as ids for JSON, while the matching navigation objects are ignored by serialization and
 * can be set only from this class or a subclass.
 */
using System;
using System.Text.Json.Serialization;
using JaldaTo.Reflection;
using TaldaNo.Produtos;

namespace TaldaNo.Pedidos
{
    public class PedidoFVItemTabelaPreco : NotifyPropertyChanged<PedidoFVItemTabelaPreco>
    {
        /// <summary>
        /// Id fields start null, unlike models here that default to empty strings; with ordinal
        /// comparison, going from null to "" counts as a change and notifies.
        /// </summary>
        public string Id_TabelaPreco
        {
            get { return this._Id_TabelaPreco; }
            set
            {
                if( string.Equals( this._Id_TabelaPreco, value, StringComparison.Ordinal ) ) return;
        
                this._Id_TabelaPreco = value;
                this.OnPropertyChanged( nameof( this.Id_TabelaPreco ) );
            }
        }

        public string Id_PrecoProduto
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
        /// Valor is stored separately from the linked price record; nothing here copies it from
        /// Id_PrecoProdutoNavigation, so the two can differ.
        /// </summary>
        public decimal Valor
        {
            get { return this._Valor; }
            set
            {
                if( decimal.Equals( this._Valor, value ) ) return;
        
                this._Valor = value;
                this.OnPropertyChanged( nameof( this.Valor ) );
            }
        }
        
        /// <summary>
        /// Public getter with a protected setter: code outside the type hierarchy can read the
        /// table but not assign it.
        /// </summary>
        [JsonIgnore]
        public TabelaPrecoModel Id_TabelaPrecoNavigation
        {
            get { return this._Id_TabelaPrecoNavigation; }
            protected set
            {
                if( Equals( this._Id_TabelaPrecoNavigation, value ) ) return;
        
                this._Id_TabelaPrecoNavigation = value;
                this.OnPropertyChanged( nameof( this.Id_TabelaPrecoNavigation ) );
            }
        }

        [JsonIgnore]
        public TabelaPrecoProdutoModel Id_PrecoProdutoNavigation
        {
            get { return this._Id_PrecoProdutoNavigation; }
            protected set
            {
                if( Equals( this._Id_PrecoProdutoNavigation, value ) ) return;
        
                this._Id_PrecoProdutoNavigation = value;
                this.OnPropertyChanged( nameof( this.Id_PrecoProdutoNavigation ) );
            }
        }

        private string _Id_TabelaPreco;
        private string _Id_PrecoProduto;
        private decimal _Valor;
        private TabelaPrecoModel _Id_TabelaPrecoNavigation;
        private TabelaPrecoProdutoModel _Id_PrecoProdutoNavigation;
    }
}
