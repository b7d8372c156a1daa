namespace TaldaNo.Pedidos.Enums
{
    /// <summary>How the "Produto por Data" list shows a client's past orders: grouped by order date or by product.</summary>
    public enum SelecaoProdutoPorDataEnum { PorData, PorProduto }
}
