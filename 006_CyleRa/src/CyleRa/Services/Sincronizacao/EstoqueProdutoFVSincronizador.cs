/*
 * Synchronizes product stock for the sales-force endpoint using only the base behaviour. When the
 * local table is empty, the query filters on Ativo=true instead of by update date.
 */
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.HttpClients;
using TaldaNo.Produtos;
using System;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace CyleRa.Services.Sincronizacao
{
    public class EstoqueProdutoFVSincronizador : SincronizadorIntegradorBase<EstoqueProdutoModel>
    {
        public override string FriendlyName { get; set; } = "Estoque dos Produtos";
        public EstoqueProdutoFVSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/forca-venda/estoque-produto")
        {
        }
    }
}
