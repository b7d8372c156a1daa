/*
 * Holds an order type's description and flags as bindable properties whose setters go through
 * SetProperty of the NotifyPropertyChanged base. The IModelo members Id, Ativo and DateUpdated let
 * it be handled like the other synchronised entities.
 */
using System;
using JaldaTo.Reflection;

namespace TaldaNo.Pedidos
{
    /// <summary>Order type: bonus (no payment), quotation, and whether it moves the flex balance.</summary>
    public class TipoPedidoModel : NotifyPropertyChanged<TipoPedidoModel>, IModelo
    {
        /// <summary>
        /// Id and Descricao start as empty strings rather than null.
        /// </summary>
        private string _Id = "", _Descricao = "";
        /// <summary>
        /// Ativo starts true, so a newly built type counts as active, and the other three flags
        /// start false.
        /// </summary>
        private bool _Bonificacao, _Orcamento, _NaoCalculaFlex, _Ativo = true;
        private DateTime? _DateUpdated;

        public string Id { get => _Id; set => SetProperty(ref _Id, value); }
        public string Descricao { get => _Descricao; set => SetProperty(ref _Descricao, value); }
        public bool Bonificacao { get => _Bonificacao; set => SetProperty(ref _Bonificacao, value); }
        public bool Orcamento { get => _Orcamento; set => SetProperty(ref _Orcamento, value); }
        public bool NaoCalculaFlex { get => _NaoCalculaFlex; set => SetProperty(ref _NaoCalculaFlex, value); }
        public bool Ativo { get => _Ativo; set => SetProperty(ref _Ativo, value); }
        public DateTime? DateUpdated { get => _DateUpdated; set => SetProperty(ref _DateUpdated, value); }
    }
}
