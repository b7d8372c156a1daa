/*
 * Supplies the current user record and stores users in bulk. GetUsuarioLogado reads the active
 * login from LoginService, then loads the matching user or builds one from the login. Either way
 * it attaches a new LoginApiModel carrying the login's company. InsertOrUpdateRange first
 * downloads each user's photo and background image through FileService. It then adds the users to
 * a context and saves only if it created that context itself.
 */
using JaldaTo;
using TaldaNo.Pessoas;
using CyleRa.DataBase;
using CyleRa.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NordaNor;
using TaldaNo.Pedidos;
using Valmelor_Authentication_Interfaces;
using Microsoft.Extensions.DependencyInjection;
using static CyleRa.Entidades.DBPedidoFVExtension;
using Microsoft.EntityFrameworkCore;

namespace CyleRa.Entidades
{
    public class UsuarioService : PessoaService<UsuarioModel>
    {
        private readonly LoginService LoginService;
        private readonly FileService FileService;

        public UsuarioService(IServiceProvider pServiceProvider, LoginService pLoginService, FileService pFileService) : base(pServiceProvider)
        {
            LoginService = pLoginService;
            FileService = pFileService;
        }

        public async Task<UsuarioModel> GetUsuarioLogado()
        {
            var login = await LoginService.GetLoginAtual();

            var usuario = await DBContextFactory.NewDBContext().Usuario.GetAsync(login.Id_Usuario);
            if (usuario == null)
            {
                // If no stored user matches, one is built from the login's user id and login name,
                // so callers still receive a user object.
                usuario = new UsuarioModel { Id = login.Id_Usuario, Login = login.Login, LoginModel = new LoginApiModel() { Empresa = login.Empresa } };
            }

            // LoginModel is replaced on every call, loaded users included, so it always carries
            // the current login's company.
            usuario.LoginModel = new LoginApiModel() { Empresa = login.Empresa };

            return usuario;
        }

        public async Task InsertOrUpdate(UsuarioModel pUsuario)
        {
            await InsertOrUpdateRange(new List<UsuarioModel> { pUsuario });
        }

        public async Task InsertOrUpdateRange(List<UsuarioModel> pUsuarios, DBContext pDbContext = null)
        {
            // When the caller passes a context, these additions join the caller's other changes,
            // and the caller decides when to save.
            var dbContext = pDbContext ?? DBContextFactory.NewDBContext(true);

            await pUsuarios.ForEachAsync(async usuario =>
            {
                if (!string.IsNullOrEmpty(usuario.FotoUsuario))
                {
                    // The stored image name is passed as both the source and the target name, with
                    // the same size, folder and flag used for both images.
                    await FileService.DownloadImagemServidor(usuario.FotoUsuario, usuario.FotoUsuario, 800, "Fotos/usuario", true);
                }

                if (!string.IsNullOrEmpty(usuario.ImagemPlanoFundo))
                {
                    await FileService.DownloadImagemServidor(usuario.ImagemPlanoFundo, usuario.ImagemPlanoFundo, 800, "Fotos/usuario", true);
                }
            });

            // Users are added only after the ForEachAsync download pass has been awaited.
            dbContext.Usuario.AddRange(pUsuarios);

            if (pDbContext == null)
            {
                await dbContext.SaveChangesAsync();
            }
        }


    }
}
