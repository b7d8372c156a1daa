/*
 * Synchronizes cities through the generic base with no overrides, downloading pages from
 * "mobile/cidade" and replacing local rows that have the same Id.
 */
using NordaNor;
using JaldaTo.Valmelor_Api;
using TaldaNo.Enderecos;
using CyleRa.DataBase;
using CyleRa.Entidades;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text.Json;

namespace CyleRa.Services.Sincronizacao
{
    public class CidadeSincronizador : SincronizadorIntegradorBase<CidadeModel>
    {
        public override string FriendlyName { get; set; } = "Cidade";

        public CidadeSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/cidade")
        {
        }
    }
}
