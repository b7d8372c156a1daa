/*
 * Synchronizes payment conditions through the generic base unchanged. Records are fetched page by
 * page from "mobile/condicao-pagamento", ordered by DateUpdated, and replace local rows with the
 * same Id.
 */
using NordaNor;
using JaldaTo.Files;
using JaldaTo.Valmelor_Api;
using TaldaNo;
using TaldaNo.Pedidos;
using CyleRa.Services;
using CyleRa.Entidades;
using Xamarin.Forms.Shapes;
using CyleRa.DataBase;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text.Json;

namespace CyleRa.Services.Sincronizacao
{
    public class CondicaoPagamentoSincronizador : SincronizadorIntegradorBase<CondicaoPagamentoModel>
    {
        public override string FriendlyName { get; set; } = "Condição de Pagamento";

        public CondicaoPagamentoSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/condicao-pagamento")
        {
        }
    }
}
