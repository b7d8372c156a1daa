using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using TaldaNo;
using CyleRa.Services;
using CyleRa.DataBase;
using CyleRa.Entidades;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using JaldaTo.Utils.HttpClients;
using System.Linq.Expressions;
using JaldaTo.Exceptions;
using JaldaTo.Files;
using JaldaTo.Valmelor_Api;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using JaldaTo.Utils.LibHttps.Overrides;
using Task = System.Threading.Tasks.Task;
using System.Net.Mime;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Cryptography;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Markup;
using System.Diagnostics.CodeAnalysis;
namespace CyleRa.Services.Sincronizacao
{
    /// <summary>
    /// Base for syncing one entity type against PathUrl. It fetches changes page by page, sends
    /// local records and runs complementos. It relies on the Id and DateUpdated of each TEntity.
    /// </summary>
    public abstract class SincronizadorIntegradorBase<TEntity> : ISincronizadorIntegradorBase where TEntity : class, IModelo, new()
    {
        /// <summary>
        /// Fornece um DBContext para trabalhar com o banco
        /// </summary>
        protected DBContextFactory DBContextFactory;

        /// <summary>
        /// EndPoint que será usado para comunicação com a API
        /// </summary>
        protected readonly string PathUrl;

        /// <summary>
        /// Nome exibido da integração
        /// </summary>
        public abstract string FriendlyName { get; set; }

        /// <summary>
        /// Indica se existem dados para fazer envios
        /// </summary>
        public bool PossuiEnvios { get; set; } = false;

        /// <summary>
        /// Indica se existem complementos
        /// </summary>
        public bool PossuiComplementos { get; set; } = false;

        /// <summary>
        /// Indica o progresso atual da integração
        /// </summary>
        public StatusProgresso Progresso { get; set; } = new StatusProgresso();

        /// <summary>
        /// Indica o progresso atual dos complementos
        /// </summary>
        public StatusProgresso ProgressoComplemento { get; set; } = new StatusProgresso();

        /// <summary>
        /// Limite de registros por requisição
        /// </summary>
        public int LimitPadrao { get; set; } = 1000;

        /// <summary>
        /// Extra query parameters added to every fetch.
        /// </summary>
        public NameValueCollection Filtros { get; set; } = new NameValueCollection();

        public bool PossuiBuscas { get; set; } = true;

        public SincronizadorIntegradorBase(IServiceProvider pServiceProvider, string pPathUrl)
        {
            DBContextFactory = pServiceProvider.GetRequiredService<DBContextFactory>();
            PathUrl = pPathUrl;
        }

        /// <summary>
        /// Faz o envio dos registro alterados/inseridos
        /// </summary>
        /// <returns></returns>
        public virtual async Task SincronizarEnvio()
        {
            LibHttpClient httpClient = await LibHttpApi.NewClient();
            //Descartando o contexto atual
            NewDBContext(createScope: true);

            List<TEntity> registrosNovos = await GetRegistrosNovos();
            // Sends run in parallel and share one client. Each EnviaRegistroApi opens its own
            // scoped context.
            await registrosNovos.ForEachParallelAsync(registro => EnviaRegistroApi(registro, httpClient));
            Progresso.MensagemProgresso = $"Envios concluídos!";
        }

        /// <summary>
        /// Envia registro individual para api
        /// </summary>
        /// <param name="pRegistro"></param>
        /// <param name="httpClient"></param>
        /// <returns></returns>
        protected virtual async Task EnviaRegistroApi(TEntity pRegistro, HttpClient httpClient)
        {
            // Reloads the row so later changes are seen. A row deleted since GetRegistrosNovos is
            // skipped.
            DBContextBase dbContext = NewDBContext(createScope: true);
            TEntity registro = await dbContext.Set<TEntity>().GetAsync(pRegistro.Id);
            if (registro != null)
            {
                TEntity registroRetorno;
                try
                {
                    registroRetorno = await httpClient.PostAsync<TEntity, TEntity>(PathUrl ?? "", registro);

                }
                catch (Exception ex)
                {
                    // The message carries the record's id. The local row is kept, so it is sent
                    // again on the next sync.
                    throw ValmelorException.CreateInstance(ex, $"Não foi possível enviar o registro {DescricaoRegistro(registro)}");
                }
                //Removendo o registro antigo
                registroRetorno.DateUpdated = null;
                // The server copy replaces the local one. Its DateUpdated was cleared above and
                // MaxAsync skips nulls, so this copy does not move the next fetch's starting date.
                dbContext.Set<TEntity>().Remove(registro);
                dbContext.Set<TEntity>().Add(registroRetorno);
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Faz as buscas dos registros alterados
        /// </summary>
        /// <returns></returns>
        public virtual async Task SincronizarBuscas()
        {
            int apiTotalRegistros;
            //Por padrão começa no zero, mas pode ser alterado conforme a quantidade de registros que altera o ultimo através do Limite
            int apiOffsetAtual = 0;
            int apiLimitRegistros = 0;//Será setado depois
            Progresso.MensagemProgresso = $"Verificando o último registro sincronizado...";
            DateTime? lastDtAtualiz = await GetMaxDtAtualizDB();
            string query = (await BuildQueryParameters(lastDtAtualiz)).ToString();
            Task taskInsert = null;
            do
            {
                // The offset grows by the limit the server reported for the previous page,
                // starting at 0. With a total of 2500 and a limit of 1000, the offsets are 0, 1000
                // and 2000, and the loop stops because 2500 > 3000 is false.
                apiOffsetAtual = apiOffsetAtual + apiLimitRegistros;
                Progresso.MensagemProgresso = $"Buscando os registros do servidor...";

                QueryRetornoModel<TEntity> result = await GetRegistrosApi(query, apiOffsetAtual);
                // A missing total counts as 0: nothing is inserted and the loop ends.
                apiTotalRegistros = result.Pagination.Total.GetValueOrDefault();
                apiLimitRegistros = result.Pagination.Limit;
                if (apiTotalRegistros > 0)
                {
                    Progresso.MensagemProgresso = $"Encontrado {apiTotalRegistros} registros para sincronização!";
                    List<TEntity> registrosAlterados = result.Results.ToList();
                    //Garantindo que a gravação anterior foi concluída
                    if (taskInsert != null)
                        await taskInsert;

                    //Gravando no banco os registros alterados
                    int offsetPagina = apiOffsetAtual;
                    // Copies taken so the background insert uses this page's values, not the next
                    // iteration's.
                    int totalRegistrosPagina = apiTotalRegistros;
                    // Saving one page overlaps with fetching the next. Only one insert runs at a
                    // time, because the previous one is awaited first.
                    taskInsert = Task.Run(async () =>
                    {
                        await InsertRegistrosDB(registrosAlterados, offsetPagina, totalRegistrosPagina);

                        Progresso.Percentual = (offsetPagina + registrosAlterados.Count) * 100 / totalRegistrosPagina;
                    });
                    Progresso.Percentual = (apiOffsetAtual + registrosAlterados.Count) * 100 / apiTotalRegistros;
                }
            }
            while (apiTotalRegistros > apiOffsetAtual + apiLimitRegistros);
            //Assegurando que o processo terminou
            if (taskInsert != null)
                await taskInsert;

            Progresso.MensagemProgresso = $"Buscas concluídas!";
            //Só garante uma atualização final daA barra
            Progresso.Percentual = 100;
        }

        /// <summary>
        /// Replaces by id: matching rows are deleted first, then the new ones are added, in
        /// separate contexts.
        /// </summary>
        public virtual async Task InsertRegistrosDB(List<TEntity> registrosAlterados, int pOffsetAtual, int pTotalRegistros)
        {
            DBContextBase dbContext = NewDBContext(createScope: true);
            // Deleting first stops AddRange from clashing with stored rows that share an Id.
            await RemoveRegistrosLocais(registrosAlterados.Select(r => r.Id));
            dbContext.Set<TEntity>().AddRange(registrosAlterados);
            await dbContext.SaveChangesAsync();
        }
        protected virtual async Task RemoveRegistrosLocais(IEnumerable<string> registros)
        {
            DBContextBase dbContext = NewDBContext(createScope: true);

            List<TEntity> removerRegistros = await dbContext.Set<TEntity>()
                .Where(c => registros.Contains(c.Id)).ToListAsync();
            dbContext.RemoveRange(removerRegistros);

            await dbContext.SaveChangesAsync();
        }
        protected virtual async Task<DateTime?> GetMaxDtAtualizDB()
        {
            DBContextBase dbContext = NewDBContext(createScope: true);
            DbSet<TEntity> sTable = dbContext.Set<TEntity>();
            // An empty table gives null, which means a first, full fetch. Adding one second stops
            // the newest stored record from coming back, e.g. a max of 10:00:00 fetches from
            // 10:00:01.
            if (await sTable.AnyAsync())
                return (await sTable.MaxAsync(p => p.DateUpdated))?.AddSeconds(1);
            else
                return null;
        }
        protected virtual async Task<QueryRetornoModel<TEntity>> GetRegistrosApi(string query, int apiOffsetAtual)
        {
            // Always asks for LimitPadrao records. The limit the server returns is what drives the
            // offset.
            return await (await LibHttpApi.NewClient()).GetAsync<QueryRetornoModel<TEntity>>($"{PathUrl}?{query}&pag.offset={apiOffsetAtual}&pag.limit={LimitPadrao}");
        }
        /// <summary>
        /// A first sync fetches only Ativo records. Later syncs fetch every record changed since
        /// the date, inactive ones included. Results are sorted by DateUpdated.
        /// </summary>
        protected virtual async Task<NameValueCollection> BuildQueryParameters(DateTime? pLastDtAtualiz)
        {
            NameValueCollection queryParameters = HttpUtility.ParseQueryString("");
            if (pLastDtAtualiz != null)
                queryParameters["filter.DateUpdated.from"] = pLastDtAtualiz?.To<string>() ?? "";
            else
                queryParameters["filter.Ativo"] = "true";

            queryParameters["sort"] = "DateUpdated";
            // Filtros goes last. NameValueCollection.Add appends values to a key that already
            // exists instead of replacing them.
            queryParameters.Add(Filtros);
            return queryParameters;
        }

        /// <summary>
        /// Obtém o valor da chave primária do registro
        /// </summary>
        /// <param name="registro"></param>
        /// <returns></returns>
        protected virtual object DescricaoRegistro(TEntity registro)
        {
            return registro.Id ?? "";
        }

        /// <summary>
        /// Busca os registros que foram inseridos localmente para enviar pro servidor
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<List<TEntity>> GetRegistrosNovos()
        {
            // By default nothing is sent. Sincronizadores with PossuiEnvios override this.
            return new List<TEntity>();
        }

        /// <summary>
        /// Faz a sincronização do complemento para posterior exibição na IU
        /// </summary>
        /// <returns></returns>
        public virtual async Task SincronizarComplementos()
        {

        }

        /// <summary>
        /// Combinação com NewDBContext, para indicar que realmente deve ser um novo contexto
        /// </summary>
        /// <returns></returns>
        public virtual DBContextBase NewDBContext(bool createScope = false)
        {
            return DBContextFactory.NewDBContext(createScope);
        }
    }
}
