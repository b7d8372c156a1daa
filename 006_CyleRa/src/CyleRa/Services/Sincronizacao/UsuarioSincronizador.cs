/*
 * Syncs the user record from "mobile/usuario", and by default fetches only the logged-in user.
 * Storage skips the base insert and goes through UsuarioService.InsertOrUpdateRange.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using TaldaNo.Pessoas;
using CyleRa.Configuration;
using CyleRa.Entidades;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace CyleRa.Services.Sincronizacao
{
    public class UsuarioSincronizador : PessoaSincronizador<UsuarioModel>
    {
        public override string FriendlyName { get; set; } = "Usuário";
        public bool ApenasUsuarioLogado { get; set; } = true;

        private readonly UsuarioService UsuarioService;


        public UsuarioSincronizador(IServiceProvider pServiceProvider, UsuarioService pUsuarioService) : base(pServiceProvider, "mobile/usuario", pUsuarioService)
        {
            UsuarioService = pUsuarioService;
        }

        /// <summary>
        /// Upserts the whole batch into a new context and saves once. The offset and total
        /// arguments are not used.
        /// </summary>
        public async override Task InsertRegistrosDB(List<UsuarioModel> registrosAlterados, int pOffsetAtual, int pTotalRegistros)
        {
            var dbContext = DBContextFactory.NewDBContext(true);

            await UsuarioService.InsertOrUpdateRange(registrosAlterados, dbContext);

            await dbContext.SaveChangesAsync();
        }


        protected override async Task<NameValueCollection> BuildQueryParameters(DateTime? pLastDtAtualiz)
        {
            NameValueCollection result = await base.BuildQueryParameters(pLastDtAtualiz);

            if (ApenasUsuarioLogado)
            {
                var usuarioLogado = await UsuarioService.GetUsuarioLogado();
				// Requires a logged-in user when ApenasUsuarioLogado is true, because Id is read
				// without a null check.
				result["filter.id"] = usuarioLogado.Id;
            }

            return result;
        }


    }
}
