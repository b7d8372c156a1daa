/*
 * Exercises the JaldaTo utility extensions with xUnit tests. They cover emptiness and fallback
 * checks, object cloning and diffing, string masking and extraction, dictionary, async-collection
 * and thread helpers, stream copies, the daily password, OpenStreetMap distance, grouping and map
 * HTML, XML and SOAP wrapping, and program and vendor information. Each test builds its own inputs
 * and asserts on the results directly, sharing only the small Pessoa, Cliente and Cor types. The
 * program test sets a static override and resets it in a finally.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;
using JaldaTo.Applications;
using JaldaTo.Exceptions.RegistraValmelor;
using JaldaTo.Integrations.OpenStreetMap;
using JaldaTo.Utils;
using JaldaTo.Utils.Types.Collections;
using JaldaTo.Tasks;
using JaldaTo.Valmelor;

namespace JaldaTo.Tests;

public class UtilityTests
{
    public class Pessoa
    {
        public string Nome { get; set; } = "";
        public int Idade { get; set; }
    }

    public class Cliente : Pessoa { }

    public enum Cor { [Description("Vermelho vivo")] Vermelho, Azul }

    [Fact]
    public void Object_and_string_extensions()
    {
        Assert.True(((string?)null).IsEmpty());
        Assert.True(" ".IsEmpty());
        // Zero numbers and default(DateTime) count as empty, like null or whitespace strings,
        // while a new Pessoa with default values does not, as the next assertions check.
        Assert.True(0.IsEmpty() && 0.0.IsEmpty() && 0L.IsEmpty() && default(DateTime).IsEmpty());
        Assert.True(new List<int>().IsEmpty() && new Dictionary<string, int>().IsEmpty() && new MemoryStream().IsEmpty() && new HashSet<int>().IsEmpty());
        Assert.False(new Pessoa().IsEmpty() || "a".IsEmpty() || 1.IsEmpty() || new[] { 1 }.IsEmpty());
        Assert.True(ObjectExtension.IsEmpty<string>(""));
        Assert.Equal("padrão", "".OrValue("padrão"));
        Assert.Equal(5, 0.OrValue(5));
        Assert.True(3.InList(1, 2, 3) && 5.Between(1, 10) && !11.Between(1, 10));
        // IsPrimitive is asserted true for the Type of an enum as well as for values such as 42
        // and "x".
        Assert.True(42.IsPrimitive() && "x".IsPrimitive() && !new Pessoa().IsPrimitive() && typeof(Cor).IsPrimitive());
        var ana = new Pessoa { Nome = "Ana", Idade = 30 };
        var clone = ana.Clone()!;
        Assert.NotSame(ana, clone);
        Assert.Equal("Ana", clone.Nome);
        clone.Idade = 31;
        // Diferenca reports each differing property as name, old value and new value; only Idade
        // changed, so exactly one line results.
        Assert.Equal("Propriedade Idade: 30 > 31", ana.Diferenca(clone).Trim());

        Assert.Equal("12345678000195", "12.345.678/0001-95".ApenasNumeros());
        Assert.Equal("12.345.678/0001-95", "12345678000195".ApplyMask("##.###.###/####-##"));
        Assert.Equal("(11) 98765-4321", "11987654321".ApplyMask("(##) #####-####"));
        // The input's own hyphen does not shift the digits: the result equals masking the bare
        // digits 12345678.
        Assert.Equal("12.345-678", "12345-678".ApplyMask("##.###-###"));
        // Output stops when the input runs out, so trailing literals are dropped: three digits
        // give "12.3".
        Assert.Equal("12.3", "123".ApplyMask("##.###-###"));
        Assert.Equal("", ((string?)null).ApplyMask("##"));
        Assert.Equal("a - b", "a".StrCat(" - ", "b"));
        // When the left side is empty, StrCat leaves out the separator too.
        Assert.Equal("b", "".StrCat(" - ", "b"));
        Assert.Equal("a, b", StringExtension.Concat("a", ", ", "b"));
        Assert.Equal("meio", "<p>meio</p>".Extract("<p>", "</p>"));
        Assert.Null("abc".Extract("x", "c"));
        // With a null start, Extract reads from the beginning; a missing end marker returns the
        // whole string, while a missing start marker gives null.
        Assert.Equal("Rua A - até 100", "Rua A - até 100".Extract(null, "- de"));
        Assert.Equal("Rua A ", "Rua A - até 100".Extract(null, "- até"));
        // ItemSplit trims the chosen piece: index 1 of "a; b ;c" is " b ", which comes back as
        // "b".
        Assert.Equal("b", "a; b ;c".ItemSplit(";", 1));
        Assert.Equal("007", 7.StrZero(3));
        Assert.Equal("&lt;b&gt;", "<b>".EscapeToHtml());
        Assert.Equal("a, b", new[] { "a", "b" }.JoinToString(", "));
        Assert.Equal(new[] { Cor.Vermelho, Cor.Azul }, EnumUtil.GetValues<Cor>());
        Assert.Equal("Vermelho vivo", Cor.Vermelho.GetDescription());
        Assert.Equal("Nome", PropertyUtil.GetPropertyName<Pessoa, string>(p => p.Nome));
        Assert.IsType<List<Pessoa>>(ListUtil.CreateListFromType(typeof(Pessoa)));
        Expression<Func<Pessoa, bool>> porNome = p => p.Nome == "Ana";
        Assert.Single(porNome.Parameters);
        Expression<Func<Pessoa, bool>> aninhada = p => new[] { 30 }.Any(i => i == p.Idade) && p.Nome == "Ana";
        // ConvertTypeParameter retypes the parameter from Pessoa to Cliente, including its use
        // inside the nested lambda passed to Any, so the compiled delegate takes a Cliente.
        var convertida = (Func<Cliente, bool>)aninhada.ConvertTypeParameter(typeof(Pessoa), typeof(Cliente)).Compile();
        Assert.True(convertida(new Cliente { Nome = "Ana", Idade = 30 }));
        Assert.Equal(2, 1.25m.DecimalDigits());
    }

    [Fact]
    public async Task Collections_dictionaries_streams_and_tasks()
    {
        var dic = new Dictionary<string, object?>();
        // The third argument lets Add overwrite an existing key instead of throwing, so the second
        // call leaves 2.
        dic.Add("a", 1, true);
        dic.Add("a", 2, true);
        Assert.Equal(2, dic["a"]);
        System.Collections.IDictionary data = new Dictionary<string, object>();
        var lista = data.GetOrAdd("lista", new List<int> { 1 });
        // On a second call GetOrAdd returns the stored list and ignores the new default.
        Assert.Same(lista, data.GetOrAdd("lista", new List<int>()));
        data.AddRange(new Dictionary<string, object> { ["b"] = true });
        Assert.True(data.LibGetValueOrDefault("b", false));
        Assert.False(data.LibGetValueOrDefault("c", false));

        var soma = 0;
        await new[] { 1, 2, 3 }.ForEachAsync(async n => { await Task.Yield(); soma += n; });
        await Enumerable.Range(1, 20).ForEachParallelAsync(async n => { await Task.Delay(1); Interlocked.Add(ref soma, n); });
        // The sequential loop adds 1+2+3 = 6 and the parallel one adds 1..20 = 210, giving 216.
        // The parallel callbacks can overlap, hence Interlocked.
        Assert.Equal(216, soma);
        var falhas = await Assert.ThrowsAsync<AggregateException>(() =>
            new[] { 1, 2 }.ForEachParallelAsync(n => Task.FromException(new InvalidOperationException(n.ToString()))));
        // ForEachParallelAsync gathers both failures into one AggregateException instead of
        // stopping at the first.
        Assert.Equal(2, falhas.InnerExceptions.Count);
        Assert.Equal(new[] { 2, 4 }, await new[] { 1, 2 }.SelectAsync(n => Task.FromResult(n * 2)));
        Assert.Equal(3, new[] { 1, 2, 3 }.ToObservableCollection().Count);
        Assert.Equal(7, TaskUtil.RunSync(async () => { await Task.Delay(1); return 7; }));
        int antes = 0, depois = 0;
        // Starts non-null so the assertion below proves that the code after ChangeThread saw no
        // context.
        SynchronizationContext? contexto = new();
        var telaThread = new Thread(() =>
        {
            // A SynchronizationContext installed on this thread stands in for a UI thread. After
            // ChangeThread the continuation must run on another thread with Current null.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            antes = Environment.CurrentManagedThreadId;
            Func<Task> trabalho = async () =>
            {
                await TaskUtil.ChangeThread();
                (depois, contexto) = (Environment.CurrentManagedThreadId, SynchronizationContext.Current);
            };
            trabalho().Wait();
        });
        telaThread.Start();
        telaThread.Join();
        Assert.NotEqual(antes, depois);
        Assert.Null(contexto);

        // Position 2 checks that CreateMemoryStream copies the whole source, not just the
        // remaining bytes, and leaves the copy at 0.
        var source = new MemoryStream(new byte[] { 1, 2, 3 }) { Position = 2 };
        var copy = await source.CreateMemoryStream();
        Assert.Equal(new byte[] { 1, 2, 3 }, await copy.ToArray());
        Assert.Equal(0, copy.Position);
        Assert.Equal("texto", new StreamReader("texto".ToStream()).ReadToEnd());
        // Looks up an embedded resource by name in the assembly that holds HtmlExcecao.
        using var html = typeof(HtmlExcecao).Assembly.GetResourceStream("InformacaoExcecao.html");
        Assert.NotNull(html);
    }

    [Theory]
    [InlineData(2024, 3, 15, "HJGMHH")]
    [InlineData(2025, 1, 1, "EFEIFE")]
    [InlineData(2025, 12, 31, "HGFIHJ")]
    [InlineData(2026, 12, 9, "EGFIEJ")]
    public void SenhaDoDia_gives_the_password_of_the_date(int y, int m, int d, string senha)
    {
        Assert.Equal(senha, SenhaDoDia.GetSenha(new DateTime(y, m, d)));
    }

    [Fact]
    public void OpenStreetMap_distance_grouping_and_page()
    {
        // São Paulo (Sé) to Rio de Janeiro (Centro): about 357 km
        var km = LibOpenStreetMap.CalculoHaversine(-23.5505, -46.6333, -22.9068, -43.1729) / 1000;
        // CalculoHaversine returns meters; dividing by 1000 gives km, checked against a range
        // rather than an exact value.
        Assert.InRange(km, 355, 362);
        Assert.Equal(0, LibOpenStreetMap.CalculoHaversine(1, 1, 1, 1));

        var pontos = new List<OpenStreetMapModel>
        {
            new() { Latitude = -23.5505, Longitude = -46.6333, Label = "A" },
            new() { Latitude = -23.5506, Longitude = -46.6334, Label = "B" },
            new() { Latitude = -22.9068, Longitude = -43.1729, Label = "C" },
            new() { Latitude = -22.9068, Longitude = -43.1730, Label = "D" },
        };
        // A and B, and likewise C and D, lie within the 50 threshold of each other, so each pair
        // merges and their labels concatenate, while the two cities stay apart.
        var grupos = LibOpenStreetMap.AgruparCoordenadas(pontos, 50);
        Assert.Equal(new[] { "AB", "CD" }, grupos.Select(g => g.Label));

        var html = LibOpenStreetMap.GetMapByLocations(new List<OpenStreetMapModel>
        {
            new() { Latitude = -23.5, Longitude = -46.25, Label = "Loja \"1\"" },
            new() { Latitude = 1, Longitude = 2, Label = "x", Icone = new MapIconModel { IconUrl = "i.png", IconSizeX = 10 } },
        });
        Assert.Contains("L.marker([-23.5, -46.25])", html);
        // Quotes in a label are escaped with backslashes inside the generated JavaScript.
        Assert.Contains("Loja \\\"1\\\"", html);
        // An unset IconSizeY appears as 0 in the icon size.
        Assert.Contains("L.icon({ iconUrl: 'i.png', iconSize: [10, 0]", html);
        // With two markers, the page collects every marker's position into latlngs, and the merge
        // placeholder must have been replaced.
        Assert.Contains("var latlngs = [marker0.getLatLng(), marker1.getLatLng() ];", html);
        Assert.DoesNotContain("[HTML_MESCLADO]", html);
    }

    [Fact]
    public void Xml_serialization_and_soap_envelope()
    {
        var xml = new Pessoa { Nome = "Ana", Idade = 3 }.XmlSerialize();
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
        Assert.Equal("Ana", xml.XmlDeserialize<Pessoa>().Nome);

        var corpo = "<consulta xmlns=\"urn:cep\"><cep>01001000</cep></consulta>".ToXmlDocument();
        // GerarSoap wraps the document in a SOAP 1.2 envelope, inside an element named by the
        // first argument and using the second as its namespace.
        var soap = corpo.GerarSoap("consultaCEP", "urn:svc");
        Assert.Contains("<soap12:Envelope", soap);
        Assert.Contains("<consultaCEP xmlns=\"urn:svc\">", soap);
        var doc = soap.ToXmlDocument();
        // RemoverSoap unwraps the envelope to the body content. Given the operation name and
        // addXmlHeader it prefixes an XML declaration, and on a document with no envelope it
        // throws InvalidOperationException.
        Assert.Contains("<cep>01001000</cep>", doc.RemoverSoap());
        Assert.StartsWith("<?xml", doc.RemoverSoap("consultaCEP", addXmlHeader: true));
        Assert.Throws<InvalidOperationException>(() => "<a/>".ToXmlDocument().RemoverSoap());
        using var reader = new StreamReader(doc.ToStream());
        Assert.Contains("Envelope", reader.ReadToEnd());
    }

    [Fact]
    public void Program_info_and_vendor_checks()
    {
        Assert.False(ProgramUtil.GetPathProgram().IsEmpty());
        Assert.Matches(@"^\d+\.\d+", ProgramUtil.GetDotnetVersion());
        Assert.Contains(".NET", ProgramUtil.GetDotnetFriendlyName());
        // The test host is not a known program, so detection gives NAO_IDENTIFICADO until
        // CustomCurrentProgramEnum overrides it. That override is static, so it is reset in
        // finally.
        Assert.Equal(ProgramasEnum.NAO_IDENTIFICADO, ProgramUtil.GetCurrentProgramEnum());
        ProgramUtil.CustomCurrentProgramEnum = ProgramasEnum.Caronte;
        try { Assert.Equal(ProgramasEnum.Caronte, ProgramUtil.GetCurrentProgramEnum()); }
        finally { ProgramUtil.CustomCurrentProgramEnum = null; }
        Assert.False(typeof(UtilityTests).Assembly.IsValmelorAssembly());
        Assert.Equal("0 - Contratação do Frete por conta do Remetente (CIF)", JaldaTo.TipoFreteNFe.TipoFrete.GetDescricao(JaldaTo.TipoFreteNFe.TipoFreteEnum.CIF));
        Assert.StartsWith("9 -", JaldaTo.TipoFreteNFe.TipoFrete.GetDescricao(JaldaTo.TipoFreteNFe.TipoFreteEnum.SemFrete));
    }
}
