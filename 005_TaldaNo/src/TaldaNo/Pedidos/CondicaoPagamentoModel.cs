/*
 * Holds one payment condition as a change-notifying model. Every setter compares the new value
 * with its backing field and returns early when they match, so the base class's OnPropertyChanged,
 * given the property's name, is raised only on a real change. A new instance starts with empty
 * strings for Id and Descricao, zero ValorMinimo, null DateUpdated and IndiceReajustePreco, and
 * Ativo set to true.
 */
using System;
using JaldaTo.Reflection;

namespace TaldaNo.Pedidos
{
    public class CondicaoPagamentoModel : NotifyPropertyChanged<CondicaoPagamentoModel>, IModelo
    {
        public string Id
        {
            get { return this._Id; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "abc" to "ABC" counts as a
                // change and notifies.
                if( string.Equals( this._Id, value, StringComparison.Ordinal ) ) return;
        
                this._Id = value;
                this.OnPropertyChanged( nameof( this.Id ) );
            }
        }
        public string Descricao
        {
            get { return this._Descricao; }
            set
            {
                if( string.Equals( this._Descricao, value, StringComparison.Ordinal ) ) return;
        
                this._Descricao = value;
                this.OnPropertyChanged( nameof( this.Descricao ) );
            }
        }
        public decimal ValorMinimo
        {
            get { return this._ValorMinimo; }
            set
            {
                if( decimal.Equals( this._ValorMinimo, value ) ) return;
        
                this._ValorMinimo = value;
                this.OnPropertyChanged( nameof( this.ValorMinimo ) );
            }
        }
        public DateTime? DateUpdated
        {
            get { return _DateUpdated; }
            set
            {
                // Nullable.Equals treats two nulls as equal, so setting null over null raises
                // nothing, while going from null to a date or back does notify.
                if( Nullable.Equals( this._DateUpdated, value ) ) return;
        
                this._DateUpdated = value;
                this.OnPropertyChanged( nameof( this.DateUpdated ) );
            }
        }
        public bool PagamentoAvista
        {
            get { return this._PagamentoAvista; }
            set
            {
                if( this._PagamentoAvista == value ) return;
        
                this._PagamentoAvista = value;
                this.OnPropertyChanged( nameof( this.PagamentoAvista ) );
            }
        }

        public bool Ativo
        {
            get { return this._Ativo; }
            set
            {
                if( this._Ativo == value ) return;
        
                this._Ativo = value;
                this.OnPropertyChanged( nameof( this.Ativo ) );
            }
        }

        public decimal? IndiceReajustePreco
        {
            get { return _IndiceReajustePreco; }
            set
            {
                if( Nullable.Equals( this._IndiceReajustePreco, value ) ) return;
        
                this._IndiceReajustePreco = value;
                this.OnPropertyChanged( nameof( this.IndiceReajustePreco ) );
            }
        }

        /// <summary>
        /// Strings start empty rather than null, so readers get "" until a value is set; assigning
        /// null later is still accepted and notifies.
        /// </summary>
        private string _Id = "";
        private string _Descricao = "";
        private decimal _ValorMinimo;
        private DateTime? _DateUpdated;
        private bool _PagamentoAvista;
        /// <summary>
        /// Defaults to true, so a newly built condition is active unless set otherwise.
        /// </summary>
        private bool _Ativo = true;
        private decimal? _IndiceReajustePreco;
    }
}
