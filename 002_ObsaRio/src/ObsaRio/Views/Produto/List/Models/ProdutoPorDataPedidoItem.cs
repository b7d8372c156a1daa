/*
 * Holds one product line of an order for a list view and raises change notifications through the
 * inherited OnPropertyChanged when a setter receives a different value. Each backing field starts
 * at an empty string, false or zero. Each setter returns early on an equal value, so listeners
 * hear only real changes. The two totals at the end are computed on every read, so the setters of
 * their inputs also announce the totals' names.
 */
using JaldaTo;
using JaldaTo.Reflection;
using System;
using System.Collections.Generic;

namespace ObsaRio.Views.Produto.List.Models
{
    public class ProdutoPorDataPedidoItem : NotifyPropertyChanged<ProdutoPorDataPedidoItem>
    {
        /// <summary>
        /// A plain field, not a property, so assigning it raises no notification.
        /// </summary>
        public bool Ativo;

        string _Id = "";
        public string Id
        {
            get { return _Id; }
            set
            {
                // string.Equals is null-safe and ordinal, so setting null over the initial empty
                // string counts as a change and notifies.
                if (string.Equals(_Id, value)) return;

                _Id = value;

                OnPropertyChanged(nameof(Id));
            }
        }

        bool _Selecionado = false;
        public bool Selecionado
        {
            get { return _Selecionado; }
            set
            {
                if (_Selecionado == value) return;

                _Selecionado = value;

                OnPropertyChanged(nameof(Selecionado));
            }
        }

        string _Id_Produto = "";
        public string Id_Produto
        {
            get { return _Id_Produto; }
            set
            {
                if (string.Equals(_Id_Produto, value)) return;

                _Id_Produto = value;

                OnPropertyChanged(nameof(Id_Produto));
            }
        }

        string _Id_TabelaPreco = "";
        public string Id_TabelaPreco
        {
            get { return _Id_TabelaPreco; }
            set
            {
                if (string.Equals(_Id_TabelaPreco, value)) return;

                _Id_TabelaPreco = value;

                OnPropertyChanged(nameof(Id_TabelaPreco));
            }
        }

        string _Descricao = "";
        public string Descricao
        {
            get { return _Descricao; }
            set
            {
                if (string.Equals(_Descricao, value)) return;

                _Descricao = value;

                OnPropertyChanged(nameof(Descricao));
            }
        }

        string _Embalagem = "";
        public string Embalagem
        {
            get { return _Embalagem; }
            set
            {
                if (string.Equals(_Embalagem, value)) return;

                _Embalagem = value;

                OnPropertyChanged(nameof(Embalagem));
            }
        }

        decimal _Quantidade = 0;
        public decimal Quantidade
        {
            get { return _Quantidade; }
            set
            {
                // Decimal equality ignores scale, so assigning 1.0 over 1.00 counts as no change,
                // and the stored scale stays as it was.
                if (decimal.Equals(_Quantidade, value)) return;

                _Quantidade = value;

                // The computed totals have no setters of their own, so a quantity change must
                // announce both here, or bound views would keep showing stale totals.
                OnPropertyChanged(nameof(ValorTotalBrutoSemImpostos));
                OnPropertyChanged(nameof(ValorTotalLiquidoSemImpostos));
                OnPropertyChanged(nameof(Quantidade));
            }
        }

        decimal _ValorUnitario = 0;
        public decimal ValorUnitario
        {
            get { return _ValorUnitario; }
            set
            {
                if (decimal.Equals(_ValorUnitario, value)) return;

                _ValorUnitario = value;

                OnPropertyChanged(nameof(ValorTotalBrutoSemImpostos));
                OnPropertyChanged(nameof(ValorTotalLiquidoSemImpostos));
                OnPropertyChanged(nameof(ValorUnitario));
            }
        }

        decimal _Ipi = 0;
        public decimal Ipi
        {
            get { return _Ipi; }
            set
            {
                if (decimal.Equals(_Ipi, value)) return;

                _Ipi = value;

                // Ipi is not part of either computed total, so only its own name is announced.
                OnPropertyChanged(nameof(Ipi));
            }
        }

        decimal _ST = 0;
        public decimal ST
        {
            get { return _ST; }
            set
            {
                if (decimal.Equals(_ST, value)) return;

                _ST = value;

                OnPropertyChanged(nameof(ST));
            }
        }

        decimal _DescontoAcrescimo = 0;
        public decimal DescontoAcrescimo
        {
            get { return _DescontoAcrescimo; }
            set
            {
                if (decimal.Equals(_DescontoAcrescimo, value)) return;

                _DescontoAcrescimo = value;

                // Only the net total reads this value and the gross total does not, so only the
                // net total is announced.
                OnPropertyChanged(nameof(ValorTotalLiquidoSemImpostos));
                OnPropertyChanged(nameof(DescontoAcrescimo));
            }
        }

        /// <summary>
        /// Stored on its own, apart from ValorTotalLiquidoSemImpostos; nothing here derives or
        /// updates it from the other fields.
        /// </summary>
        decimal _ValorTotalLiquido = 0;
        public decimal ValorTotalLiquido
        {
            get { return _ValorTotalLiquido; }
            set
            {
                if (decimal.Equals(_ValorTotalLiquido, value)) return;

                _ValorTotalLiquido = value;

                OnPropertyChanged(nameof(ValorTotalLiquido));
            }
        }

        /// <summary>
        /// Recomputed on every read; Quantidade passes through OrValue(1) before it is multiplied
        /// by the unit price.
        /// </summary>
        public decimal ValorTotalBrutoSemImpostos => Quantidade.OrValue(1) * ValorUnitario;

        /// <summary>
        /// A negative DescontoAcrescimo lowers the net total and a positive one raises it: a gross
        /// of 20 with -3 gives 17, and with 5 gives 25.
        /// </summary>
        public decimal ValorTotalLiquidoSemImpostos => ValorTotalBrutoSemImpostos + DescontoAcrescimo;



    }
}
