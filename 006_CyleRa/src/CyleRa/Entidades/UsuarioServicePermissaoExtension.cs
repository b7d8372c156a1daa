using CyleRa.Applications;
using CyleRa.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valmelor_Authentication_Interfaces;

namespace CyleRa.Entidades
{
    /// <summary>UsuarioService members that ObsaRio's pages call.</summary>
    public static class UsuarioServicePermissaoExtension
    {
        /// <summary>
        /// True when the permissions stored at login (Config.AUTHENTICACAO_PERMISSOES) grant pPermissao.
        /// No user logged in, or no permissions stored: false.
        /// </summary>
        public static async Task<bool> UsuarioLogadoTemPermissao(this UsuarioService pUsuarioService, string pPermissao)
        {
            LoginService loginService = ApplicationService.GlobalServiceProvider.GetRequiredService<LoginService>();

            List<PermissaoApiModel> permissoes;
            try
            {
                permissoes = await loginService.GetPermissoesUsuarioLogado();
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            return permissoes.Any(p => p != null && p.Permitido && string.Equals(p.Id, pPermissao, StringComparison.OrdinalIgnoreCase));
        }
    }
}
