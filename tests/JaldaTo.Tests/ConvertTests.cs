/*
 * Tests the To and TryTo conversion extensions across cultures, failure fallbacks, enums, GUIDs
 * and JSON, then the colour converters (hex, "r,g,b" and names) and the currency and line-break
 * text converters.
 */
using System.Drawing;
using System.Globalization;
using JaldaTo.Converter.Colors;
using JaldaTo.Converter.Currency;
using JaldaTo.Converter.Text;

namespace JaldaTo.Tests;

public class ConvertTests
{
    public enum Situacao { Ativo = 1, Inativo = 2 }
    public class Ponto { public int X { get; set; } public string Nome { get; set; } = ""; }

    [Fact]
    public void To_converts_numbers_dates_enums_and_json_by_culture()
    {
        var ptBr = new CultureInfo("pt-BR");
        // In pt-BR "." groups thousands and "," marks decimals.
        Assert.Equal(1234.56m, "1.234,56".To<decimal>(culture: ptBr));
        Assert.Equal(1234.56m, "1234.56".To<decimal>());
        // 3.9 becomes 3, so the conversion truncates; rounding would give 4.
        Assert.Equal(3, 3.9m.To<int>());
        // Text that does not parse gives default(int), 0, while TryTo reports the failure as
        // false.
        Assert.Equal(0, "abc".To<int>());
        Assert.False("abc".TryTo<int>(out _));
        Assert.Null("null".To<int?>());
        Assert.Equal("2,5", 2.5m.To<string>(culture: ptBr));
        Assert.Equal(new DateTime(2024, 3, 15), "15/03/2024".To<DateTime>(culture: ptBr));
        Assert.Equal("2024-03-15T10:20:30.000", new DateTime(2024, 3, 15, 10, 20, 30).To<string>());
        Assert.Equal(Situacao.Inativo, "inativo".To<Situacao>());
        Assert.Equal(Situacao.Ativo, 1.To<Situacao>());
        // An unknown name gives default(Situacao), 0, which is not a member of the enum.
        Assert.Equal(default, "outro".To<Situacao>());
        Assert.True("true".To<bool>());
        Assert.Equal(Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), "0f8fad5b-d9cb-469f-a165-70867728950e".To<Guid>());
        var ponto = "{\"X\":4,\"Nome\":\"a\"}".To<Ponto>();
        Assert.Equal(4, ponto.X);
        // An object converted to string is serialized as JSON.
        Assert.Contains("\"Nome\":\"b\"", new Ponto { Nome = "b" }.To<string>());
        Assert.Equal(12L, 12.To(typeof(long)));
    }

    [Fact]
    public void Colours_convert_from_hex_rgb_and_names()
    {
        // ToArgb values are compared because System.Drawing.Color equality also compares names, so
        // Color.Blue would not equal FromArgb(0, 0, 255).
        Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), "#FF0000".To<Color>().ToArgb());
        Assert.Equal(Color.FromArgb(255, 0, 128, 255).ToArgb(), "0,128,255".To<Color>().ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), "Blue".To<Color>().ToArgb());
        // The short form repeats each digit: 1, 2 and 3 become 0x11, 0x22 and 0x33, and alpha is
        // 255.
        Assert.Equal(Color.FromArgb(255, 0x11, 0x22, 0x33).ToArgb(), "#123".HexToColor()!.Value.ToArgb());
        Assert.Null(ColorHexConverter.HexToColor("zz"));
        // The hex is lowercase with alpha first: A=255, R=0, G=255, B=0 gives ff 00 ff 00.
        Assert.Equal("ff00ff00", ColorHexConverter.ColorToHex(Color.FromArgb(255, 0, 255, 0)));
        Assert.Equal(Color.FromArgb(255, 0, 255, 0).ToArgb(), ColorHexConverter.HexToColor("ff00ff00")!.Value.ToArgb());
    }

    [Fact]
    public void Currency_and_text_converters()
    {
        // CurrentCulture is state shared by the whole thread, so it is restored in finally even if
        // an assertion fails.
        var saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            // Culture data may put a no-break or narrow no-break space after "R$", so both are
            // turned into plain spaces before comparing.
            Assert.Equal("R$ 1.234,50", CurrencyConverter.ToString(1234.5m).Replace('\u00a0', ' ').Replace('\u202f', ' '));
            Assert.Equal(1234.5m, CurrencyConverter.ToDecimal("R$ 1.234,50"));
            // Text with no number converts to 0m rather than throwing.
            Assert.Equal(0m, CurrencyConverter.ToDecimal("sem valor"));
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
        // Each CRLF-separated line becomes its own paragraph.
        Assert.Equal("<p>um</p><p>dois</p>", StringConverter.ConvertBreakLineToHtml("um\r\ndois"));
    }
}
