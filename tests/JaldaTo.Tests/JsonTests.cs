/*
 * Checks the library's JSON helpers built on System.Text.Json: the JsonLib extension methods and
 * their lenient reading, the Newtonsoft-style JsonConvert in NewtonsoftMigrate, and the number,
 * string and date converters set alone in JsonSerializerOptions. Pedido nests itself through Itens
 * and mixes text, number and nullable fields for these round trips.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using JaldaTo.Json;
using NewtonsoftMigrate = JaldaTo.Json.NewtonsoftMigrate;

namespace JaldaTo.Tests;

public class JsonTests
{
    public class Pedido
    {
        public string Id { get; set; } = "";
        public decimal Valor { get; set; }
        public int Quantidade { get; set; }
        public double? Peso { get; set; }
        public string? Obs { get; set; }
        public string Codigo { get; set; } = "";
        public List<Pedido> Itens { get; set; } = new();
    }

    [Fact]
    public async Task JsonLib_round_trips_and_is_lenient_on_input()
    {
        var p = new Pedido { Id = "1", Valor = 10.5m, Quantidade = 2, Obs = "ação", Itens = { new Pedido { Id = "2" } } };
        var json = p.JsonSerialize();
        Assert.Contains("\"Obs\":\"ação\"", json);
        Assert.Contains("\"Valor\":10.5", json);
        var back = json.JsonDeserialize<Pedido>()!;
        Assert.Equal(10.5m, back.Valor);
        Assert.Equal("2", back.Itens[0].Id);

        // case-insensitive names, numbers as text, text as numbers
        var loose = "{\"id\":\"9\",\"valor\":\"3.25\",\"quantidade\":\"4\",\"peso\":1.5,\"codigo\":123}".JsonDeserialize<Pedido>()!;
        Assert.Equal(("9", 3.25m, 4, 1.5, "123"), (loose.Id, loose.Valor, loose.Quantidade, loose.Peso, loose.Codigo));
        // Empty input gives null rather than an exception.
        Assert.Null("".JsonDeserialize<Pedido>());
        // Text that is not a number still fails for an int; only the field name must show up in
        // the message, inner message or path.
        var ex = Assert.ThrowsAny<JsonException>(() => "{\"Quantidade\":\"x\"}".JsonDeserialize<Pedido>());
        Assert.Contains("Quantidade", ex.Message + ex.InnerException?.Message + ex.Path);

        Assert.Equal("1", (await json.JsonDeserializeAsync<Pedido>()).Id);
        Assert.Equal(json, await p.JsonSerializeAsync());
        Assert.Equal(typeof(Pedido), JsonLib.JsonDeserialize(json, typeof(Pedido))!.GetType());
    }

    [Fact]
    public void Newtonsoft_style_JsonConvert_and_number_string_date_converters()
    {
        var p = new Pedido { Id = "1" };
        // Nulls are written by default and left out with NullValueHandling.Ignore.
        Assert.Contains("\"Obs\":null", NewtonsoftMigrate.JsonConvert.SerializeObject(p));
        var settings = new NewtonsoftMigrate.JsonSerializerSettings { NullValueHandling = NewtonsoftMigrate.NullValueHandling.Ignore };
        Assert.DoesNotContain("Obs", NewtonsoftMigrate.JsonConvert.SerializeObject(p, settings));
        Assert.Equal("1", NewtonsoftMigrate.JsonConvert.DeserializeObject<Pedido>("{\"Id\":\"1\"}").Id);
        Assert.IsType<Pedido>(NewtonsoftMigrate.JsonConvert.DeserializeObject("{}", typeof(Pedido)));

        // The number converter reads quoted numbers and 3.0 into an int, writes mixed numeric
        // types as plain numbers, writes NaN as a string, and still rejects true.
        var numbers = new JsonSerializerOptions { Converters = { new NumberJsonConvert() } };
        Assert.Equal(7.5, JsonSerializer.Deserialize<double>("\"7.5\"", numbers));
        Assert.Equal(3, JsonSerializer.Deserialize<int>("3.0", numbers));
        Assert.Equal("[1,2.5,3]", JsonSerializer.Serialize(new object[] { 1, 2.5m, 3L }, numbers));
        Assert.Equal("\"NaN\"", JsonSerializer.Serialize(double.NaN, numbers));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<int>("true", numbers));

        // Any JSON value, number or object, is read into a string as its raw text.
        var strings = new JsonSerializerOptions { Converters = { new StringJsonConverter() } };
        Assert.Equal("42", JsonSerializer.Deserialize<string>("42", strings));
        Assert.Equal("{\"a\":1}", JsonSerializer.Deserialize<string>("{\"a\":1}", strings));
        var skipDefaults = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault, Converters = { new StringJsonConverter() } };
        // An empty string is not the null default of string, so Id is still written under
        // WhenWritingDefault.
        Assert.Equal("{\"Id\":\"\"}", JsonSerializer.Serialize(new { Id = "" }, skipDefaults));

        var dates = new JsonSerializerOptions { Converters = { new StringDateScapeConverter() } };
        Assert.Equal("\"2024\u201303\u201315\"", JsonSerializer.Serialize("2024-03-15", dates).Replace("\\u2013", "\u2013"));
        Assert.Equal("\"1-2\"", JsonSerializer.Serialize("1-2", dates));
    }
}
