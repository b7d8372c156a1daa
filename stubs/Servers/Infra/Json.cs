// Stand-in for the company's API (and the outside services): JSON document helpers.
// Documents are kept as JsonObject; property names are matched without regard to case,
// because the app's clients may send PascalCase (C# names) or camelCase (JsonLib's policy).
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers.Infra;

public static class Jd
{
    public static readonly JsonSerializerOptions Escrita = new()
    {
        WriteIndented = false,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static readonly JsonSerializerOptions Indentado = new()
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static JsonNode Parse(string pTexto)
    {
        if (string.IsNullOrWhiteSpace(pTexto)) return null;
        return JsonNode.Parse(pTexto, new JsonNodeOptions { PropertyNameCaseInsensitive = true },
            new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
    }

    public static JsonObject Obj(string pTexto) => Parse(pTexto) as JsonObject;

    /// <summary>Finds a property by name, ignoring case; dotted paths go into nested objects.</summary>
    public static JsonNode Get(JsonNode pNo, string pCaminho)
    {
        JsonNode atual = pNo;
        foreach (string parte in pCaminho.Split('.'))
        {
            if (atual is not JsonObject o) return null;
            atual = null;
            foreach (var kv in o)
            {
                if (string.Equals(kv.Key, parte, StringComparison.OrdinalIgnoreCase)) { atual = kv.Value; break; }
            }
            if (atual == null) return null;
        }
        return atual;
    }

    /// <summary>A property by its exact name (dots included), ignoring case.</summary>
    public static JsonNode Prop(JsonNode pNo, string pNome) =>
        pNo is JsonObject o && Key(o, pNome) is string k ? o[k] : null;

    public static string Key(JsonObject o, string pNome)
    {
        foreach (var kv in o)
            if (string.Equals(kv.Key, pNome, StringComparison.OrdinalIgnoreCase)) return kv.Key;
        return null;
    }

    /// <summary>Sets a property, keeping the casing already used by the document.</summary>
    public static void Set(JsonObject o, string pNome, JsonNode pValor)
    {
        string k = Key(o, pNome);
        if (k != null) o[k] = pValor; else o[pNome] = pValor;
    }

    public static void Remove(JsonObject o, string pNome)
    {
        string k = Key(o, pNome);
        if (k != null) o.Remove(k);
    }

    public static string Str(JsonNode pNo, string pCaminho)
    {
        var v = Get(pNo, pCaminho);
        return Texto(v);
    }

    public static string Texto(JsonNode v)
    {
        if (v == null) return null;
        if (v is JsonValue jv)
        {
            return jv.GetValueKind() switch
            {
                JsonValueKind.String => jv.GetValue<string>(),
                JsonValueKind.Null => null,
                JsonValueKind.True => "true",
                JsonValueKind.False => "false",
                _ => jv.ToJsonString()
            };
        }
        return v.ToJsonString();
    }

    public static decimal Dec(JsonNode pNo, string pCaminho, decimal pPadrao = 0)
    {
        return Numero(Get(pNo, pCaminho)) ?? pPadrao;
    }

    public static decimal? Numero(JsonNode v)
    {
        string s = Texto(v);
        if (s == null) return null;
        if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) return d;
        if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.GetCultureInfo("pt-BR"), out d)) return d;
        return null;
    }

    public static bool Bool(JsonNode pNo, string pCaminho, bool pPadrao = false)
    {
        string s = Str(pNo, pCaminho);
        if (s == null) return pPadrao;
        return s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1" || s.Equals("S", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>HTML text escaping that keeps accented letters as they are.</summary>
    public static string Html(string s) =>
        (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

    public static JsonObject Clone(JsonObject o) => (JsonObject)o.DeepClone();

    public static string Serializar(JsonNode n, bool pIndentado = false) =>
        n == null ? "null" : n.ToJsonString(pIndentado ? Indentado : Escrita);

    public static readonly string[] FormatosData =
    {
        "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd",
        "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "dd/MM/yyyy", "MM-dd-yyyy", "yyyy-MM-dd HH:mm:ss.FFF"
    };

    public static DateTime? Data(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        s = s.Trim().Trim('\'');
        if (DateTime.TryParseExact(s, FormatosData, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d))
            return d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d;
        if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dto)) return dto.LocalDateTime;
        if (DateTime.TryParse(s, CultureInfo.GetCultureInfo("pt-BR"), DateTimeStyles.None, out d)) return d;
        return null;
    }

    public static string DataIso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    public static string Agora() => DataIso(DateTime.Now);

    /// <summary>Camel-cases every property name (JsonLib's default naming policy), recursively.</summary>
    public static JsonNode Nomear(JsonNode n, JsonNamingPolicy pPolitica)
    {
        if (n == null || pPolitica == null) return n?.DeepClone();
        switch (n)
        {
            case JsonObject o:
                var r = new JsonObject();
                foreach (var kv in o)
                {
                    string nome = pPolitica.ConvertName(kv.Key);
                    if (!r.ContainsKey(nome)) r[nome] = Nomear(kv.Value, pPolitica);
                }
                return r;
            case JsonArray a:
                var ra = new JsonArray();
                foreach (var item in a) ra.Add(Nomear(item, pPolitica));
                return ra;
            default:
                return n.DeepClone();
        }
    }
}
