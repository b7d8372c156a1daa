using TaldaNo.Produtos;
using System;

namespace CyleRa.Services.Sincronizacao
{
    /// <summary>
    /// Syncs price tables from "mobile/preco", using the base synchronizer's fetch and storage
    /// without changes.
    /// </summary>
    public class TabelaPrecoSincronizador : SincronizadorIntegradorBase<TabelaPrecoModel>
    {
        public override string FriendlyName { get; set; } = "Tabela de Preços";

        public TabelaPrecoSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/preco")
        {
        }

    }
}
