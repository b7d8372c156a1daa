/*
 * DBConfig supplies a fixed base database name, and GerenciadorSincronizacao takes seventeen
 * synchronizers by constructor injection and hands them to GerenciadorSincronizacaoBase as one
 * array. The array lists them in the same order as the constructor parameters. To add or remove a
 * synchronizer, change both the parameter list and the array entry.
 */
using CyleRa.Services.Sincronizacao;

namespace ObsaRio.Configuration
{
    public class DBConfig : CyleRa.DataBase.IDBConfig
    {
        /// <summary>
        /// Returns a constant, so every caller gets the same base database name.
        /// </summary>
        public string GetBaseDBName() => "Valmelor_FV";
    }

    public class GerenciadorSincronizacao : GerenciadorSincronizacaoBase
    {
        /// <summary>
        /// The DI container resolves each parameter, so every synchronizer type must be resolvable
        /// for this singleton to be built.
        /// </summary>
        public GerenciadorSincronizacao(ExcecaoSincronizador pExcecaoSincronizador, TabelaPrecoSincronizador pTabelaPrecoSincronizador, NcmSincronizador pNcmSincronizador, ProdutoSincronizador pProdutoSincronizador, ProdutoAtributoSincronizador pProdutoAtributoSincronizador, PrecoProdutoSincronizador pPrecoProdutoSincronizador, RepresentanteSincronizador pRepresentanteSincronizador, UsuarioSincronizador pUsuarioSincronizador, ClienteSincronizador pClienteSincronizador, TipoPedidoSincronizador pTipoPedidoSincronizador, CondicaoPagamentoSincronizador pCondicaoPagamentoSincronizador, PedidoFVSincronizador pPedidoSincronizador, CidadeSincronizador pCidadeSincronizador, SaldoFlexSincronizador pSaldoFlexSincronizador, PropriedadeSincronizador pPropriedadeSincronizador, EmpresaSincronizador pEmpresaSincronizador, EstoqueProdutoFVSincronizador pEstoqueProdutoSincronizador) : base(new ISincronizadorIntegradorBase[] { pExcecaoSincronizador, pTabelaPrecoSincronizador, pNcmSincronizador, pProdutoSincronizador, pProdutoAtributoSincronizador, pPrecoProdutoSincronizador, pRepresentanteSincronizador, pUsuarioSincronizador, pClienteSincronizador, pTipoPedidoSincronizador, pCondicaoPagamentoSincronizador, pPedidoSincronizador, pCidadeSincronizador, pSaldoFlexSincronizador, pPropriedadeSincronizador, pEmpresaSincronizador, pEstoqueProdutoSincronizador })
        {

        }
    }
}
