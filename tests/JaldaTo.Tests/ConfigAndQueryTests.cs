/*
 * Tests the configuration keys (LibCfg) and the file, command-line and in-memory repository
 * services that look them up, and then QueryModel's filter, sort and paging builders and its JSON
 * round trip. The file repository reads an IConfiguration that it gets from a service provider, so
 * the test builds an in-memory configuration and registers it.
 */
using JaldaTo.Cfgs.Services;
using JaldaTo.Valmelor_Api;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace JaldaTo.Tests;

public class ConfigAndQueryTests
{
    /// <summary>
    /// Each property uses `=&gt;` and so builds a new LibCfg on every read. The test expects the
    /// key "Chaves.Servidor" even though no key is set.
    /// </summary>
    public static class Chaves
    {
        public static LibCfg<string> Servidor => new() { Default = "localhost" };
        public static LibCfg<int> Porta => new() { Default = 80 };
    }

    [Fact]
    public async Task Config_repositories_read_from_file_command_line_and_memory()
    {
        Assert.Equal("Chaves.Servidor", Chaves.Servidor.Key);
        // The copy constructor must keep both the key and the default.
        var copia = new LibCfg<string>(Chaves.Servidor);
        Assert.Equal(("Chaves.Servidor", "localhost"), (copia.Key, copia.Default));
        // The copy of the inner "Ordem" key must keep its repository list in the order it was
        // given.
        var ordem = new LibCfg<string>(new LibCfg<string>("Ordem") { Default = "", Repositorios = { "IN_MEMORY", "IN_FILE_CONFIG" } });
        Assert.Equal(new[] { "IN_MEMORY", "IN_FILE_CONFIG" }, ordem.Repositorios);

        // This in-memory collection takes the place of the file configuration that
        // InFileConfigRepoService reads through the provider.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Chaves.Servidor"] = "api.local" })
            .Build();
        var provider = new ServiceCollection().AddSingleton<IConfiguration>(configuration).BuildServiceProvider();
        var file = new InFileConfigRepoService(provider);
        Assert.Equal("api.local", (await file.Get(Chaves.Servidor))!.ValueString);
        // Porta has no entry, so the synchronous read gives null rather than its default of 80.
        Assert.Null(file.GetSync(Chaves.Porta));
        // The file repository is read-only: Set throws NotSupportedException.
        await Assert.ThrowsAsync<NotSupportedException>(() => file.Set(Chaves.Servidor, "x", "x"));
        Assert.Equal(new[] { "IN_FILE_CONFIG" }, file.SupportedRepositories);

        var commandLine = new InCommandLineRepoService();
        Assert.Null(await commandLine.Get(Chaves.Servidor)); // the test host has no KEY=value argument
        await Assert.ThrowsAsync<NotSupportedException>(() => commandLine.Delete(Chaves.Servidor));
        // SearchKeyInCommandLine is private static, so it is reached by reflection and fed an
        // argument array instead of the real command line.
        var busca = typeof(InCommandLineRepoService).GetMethod("SearchKeyInCommandLine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;
        // "--Chaves.ServidorReserva=b" starts with the wanted key, so the expected "a" shows that
        // the match is on the whole key and not on a prefix.
        var achado = (LibCfgRetorno)busca.Invoke(null, new object[] { Chaves.Servidor, new[] { "--Chaves.ServidorReserva=b", "--Chaves.Servidor=a" } })!;
        Assert.Equal("a", achado.ValueString);

        // A new memory repository holds nothing: Get gives null and GetList an empty list.
        var memory = new InMemoryConfigRepoService();
        Assert.Null(await memory.Get(Chaves.Servidor));
        Assert.Empty(await memory.GetList(new List<ILibCfg> { Chaves.Servidor }));
    }

    [Fact]
    public void QueryModel_builds_filters_sorts_and_paging_and_serializes()
    {
        var query = new QueryModel()
            .AddFilters(new FilterModel { Campo = "Nome", Valor = "Ana", Condicao = CondicaoFiltroEnum.Eq },
                        new FilterModel { Campo = "Data", Intervalo = new FilterIntervalModel { From = "2024-01-01", To = "2024-12-31" } })
            .AddSorts(new SortModel("Nome"), new SortModel("Id", TipoOrdenacaoEnum.Dsc))
            .SetPagination(new PaginationModel { Offset = 10, Limit = 5 });
        query.CancellationToken = CancellationToken.None;

        Assert.Equal(2, query.Filters.Count);
        Assert.Equal(TipoOrdenacaoEnum.Dsc, query.Sort[1].Tipo);
        // A new PaginationModel defaults to a limit of 500.
        Assert.Equal(500, new PaginationModel().Limit);
        var json = query.JsonSerialize();
        Assert.DoesNotContain("CancellationToken", json);
        // The query's JSON must deserialize as a QueryRetornoModel<string>, whose Results list is
        // empty because the query carried none.
        var back = json.JsonDeserialize<QueryRetornoModel<string>>()!;
        Assert.Equal(("Nome", 10, 5), (back.Filters[0].Campo, back.Pagination.Offset, back.Pagination.Limit));
        Assert.Equal("Ana", back.Filters[0].Valor.To<string>());
        Assert.Empty(back.Results);
    }
}
