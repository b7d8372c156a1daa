/*
 * Checks the values that order items, orders, delivery runs, flex balances and client records
 * derive from their own fields. It also checks the change notifications raised for those values,
 * the display masks and how the theme serialises to JSON. Every test builds its models directly,
 * without services or validators.
 */
using System.ComponentModel;
using System.Text.Json;
using JaldaTo.Applications;
using TaldaNo.Enderecos;
using TaldaNo.Pedidos;
using TaldaNo.Pessoas;
using Xunit;

namespace TaldaNo.Tests;

public class TotaisEMascarasTests
{
    [Fact]
    public void Item_totals_before_taxes_apply_the_discount_and_treat_zero_quantity_as_one()
    {
        // Gross is 4 × 12.5 = 50. Net adds the −5 adjustment to give 45, and the net unit price is
        // 45 / 4 = 11.25.
        var item = new PedidoFVItemModel { Quantidade = 4, ValorUnitario = 12.5m, DescontoAcrescimo = -5m };
        Assert.Equal(50m, item.ValorTotalBrutoSemImpostos);
        Assert.Equal(45m, item.ValorTotalLiquidoSemImpostos);
        Assert.Equal(11.25m, item.ValorUnitarioLiquidoSemImpostos);

        // With quantity 0 the gross is computed as for quantity 1, giving 12.5. The net unit price
        // is 12.5 − 5 = 7.5.
        item.Quantidade = 0;
        Assert.Equal(12.5m, item.ValorTotalBrutoSemImpostos);
        Assert.Equal(7.5m, item.ValorUnitarioLiquidoSemImpostos);
    }

    [Fact]
    public void Changing_quantity_or_price_notifies_the_derived_totals()
    {
        var item = new PedidoFVItemModel();
        var nomes = new List<string>();
        ((INotifyPropertyChanged)item).PropertyChanged += (_, e) => nomes.Add(e.PropertyName);
        item.Quantidade = 2;
        item.DescontoAcrescimo = 1;
        // Each setter raises its derived totals before its own name. The adjustment does not touch
        // the gross total, so only two derived names precede "DescontoAcrescimo".
        Assert.Equal(new[] { "ValorTotalBrutoSemImpostos", "ValorTotalLiquidoSemImpostos", "ValorUnitarioLiquidoSemImpostos", "Quantidade",
            "ValorTotalLiquidoSemImpostos", "ValorUnitarioLiquidoSemImpostos", "DescontoAcrescimo" }, nomes);
    }

    [Fact]
    public void Adding_an_invoice_to_a_delivery_run_notifies_its_totals()
    {
        var carga = new TaldaNo.ConferenciaEntrega.Models.CargaEntregaModel();
        var nomes = new List<string>();
        carga.PropertyChanged += (_, e) => nomes.Add(e.PropertyName);
        // Adding to Notas alone raises the three totals, so the run reacts to changes in its list.
        carga.Notas.Add(new TaldaNo.ConferenciaEntrega.Models.NotaFiscalEntregaModel { PesoTotal = 2.5, QuantidadeVolume = 3 });
        Assert.Equal(new[] { "PesoTotal", "VolumeTotal", "QuantidadeNota" }, nomes);
        Assert.Equal((2.5, 3, 1), (carga.PesoTotal, carga.VolumeTotal, carga.QuantidadeNota));
    }

    [Theory]
    [InlineData(1.0, 3.0, 33.33)]
    [InlineData(5.0, 40.0, 12.5)]
    [InlineData(5.0, 0.0, 0.0)]
    [InlineData(null, 100.0, 0.0)]
    [InlineData(5.0, null, 0.0)]
    public void St_rate_is_the_st_value_as_a_percentage_of_the_total(double? st, double? total, double aliquota)
    {
        Assert.Equal((decimal)aliquota, StImposto.ApuraAliquota(st, total));
        // The decimal overload must give the same results as the double one.
        Assert.Equal((decimal)aliquota, StImposto.ApuraAliquota((decimal?)st, (decimal?)total));
    }

    [Fact]
    public void Order_total_is_the_rounded_sum_of_item_net_totals()
    {
        var pedido = new PedidoFVModel();
        // Each new order gets a non-empty Id that differs between instances.
        Assert.False(string.IsNullOrEmpty(pedido.Id));
        Assert.NotEqual(pedido.Id, new PedidoFVModel().Id);
        pedido.Itens.Add(new PedidoFVItemModel { ValorTotalLiquido = 10.004m });
        pedido.Itens.Add(new PedidoFVItemModel { ValorTotalLiquido = 5.5m });
        // 10.004 + 5.5 = 15.504, which rounds to 15.5.
        Assert.Equal(15.5m, pedido.CalculaValorTotal());
    }

    [Fact]
    public void Flex_balance_total_clone_and_clean()
    {
        var saldo = new SaldoFlexModel();
        saldo.Clone(new SaldoFlexModel { Id = "S1", Id_Representante = "R1", SaldoAtual = 100m, SaldoAberto = -30m });
        // Clone copies the fields, and the total is current plus open balance: 100 + (−30) = 70.
        Assert.Equal(("S1", "R1", 70m), (saldo.Id, saldo.Id_Representante, saldo.SaldoTotal));
        saldo.Clean();
        // Clean resets the representative id to an empty string, so the total drops to 0.
        Assert.Equal(("", 0m), (saldo.Id_Representante, saldo.SaldoTotal));
    }

    [Fact]
    public void Document_cep_and_phone_masks()
    {
        var juridica = new ClienteModel { TipoPessoa = TipoPessoaEnum.Juridica, Documento = "11222333000181", Documento2 = "251040852" };
        Assert.Equal("11.222.333/0001-81", juridica.DocumentoComMascara);
        // A legal entity's IE is shown as stored, while an individual's second document gets a
        // mask.
        Assert.Equal("251040852", juridica.Documento2ComMascara);
        var fisica = new ClienteModel { TipoPessoa = TipoPessoaEnum.Fisica, Documento = "52998224725", Documento2 = "123456789" };
        Assert.Equal("529.982.247-25", fisica.DocumentoComMascara);
        Assert.Equal("12.345.678-9", fisica.Documento2ComMascara);

        var endereco = new ClienteEnderecoModel { Cep = "88010000", Telefone = "4833334444", Celular = "48999998888" };
        Assert.Equal(("88.010-000", "(48) 3333-4444", "(48) 99999-8888"), (endereco.CepComMascara, endereco.TelefoneComMascara, endereco.CelularComMascara));

        // Setting the masked contact properties stores the digits only, and reading the mask back
        // rebuilds the same text.
        var contato = new ClienteContatoModel { TelefoneComMascara = "(48) 3333-4444", CelularComMascara = "(48) 99999-8888" };
        Assert.Equal(("4833334444", "48999998888"), (contato.Telefone, contato.Celular));
        Assert.Equal("(48) 3333-4444", contato.TelefoneComMascara);
    }

    [Fact]
    public void Theme_colours_travel_as_hex_in_json()
    {
        string json = JsonSerializer.Serialize(TemaStyle.GetTemaDefault());
        // Colours are written as an #AARRGGBB hex string, and reading them back gives the same
        // ARGB value.
        Assert.Contains("\"NavigationBarColor\":\"#FF1565C0\"", json);
        var lido = JsonSerializer.Deserialize<TemaStyle>(json);
        Assert.Equal(TemaStyle.GetTemaDefault().NavigationBarColor.ToArgb(), lido.NavigationBarColor.ToArgb());
    }
}
