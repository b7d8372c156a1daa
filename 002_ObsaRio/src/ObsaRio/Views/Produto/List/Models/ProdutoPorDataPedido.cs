/*
 * Groups product items under one order date, with an identifier for the group.
 */
using System.Collections.Generic;

namespace ObsaRio.Views.Produto.List.Models
{
    public class ProdutoPorDataPedido
    {
        public string Id;
        public string dataPedido;

        public List<ProdutoPorDataPedidoItem> produtoPorDataItems;

    }
}
