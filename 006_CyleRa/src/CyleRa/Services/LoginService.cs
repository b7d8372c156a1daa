/*
 * Handles sign-in against the remote API and keeps the session in ConfigService under two keys:
 * the login and the permission list. Logar posts the credentials, stores the returned login,
 * migrates the area database and saves the user locally. The getters read the stored keys back and
 * throw InvalidOperationException when a key is empty, while Logoff clears both keys. The
 * remaining calls query the API directly and do not touch stored state.
 */
using Valmelor_Authentication_Interfaces;
using TaldaNo.Configuracoes;
using TaldaNo.Pessoas;
using CyleRa.Applications;
using CyleRa.DataBase;
using CyleRa.Entidades;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.HttpClients;

namespace CyleRa.Services
{
    public class LoginService
    {
        private readonly ConfigService ConfigService;
        private readonly ApplicationService ApplicationService;
        private readonly DBContextFactory DBContextFactory;
        private readonly IServiceProvider ServiceProvider;

        public LoginService(IServiceProvider pServiceProvider)
        {
            ServiceProvider = pServiceProvider;
            ConfigService = pServiceProvider.GetRequiredService<ConfigService>();
            ApplicationService = pServiceProvider.GetRequiredService<ApplicationService>();
            DBContextFactory = pServiceProvider.GetRequiredService<DBContextFactory>();
        }

        /// <summary>
        /// Once both keys are set to null, IsLogged reports false and the getters throw.
        /// </summary>
        public virtual async Task Logoff()
        {
            await ConfigService.Set<LoginApiModel>(Config.AUTHENTICACAO_LOGIN, null);
            await ConfigService.Set<List<PermissaoApiModel>>(Config.AUTHENTICACAO_PERMISSOES, null);
        }

        /// <summary>
        /// If LogaApi throws, nothing is stored. Otherwise the login key is written before the
        /// migration and the user insert, so a failure in those later steps still leaves IsLogged
        /// returning true.
        /// </summary>
        public virtual async Task<UsuarioModel> Logar(LoginApiModel pLogin)
        {
            var usuario = await LogaApi(pLogin);

            await ConfigService.Set<LoginApiModel>(Config.AUTHENTICACAO_LOGIN, usuario.LoginModel);

            await ApplicationService.MigrateDBArea();

            var context = ServiceProvider.GetRequiredService<UsuarioService>();

            await context.InsertOrUpdate(usuario);

            {
                var dbContext = DBContextFactory.NewDBContext();
                dbContext.ChangeTracker.Clear();
            }

            return usuario;
        }

        /// <summary>
        /// Changes the model it is given: PermanecerConectado is forced to true and the stored
        /// device information is attached before the model is posted to mobile/login.
        /// </summary>
        public virtual async Task<UsuarioModel> LogaApi(LoginApiModel pLogin)
        {
            pLogin.PermanecerConectado = true;
            pLogin.DeviceInformation = await ConfigService.Get<DeviceInformationModel>(Config.DEVICE_INFORMATION);

            return await (await LibHttpApi.NewClient()).PostAsync<LoginApiModel, UsuarioModel>("mobile/login", pLogin);
        }

        public virtual async Task<ObservableCollection<AreaApiModel>> BuscarAreasApi()
        {
            return await (await LibHttpApi.NewClient()).GetAsync<ObservableCollection<AreaApiModel>>("login/areas");
        }

        /// <summary>
        /// Only the login key is checked; the permission key plays no part here.
        /// </summary>
        public virtual async Task<bool> IsLogged()
        {
            return await ConfigService.Get<LoginApiModel>(Config.AUTHENTICACAO_LOGIN) != null;
        }

        public virtual async Task<LoginApiModel> GetLoginAtual()
        {
            return await ConfigService.Get<LoginApiModel>(Config.AUTHENTICACAO_LOGIN) ?? throw new InvalidOperationException("Nenhum usuário logado na aplicação!");
        }

        /// <summary>
        /// Applies the same rule as GetLoginAtual but reads through GetSync, without awaiting.
        /// </summary>
        public virtual LoginApiModel GetLoginAtualSync()
        {
            return ConfigService.GetSync<LoginApiModel>(Config.AUTHENTICACAO_LOGIN) ?? throw new InvalidOperationException("Nenhum usuário logado na aplicação!");
        }

        public virtual async Task<List<PermissaoApiModel>> GetPermissoesUsuarioLogado()
        {
            return await ConfigService.Get<List<PermissaoApiModel>>(Config.AUTHENTICACAO_PERMISSOES) ?? throw new InvalidOperationException("Nenhum usuário logado na aplicação!");
        }

        public virtual async Task<ObservableCollection<LoginApiModel>> GetListaLogins(LoginApiModel login)
        {
            return await (await LibHttpApi.NewClient()).PostAsync<LoginApiModel, ObservableCollection<LoginApiModel>>("mobile/login/listaLogin", login);
        }
    }
}
