/*
 * Specialises login for the representative module and ties the flex balance to the session. Login
 * forces the module before delegating. Logoff unloads the flex balance before the base logoff
 * runs.
 */
using Microsoft.EntityFrameworkCore;
using Valmelor_Authentication_Interfaces;
using TaldaNo.Pessoas;
using CyleRa.DataBase;
using CyleRa.Entidades;
using CyleRa.Pages;
using CyleRa.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObsaRio.Services
{
    public class LoginFVService : LoginService
    {
        private readonly SaldoFlexService SaldoFlexService;

        public LoginFVService(IServiceProvider pServiceProvider, SaldoFlexService pSaldoFlexService) 
            : base(pServiceProvider)
        {
            SaldoFlexService = pSaldoFlexService;
        }

        public override async Task<UsuarioModel> LogaApi(LoginApiModel pLogin)
        {
            // Overwrites whatever module the caller set, so this service always logs in as
            // Representante.
            pLogin.Modulo = ModulosApiEnum.Representante;
            return await base.LogaApi(pLogin);
        }

        public override async Task Logoff()
        {
            // Runs before the base logoff.
            await SaldoFlexService.DescarregaFlexRepresentanteAtual();
            await base.Logoff();
        }
    }
}
