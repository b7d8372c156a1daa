/*
 * Synchronizes product price-table entries through the integrator base, using the
 * "mobile/preco/produto" endpoint path.
 */
using TaldaNo.Produtos;
using System;

namespace CyleRa.Services.Sincronizacao
{
    public class PrecoProdutoSincronizador : SincronizadorIntegradorBase<TabelaPrecoProdutoModel>
    {
        public override string FriendlyName { get; set; } = "Preço dos Produtos";
        public PrecoProdutoSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/preco/produto") { }
    }
}
