/*
 * Builds valid orders, items, addresses and clients that tests then alter one field at a time. The
 * values are chosen so that each record's derived totals and registrations agree. The client's
 * default IE matches the SC address that Endereco gives it.
 */
using TaldaNo.Enderecos;
using TaldaNo.Pedidos;
using TaldaNo.Pessoas;

namespace TaldaNo.Tests;

/// <summary>Complete, valid records that each test then breaks in one place.</summary>
static class Dados
{
    /// <summary>
    /// The net total is quantity × unit price + IPI value, so the defaults give 2 × 10 + 1 = 21.
    /// </summary>
    public static PedidoFVItemModel Item(string produto = "P1", decimal qtd = 2, decimal unitario = 10m, decimal ipi = 1m) => new()
    {
        Id_Produto = produto, Quantidade = qtd, ValorUnitario = unitario,
        TabelaPreco = new PedidoFVItemTabelaPreco { Id_TabelaPreco = "T1", Valor = unitario },
        Ipi = new IpiImposto { Aliquota = 5, Base = qtd * unitario, Valor = ipi },
        ValorTotalLiquido = qtd * unitario + ipi,
    };

    public static PedidoFVModel Pedido()
    {
        var pedido = new PedidoFVModel
        {
            Id_Cliente = "C1", Id_TipoPedido = "TP1", Id_Usuario = "U1", Id_Representante = "R1",
            Id_CondicaoPagamento = "CP1", Id_EnderecoEntrega = "E1",
        };
        pedido.Itens.Add(Item());
        // The second item adds 1 × 5.5 + 0 = 5.5, so the order's items sum to 26.5.
        pedido.Itens.Add(Item("P2", 1, 5.5m, 0m));
        // Setting ValorTotal from the items makes the order's total agree with its own
        // calculation. Tests that change items must recompute it or expect a total mismatch.
        pedido.ValorTotal = pedido.CalculaValorTotal();
        return pedido;
    }

    public static ClienteEnderecoModel Endereco(TipoEnderecoEnum tipo = TipoEnderecoEnum.Principal, EstadoEnum uf = EstadoEnum.SC)
    {
        var e = new ClienteEnderecoModel
        {
            Tipo = tipo, Logradouro = "Rua Felipe Schmidt", Numero = 100, Bairro = "Centro", Id_Cidade = "4205407",
            Estado = uf, Cep = "88010000", Telefone = "4833334444", Celular = "48999998888",
        };
        e.Emails.Add(new EmailModel { Email = "compras@cliente.com.br" });
        return e;
    }

    /// <summary>
    /// The defaults describe a legal entity with a CNPJ and an IE that the client tests show as
    /// valid for SC.
    /// </summary>
    public static ClienteModel Cliente(string cnpj = "11222333000181", string ie = "251040852")
    {
        var c = new ClienteModel { Nome = "Cliente Teste Ltda", TipoPessoa = TipoPessoaEnum.Juridica, Documento = cnpj, Documento2 = ie };
        c.Enderecos.Add(Endereco());
        return c;
    }
}
