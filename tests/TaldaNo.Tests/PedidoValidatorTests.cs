/*
 * Resolves the order, item and price validators from the real mobile service registrations and
 * checks their rules and messages. Each test class instance builds its own root provider and one
 * scope, and every resolution goes through that scope. The static Erros helper turns a validation
 * result into its message strings and is reused by the client tests.
 */
using FluentValidation;
using JaldaTo.TipoFreteNFe;
using Microsoft.Extensions.DependencyInjection;
using TaldaNo.Configuration;
using TaldaNo.Pedidos;
using TaldaNo.Pedidos.Validacoes;
using TaldaNo.Pessoas.Validacoes;
using Xunit;

namespace TaldaNo.Tests;

public class PedidoValidatorTests : IDisposable
{
    /// <summary>
    /// The root provider owns the scope; Dispose releases the scope first and the root after it.
    /// </summary>
    private readonly ServiceProvider Root;
    private readonly IServiceScope Scope;

    public PedidoValidatorTests()
    {
        var services = new ServiceCollection();
        services.ConfigureMobileInterfaces();
        // ValidateOnBuild makes a missing dependency fail here, in the constructor. ValidateScopes
        // rejects scoped services taken from the root, which is why Get uses the scope.
        Root = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
        Scope = Root.CreateScope();
    }

    public void Dispose() { Scope.Dispose(); Root.Dispose(); }

    private T Get<T>() => Scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Returns only the messages, in the order the validator reports them, so tests can compare
    /// exact arrays.
    /// </summary>
    internal static async Task<string[]> Erros<T>(IValidator<T> validator, T valor) =>
        (await validator.ValidateAsync(valor)).Errors.Select(e => e.ErrorMessage).ToArray();

    [Fact]
    public void Every_validator_resolves_as_itself_and_as_its_interface()
    {
        Assert.IsType<ImpostoProdutoValidator>(Get<IValidator<ImpostoBaseProduto>>());
        Assert.IsType<ItemPedidoPrecoProdutoValidator>(Get<IValidator<PedidoFVItemTabelaPreco>>());
        // Within one scope the concrete validator and its interface resolve to the same instance.
        Assert.Same(Get<PedidoFVValidator>(), Get<IValidator<PedidoFVModel>>());
        Assert.NotNull(Get<ClienteValidator>());
        Assert.NotNull(Get<ClienteRepresentanteValidator>());
    }

    [Fact]
    public async Task Complete_order_passes_and_bonus_order_needs_no_payment_condition()
    {
        var validador = Get<PedidoFVValidator>();
        var pedido = Dados.Pedido();
        Assert.Empty(await Erros(validador, pedido));
        // The complete order must neither report errors nor throw.
        await validador.ValidateAndThrowAsync(pedido);

        pedido.Id_CondicaoPagamento = null;
        Assert.Equal(new[] { "Condição de Pagamento não foi informada." }, await Erros(validador, pedido));
        // A bonus order clears the payment-condition error, so that rule only applies to non-bonus
        // orders.
        pedido.Bonificacao = true;
        Assert.Empty(await Erros(validador, pedido));
    }

    [Fact]
    public async Task Missing_client_items_address_freight_and_a_wrong_total_fail_with_their_messages()
    {
        var validador = Get<PedidoFVValidator>();
        var pedido = Dados.Pedido();
        pedido.Id_Cliente = "";
        pedido.Id_EnderecoEntrega = null;
        // The freight type is set to a cast number the validator reports as not informed.
        pedido.TipoFrete = (TipoFreteEnum)7;
        pedido.ValorTotal = 10m;
        var erros = await Erros(validador, pedido);
        Assert.Contains("Cliente não foi informado.", erros);
        Assert.Contains("Endereço não foi informado.", erros);
        Assert.Contains("Tipo de Frete não foi informado.", erros);
        // The calculated total comes from the Dados items: (2 × 10 + 1) + (1 × 5.5 + 0) = 26.5,
        // against the 10 set above.
        Assert.Contains($"O valor total do pedido informado ({10m}) não coincide com o valor total calculado ({26.5m})", erros);

        var vazio = Dados.Pedido();
        vazio.Itens.Clear();
        // ValorTotal is zeroed to match the emptied item list, so the empty-items message is what
        // the test looks for.
        vazio.ValorTotal = 0;
        Assert.Contains("Nenhum item informado.", await Erros(validador, vazio));

        // ValidateAndThrowAsync raises the project's own ValidationException. Its Errors entries
        // hold message collections in Value, which are flattened before searching.
        var ex = await Assert.ThrowsAsync<JaldaTo.Exceptions.ValidationException>(() => validador.ValidateAndThrowAsync(pedido));
        Assert.Contains("Cliente não foi informado.", ex.Errors.SelectMany(e => e.Value));
    }

    [Fact]
    public async Task Each_item_is_checked_and_its_messages_name_the_product()
    {
        var pedido = Dados.Pedido();
        var item = pedido.Itens[0];
        item.Quantidade = 0;
        item.ValorUnitario = 0;
        item.TabelaPreco = new PedidoFVItemTabelaPreco();
        item.ValorTotalLiquido = 0;
        // The total is recomputed after breaking the item, so only the item messages remain and
        // the exact-array comparison holds.
        pedido.ValorTotal = pedido.CalculaValorTotal();
        var erros = await Erros(Get<PedidoFVValidator>(), pedido);
        // Each item message is prefixed with "Produto [id]:", and the five arrive in this fixed
        // order.
        Assert.Equal(new[]
        {
            "Produto [P1]: Quantidade não foi informada",
            "Produto [P1]: Valor Unitário deve ser maior que zero",
            "Produto [P1]: Tabela de Preço não foi informada",
            "Produto [P1]: Valor da Tabela de Preço deve ser maior que zero",
            "Produto [P1]: O valor total líquido calculado (0) deve ser maior do que zero",
        }, erros);
        // The item validator resolved on its own reports a null product id with a single message
        // and no prefix.
        Assert.Equal(new[] { "O produto não foi informado" }, await Erros(Get<ItemPedidoFVValidator>(), Dados.Item(produto: null)));
    }

    [Fact]
    public async Task Price_validators_need_a_table_and_a_positive_value()
    {
        var itemPreco = Get<ItemPedidoPrecoProdutoValidator>();
        Assert.Empty(await Erros(itemPreco, new PedidoFVItemTabelaPreco { Id_TabelaPreco = "T1", Valor = 1m }));
        Assert.Equal(new[] { "Tabela de Preço não foi informado", "Valor da Tabela de Preço deve ser maior que zero" },
            await Erros(itemPreco, new PedidoFVItemTabelaPreco { Valor = 0m }));

        var preco = Get<PrecoProdutoValidator>();
        // The product price validator accepts any positive value and rejects zero.
        Assert.True((await preco.ValidateAsync(new Produtos.TabelaPrecoProdutoModel { Valor = 9.9m })).IsValid);
        Assert.False((await preco.ValidateAsync(new Produtos.TabelaPrecoProdutoModel { Valor = 0m })).IsValid);
    }
}
