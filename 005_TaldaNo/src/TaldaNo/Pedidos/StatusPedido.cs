using JaldaTo.Reflection;

namespace TaldaNo.Pedidos
{
    /// <summary>Order status as the company's system reports it.</summary>
    public enum PedidoFVStatusEnum { EMABERTO, FATURADO, PARCIALMENTEFATURADO, CANCELADO, SEPARACAOANDAMENTO }

    /// <summary>The order's status, stored inside the order row (owned type).</summary>
    public class StatusPedido : NotifyPropertyChanged<StatusPedido>
    {
        /// <summary>Being picked in the warehouse.</summary>
        public const PedidoFVStatusEnum SeparacaoAndamento = PedidoFVStatusEnum.SEPARACAOANDAMENTO;
        /// <summary>Partly invoiced.</summary>
        public const PedidoFVStatusEnum FaturaParcial = PedidoFVStatusEnum.PARCIALMENTEFATURADO;

        /// <summary>
        /// The field starts as EMABERTO, the first enum member and so the default, until a status
        /// is assigned.
        /// </summary>
        private PedidoFVStatusEnum _Status;
        public PedidoFVStatusEnum Status { get => _Status; set => SetProperty(ref _Status, value); }
    }
}
