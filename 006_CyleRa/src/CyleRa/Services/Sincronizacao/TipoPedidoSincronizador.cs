using TaldaNo.Pedidos;
using System;

namespace CyleRa.Services.Sincronizacao
{
    /// <summary>
    /// Syncs order types from "mobile/tipo-pedido", using the base synchronizer's fetch and storage
    /// without changes.
    /// </summary>
    public class TipoPedidoSincronizador : SincronizadorIntegradorBase<TipoPedidoModel>
    {
        public override string FriendlyName { get; set; } = "Tipos de Pedido";

        public TipoPedidoSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/tipo-pedido")
        {

        }

    }
}
