/*
 * Models the tax figures of an order item: a rate, a base and an amount, each stored with the same
 * change-only notification used by the other models. IpiImposto inherits these unchanged, and
 * StImposto adds static helpers that turn an ST amount and a total into a percentage rate.
 */
using System;
using JaldaTo.Reflection;

namespace TaldaNo.Pedidos
{
    public class ImpostoBaseProduto : NotifyPropertyChanged<ImpostoBaseProduto>
    {
        public decimal Aliquota
        {
            get { return this._Aliquota; }
            set
            {
                if( decimal.Equals( this._Aliquota, value ) ) return;

                this._Aliquota = value;
                this.OnPropertyChanged( nameof( this.Aliquota ) );
            }
        }

        public virtual decimal Base
        {
            get { return this._Base; }
            set
            {
                if( decimal.Equals( this._Base, value ) ) return;
        
                this._Base = value;
                this.OnPropertyChanged( nameof( this.Base ) );
            }
        }

        public virtual decimal Valor
        {
            get { return this._Valor; }
            set
            {
                if( decimal.Equals( this._Valor, value ) ) return;
        
                this._Valor = value;
                this.OnPropertyChanged( nameof( this.Valor ) );
            }
        }

        private decimal _Aliquota;
        private decimal _Base;
        private decimal _Valor;
    }

    public class IpiImposto : ImpostoBaseProduto
    {
    }

    public class StImposto : ImpostoBaseProduto
    {
        /// <summary>
        /// Converts both doubles to nullable decimals, with null staying null, and reuses the
        /// decimal overload; a NaN or infinite double cannot be converted to decimal and throws
        /// OverflowException.
        /// </summary>
        public static decimal ApuraAliquota( double? pValorSt,
                                             double? pValorTotal )
        {
            decimal? aValorSt = (decimal?)pValorSt;
            decimal? aValorTotal = (decimal?)pValorTotal;

            return ApuraAliquota( aValorSt, aValorTotal );
        }

        public static decimal ApuraAliquota( decimal? pValorSt,
                                             decimal? pValorTotal )
        {
            int aCemPorcento = 100;
            // The lifted comparison is false for a null total, so a null, zero or negative total
            // returns 0 without dividing. Example: ST 15 and total 200 give 15 / 200 = 0.075,
            // times 100 = 7.5, returned as 7.50; a null ST with a positive total divides to null
            // and GetValueOrDefault yields 0.
            if( pValorTotal > 0 )
            {
                decimal? aValorAliquota =  pValorSt / pValorTotal;
                decimal? aAliquota = aCemPorcento * aValorAliquota ;

                return Math.Round( aAliquota.GetValueOrDefault(), 2 );
            }

            return 0;
        }
    }
}
