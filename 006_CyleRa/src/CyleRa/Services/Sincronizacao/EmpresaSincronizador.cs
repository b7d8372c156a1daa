/*
 * Synchronizes companies with the base's default download. Only records updated after the newest
 * local DateUpdated are fetched from "mobile/empresa" and stored.
 */
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.HttpClients;
using TaldaNo.Pessoas;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text.Json;

namespace CyleRa.Services.Sincronizacao
{
    /// <summary>
    /// Responsável por sincronizar a tabela de Empresa
    /// </summary>
    public class EmpresaSincronizador : SincronizadorIntegradorBase<EmpresaModel>
    {
        public override string FriendlyName { get; set; } = "Empresa";

        public EmpresaSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/empresa")
        {
        }

    }
}
