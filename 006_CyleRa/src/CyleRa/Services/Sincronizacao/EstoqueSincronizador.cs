/*
 * Synchronizes stock records from "mobile/estoque" using the inherited paged download. The page
 * size is LimitPadrao (1000), and the next page's offset advances by the limit the server returns.
 */
using NordaNor;
using JaldaTo.Files;
using JaldaTo.Valmelor_Api;
using TaldaNo;
using TaldaNo.Pedidos;
using TaldaNo.Produtos;
using CyleRa.Entidades;
using Xamarin.Forms.Shapes;
using CyleRa.DataBase;
using CyleRa.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text.Json;

namespace CyleRa.Services.Sincronizacao
{
    public class EstoqueSincronizador : SincronizadorIntegradorBase<EstoqueModel>
    {
        public override string FriendlyName { get; set; } = "Estoques";
        public EstoqueSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/estoque")
        {
        }
    }
}
