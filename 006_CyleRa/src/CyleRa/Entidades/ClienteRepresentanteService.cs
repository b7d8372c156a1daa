/*
 * Reads and writes a representative's favourite clients. Each method first resolves the logged-in
 * user's Id_Representante through UsuarioService. It then works on ClienteRepresentante rows that
 * link that representative to a client.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaldaNo.Pessoas;
using CyleRa.DataBase;

namespace CyleRa.Entidades
{
    public class ClienteRepresentanteService
    {
        private readonly DBContextFactory DBContextFactory;
        private readonly UsuarioService UsuarioService;

        public ClienteRepresentanteService(DBContextFactory pDBContextFactory, UsuarioService pUsuarioService)
        {
            DBContextFactory = pDBContextFactory;
            UsuarioService = pUsuarioService;
        }

        /// <summary>
        /// Builds the query without running it. Rows are only fetched when the caller enumerates
        /// the result, after QueryListaClientes has shaped it with the arguments null and false.
        /// </summary>
        public async Task<IQueryable<ClienteModel>> BuscarClientesFavoritos()
        {
            var dbContext = DBContextFactory.NewDBContext(false);
            var idRepresentante = (await UsuarioService.GetUsuarioLogado())?.Id_Representante;
            return (from clienteRepresentante in dbContext.ClienteRepresentante
                join cliente in dbContext.Cliente on clienteRepresentante.Id_Cliente equals cliente.Id
                where clienteRepresentante.ClienteFavorito && clienteRepresentante.Id_Representante == idRepresentante
                select cliente).QueryListaClientes(null, false);
        }

        public async Task<bool> ClienteEhFavorito(ClienteModel pCliente)
        {
            var dbContext = DBContextFactory.NewDBContext(false);
            var idRepresentante = (await UsuarioService.GetUsuarioLogado())?.Id_Representante;
            // When there is no logged-in representative, the short-circuit returns false without
            // querying the database.
            return (idRepresentante != null) && await dbContext.ClienteRepresentante.Where(clienteRepresentante =>
                clienteRepresentante.Id_Cliente == pCliente.Id && clienteRepresentante.ClienteFavorito &&
                clienteRepresentante.Id_Representante == idRepresentante).AnyAsync();
        }

        /// <summary>
        /// Does nothing when the representative or the client Id is null. Otherwise it keeps at
        /// most one link row per client and representative pair: the first call inserts it, and
        /// later calls only flip ClienteFavorito. For example, a call with true followed by one
        /// with false leaves a single row whose flag is false; the row is not deleted.
        /// </summary>
        public async Task InsertOrUpdateClienteFavorito(ClienteModel pCliente, bool pFavorito)
        {
            var dbContext = DBContextFactory.NewDBContext(true);
            var idRepresentante = (await UsuarioService.GetUsuarioLogado())?.Id_Representante;
            if ((idRepresentante != null) && (pCliente.Id != null))
            {
                // The lookup ignores the favourite flag, so an existing row with ClienteFavorito
                // false is reused. AsTracking makes the context track that row, so the change made
                // to it below is written by SaveChangesAsync.
                var favorito = await dbContext.ClienteRepresentante.Where(clienteRepresentante =>
                    clienteRepresentante.Id_Cliente == pCliente.Id &&
                    clienteRepresentante.Id_Representante == idRepresentante).AsTracking().FirstOrDefaultAsync();
                if (favorito == null)
                {
                    favorito = new ClienteRepresentanteModel
                    {
                        Id_Representante = idRepresentante,
                        Id_Cliente = pCliente.Id,
                        ClienteFavorito = pFavorito
                    };
                    dbContext.ClienteRepresentante.Add(favorito);
                }
                else
                {
                    favorito.ClienteFavorito = pFavorito;
                }

                await dbContext.SaveChangesAsync();
            }
        }
    }
}
