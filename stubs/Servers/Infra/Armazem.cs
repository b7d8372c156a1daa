// Stand-in for the company's API: the data store. Collections of JSON documents seeded from
// Dados/colecoes/*.json, kept in memory, and written to <pasta de dados>/estado/ when a data folder is given.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers.Infra;

public class Armazem
{
    private readonly Dictionary<string, List<JsonObject>> Colecoes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, byte[]> Arquivos = new(StringComparer.OrdinalIgnoreCase);
    private readonly object Trava = new();

    /// <summary>Folder of the seed files (Dados/ beside the assembly).</summary>
    public string PastaSementes { get; }
    /// <summary>Folder where posted data is kept between runs; null = memory only.</summary>
    public string PastaDados { get; }
    public DateTime Inicio { get; } = DateTime.Now.AddTicks(-(DateTime.Now.Ticks % TimeSpan.TicksPerSecond));
    public Config Config { get; }

    public Armazem(string pPastaSementes, string pPastaDados)
    {
        PastaSementes = pPastaSementes;
        PastaDados = pPastaDados;
        Config = Config.Carregar(Path.Combine(pPastaSementes, "config.json"), Path.Combine(pPastaSementes, "enums.json"));

        string pastaColecoes = Path.Combine(pPastaSementes, "colecoes");
        if (Directory.Exists(pastaColecoes))
            foreach (string arq in Directory.GetFiles(pastaColecoes, "*.json"))
                Colecoes[Path.GetFileNameWithoutExtension(arq)] = LerLista(arq, true);

        if (PastaDados != null)
        {
            string estado = Path.Combine(PastaDados, "estado");
            if (Directory.Exists(estado))
                foreach (string arq in Directory.GetFiles(estado, "*.json"))
                    Colecoes[Path.GetFileNameWithoutExtension(arq)] = LerLista(arq, false);
        }
    }

    /// <summary>Reads a JSON file of the seed folder (not a collection), with relative dates resolved.</summary>
    public JsonNode LerSemente(string pArquivo)
    {
        string caminho = Path.Combine(PastaSementes, pArquivo);
        if (!File.Exists(caminho)) return null;
        return Jd.Parse(ResolverDatas(File.ReadAllText(caminho)));
    }

    private List<JsonObject> LerLista(string pArquivo, bool pSemente)
    {
        string texto = File.ReadAllText(pArquivo);
        if (pSemente) texto = ResolverDatas(texto);
        var lista = new List<JsonObject>();
        if (Jd.Parse(texto) is JsonArray a)
            foreach (var item in a)
                if (item is JsonObject o)
                {
                    var c = (JsonObject)o.DeepClone();
                    if (pSemente && Jd.Get(c, "DateUpdated") == null) Jd.Set(c, "DateUpdated", Jd.DataIso(Inicio));
                    lista.Add(c);
                }
        return lista;
    }

    private static readonly Regex DataRelativa = new(@"""@(-?\d+)d(?: (\d{2}):(\d{2}))?""");

    /// <summary>Seed files write dates relative to the start as "@-10d" or "@-10d 14:30".</summary>
    public string ResolverDatas(string pTexto)
    {
        return DataRelativa.Replace(pTexto, m =>
        {
            DateTime d = Inicio.Date.AddDays(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
            d = m.Groups[2].Success
                ? d.AddHours(int.Parse(m.Groups[2].Value)).AddMinutes(int.Parse(m.Groups[3].Value))
                : d.AddHours(9);
            return "\"" + Jd.DataIso(d) + "\"";
        });
    }

    public List<JsonObject> Todos(string pColecao)
    {
        lock (Trava)
        {
            return Colecoes.TryGetValue(pColecao, out var l) ? l.ToList() : new List<JsonObject>();
        }
    }

    public JsonObject Buscar(string pColecao, string pId)
    {
        if (string.IsNullOrEmpty(pId)) return null;
        lock (Trava)
        {
            if (!Colecoes.TryGetValue(pColecao, out var l)) return null;
            return l.FirstOrDefault(d => string.Equals(Jd.Str(d, "Id"), pId, StringComparison.OrdinalIgnoreCase));
        }
    }

    public JsonObject BuscarPor(string pColecao, string pCampo, string pValor)
    {
        lock (Trava)
        {
            if (!Colecoes.TryGetValue(pColecao, out var l)) return null;
            return l.FirstOrDefault(d => string.Equals(Jd.Str(d, pCampo), pValor, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Inserts or replaces (by Id) a document, stamping DateUpdated, and saves the collection.</summary>
    public JsonObject Gravar(string pColecao, JsonObject pDoc, bool pCarimbar = true)
    {
        // a stored document is only read afterwards: keep a fully built copy, safe to read from many requests
        pDoc = (JsonObject)pDoc.DeepClone();
        lock (Trava)
        {
            if (!Colecoes.TryGetValue(pColecao, out var l)) Colecoes[pColecao] = l = new List<JsonObject>();
            string id = Jd.Str(pDoc, "Id");
            if (string.IsNullOrEmpty(id))
            {
                id = NovoIdSemTrava(l);
                Jd.Set(pDoc, "Id", id);
            }
            if (pCarimbar) Jd.Set(pDoc, "DateUpdated", Jd.Agora());
            int pos = l.FindIndex(d => string.Equals(Jd.Str(d, "Id"), id, StringComparison.OrdinalIgnoreCase));
            if (pos >= 0) l[pos] = pDoc; else l.Add(pDoc);
            Salvar(pColecao, l);
            return pDoc;
        }
    }

    public bool Remover(string pColecao, string pId)
    {
        lock (Trava)
        {
            if (!Colecoes.TryGetValue(pColecao, out var l)) return false;
            int n = l.RemoveAll(d => string.Equals(Jd.Str(d, "Id"), pId, StringComparison.OrdinalIgnoreCase));
            if (n > 0) Salvar(pColecao, l);
            return n > 0;
        }
    }

    private static string NovoIdSemTrava(List<JsonObject> l)
    {
        long max = 0;
        foreach (var d in l)
            if (long.TryParse(Jd.Str(d, "Id"), out long n) && n > max) max = n;
        return (max + 1).ToString(CultureInfo.InvariantCulture);
    }

    private static long Sequencia = 1000;
    /// <summary>A new id for a nested record (address, contact, item...).</summary>
    public static string NovoIdInterno(string pPrefixo) => pPrefixo + Interlocked.Increment(ref Sequencia).ToString(CultureInfo.InvariantCulture);

    private void Salvar(string pColecao, List<JsonObject> l)
    {
        if (PastaDados == null) return;
        string estado = Path.Combine(PastaDados, "estado");
        Directory.CreateDirectory(estado);
        var a = new JsonArray();
        foreach (var d in l) a.Add(d.DeepClone());
        File.WriteAllText(Path.Combine(estado, pColecao + ".json"), Jd.Serializar(a, true));
    }

    // ---- files (uploaded screenshots, database backups, crash images) ----

    public void GravarArquivo(string pNome, byte[] pConteudo)
    {
        lock (Trava)
        {
            Arquivos[pNome] = pConteudo;
            if (PastaDados != null)
            {
                string caminho = Path.Combine(PastaDados, "arquivos", pNome.Replace('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(caminho));
                File.WriteAllBytes(caminho, pConteudo);
            }
        }
    }

    public byte[] LerArquivo(string pNome)
    {
        lock (Trava)
        {
            if (Arquivos.TryGetValue(pNome, out var b)) return b;
        }
        if (PastaDados != null)
        {
            string caminho = Path.Combine(PastaDados, "arquivos", pNome);
            if (File.Exists(caminho)) return File.ReadAllBytes(caminho);
        }
        return null;
    }

    public List<string> ListarArquivos(string pPrefixo)
    {
        lock (Trava)
        {
            return Arquivos.Keys.Where(k => k.StartsWith(pPrefixo, StringComparison.OrdinalIgnoreCase)).OrderBy(k => k).ToList();
        }
    }
}

/// <summary>Settings of the servers (Dados/config.json) and the enum tables (Dados/enums.json).</summary>
public class Config
{
    public JsonObject Dados { get; private set; } = new();
    /// <summary>Field name (or "colecao:Campo") → the enum's members and their numbers.</summary>
    public Dictionary<string, EnumMapa> Enums { get; } = new(StringComparer.OrdinalIgnoreCase);

    public int LimiteMaximoPagina => (int)Jd.Dec(Dados, "LimiteMaximoPagina", 50);
    public int LimitePadraoPagina => (int)Jd.Dec(Dados, "LimitePadraoPagina", 500);
    public bool EnumsComoNumero => Jd.Bool(Dados, "EnumsComoNumero", true);
    public int ValidadeTokenHoras => (int)Jd.Dec(Dados, "ValidadeTokenHoras", 720);
    /// <summary>"Original" (default): names as stored, the C# names that the app's JsonLib writes;
    /// "camelCase": JsonLib's DefaultNamingPolicy.</summary>
    public JsonNamingPolicy Politica => (Jd.Str(Dados, "NomesJson") ?? "Original").ToLowerInvariant() switch
    {
        "camelcase" => JsonNamingPolicy.CamelCase,
        _ => null,
    };

    public static Config Carregar(string pArquivoConfig, string pArquivoEnums)
    {
        var c = new Config();
        if (File.Exists(pArquivoConfig)) c.Dados = Jd.Obj(File.ReadAllText(pArquivoConfig)) ?? new JsonObject();
        if (File.Exists(pArquivoEnums) && Jd.Obj(File.ReadAllText(pArquivoEnums)) is JsonObject e)
            foreach (var kv in e)
            {
                var m = new EnumMapa();
                if (kv.Value is JsonArray a)
                    for (int i = 0; i < a.Count; i++) m.Add(Jd.Texto(a[i]), i);
                else if (kv.Value is JsonObject o)
                    foreach (var x in o) m.Add(x.Key, (int)(Jd.Numero(x.Value) ?? 0));
                foreach (string campo in kv.Key.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
                    c.Enums[campo] = m;
            }
        return c;
    }

    public EnumMapa EnumDe(string pColecao, string pCampo)
    {
        if (pColecao != null && Enums.TryGetValue(pColecao + ":" + pCampo, out var l)) return l;
        return Enums.TryGetValue(pCampo, out l) ? l : null;
    }
}

/// <summary>An enum of the app (TaldaNo): member names and the numbers the app's JSON carries.</summary>
public class EnumMapa
{
    private readonly Dictionary<string, int> PorNome = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<int, string> PorValor = new();

    public void Add(string pNome, int pValor)
    {
        PorNome[pNome] = pValor;
        PorValor.TryAdd(pValor, pNome);
    }

    public int? Valor(string pNome) => pNome != null && PorNome.TryGetValue(pNome, out int v) ? v : null;
    public string Nome(int pValor) => PorValor.TryGetValue(pValor, out string n) ? n : null;

    /// <summary>Position for comparisons: the number of a name, or the number written as text.</summary>
    public int? Ordem(string pTexto) => Valor(pTexto) ?? (int.TryParse(pTexto, out int i) ? i : null);
}
