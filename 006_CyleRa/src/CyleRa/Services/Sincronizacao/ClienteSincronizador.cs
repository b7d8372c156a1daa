/*
 * Synchronizes clients in both directions on top of the person synchronizer, and hands each upload
 * to the client service. Only rows flagged RegistroPendente are picked up for sending. Each one is
 * posted by Id.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using TaldaNo.Pessoas;
using CyleRa.DataBase;
using CyleRa.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace CyleRa.Services.Sincronizacao
{
    public class ClienteSincronizador : PessoaSincronizador<ClienteModel>
    {
        public override string FriendlyName { get; set; } = "Clientes";

        private readonly ClienteService ClienteService;

        public ClienteSincronizador(IServiceProvider pServiceProvider, ClienteService pClienteService) : base(pServiceProvider, "mobile/cliente", pClienteService)
        {
            ClienteService = pClienteService;
            // Marks this synchronizer as having uploads, unlike the base default of false.
            PossuiEnvios = true;
        }
        protected override async Task<List<ClienteModel>> GetRegistrosNovos()
        {
            // Uses a plain, unscoped context because it only reads the pending rows.
            return await DBContextFactory.NewDBContext().Cliente.Where(c => c.RegistroPendente == true).ToListAsync();
        }
        protected override async Task EnviaRegistroApi(ClienteModel registro, HttpClient httpClient)
        {
            await ClienteService.EnviaRegistroApi(registro.Id, httpClient);
        }
        protected override async Task RemoveRegistrosLocais(IEnumerable<string> registros)
        {
            DBContext dbContext = DBContextFactory.NewDBContext(createScope: true);

            // The downloaded page's ids, applied on top of QueryRemoveRegistrosSincronizador,
            // select the rows to delete. An id with no local row matches nothing.
            List<ClienteModel> removerRegistros = await dbContext.Cliente
                    .QueryRemoveRegistrosSincronizador()
                    .Where(c => registros.Contains(c.Id)).AsTracking().ToListAsync();
            dbContext.RemoveRange(removerRegistros);

            await dbContext.SaveChangesAsync();
        }


    }
}
