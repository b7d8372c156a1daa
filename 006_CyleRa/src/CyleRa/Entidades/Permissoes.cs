namespace CyleRa.Entidades
{
    /// <summary>Permission ids (PermissaoApiModel.Id) that the app checks for the logged-in user.</summary>
    public static class Permissoes
    {
        /// <summary>Opens an order for a client from the client list ("Alterar Operação").</summary>
        public const string PedidoAlterarOperacaoUsuario = "PEDIDO_ALTERAR_OPERACAO_USUARIO";
    }
}
