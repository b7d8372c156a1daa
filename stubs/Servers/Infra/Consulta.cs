// Stand-in for the company's API: the generic query of the sync endpoints.
// Query string: filter.<Campo>=v (repeatable, or v1,v2 → IN), filter.<Campo>.from / .to (inclusive range),
// filter.<Campo>.like, sort=Campo[,-Outro | Outro desc], pag.offset, pag.limit.
// Body (PUT): JaldaTo's QueryModel {Filters[{Campo, Valor, Valores, Intervalo{From,To}, Condicao}], Pagination, Sort}.
// Answer: QueryRetornoModel<T> {Filters, Pagination{Limit, Offset, Total}, Sort, Results}.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Servers.Infra;

public class Filtro
{
    public string Campo = "";
    public List<string> Valores = new();
    public string De;
    public string Ate;
    public string Condicao = "Eq";
}

public class Ordem
{
    public string Campo = "";
    public bool Desc;
}

public class Consulta
{
    public List<Filtro> Filtros = new();
    public List<Ordem> Ordens = new();
    public int Offset;
    public int Limit;

    public static Consulta DaQuery(IQueryCollection q, Config pConfig)
    {
        var c = new Consulta { Limit = pConfig.LimitePadraoPagina };
        foreach (var kv in q)
        {
            string chave = kv.Key;
            if (chave.StartsWith("filter.", StringComparison.OrdinalIgnoreCase))
            {
                string resto = chave.Substring(7);
                string sufixo = null;
                foreach (var s in new[] { ".from", ".to", ".like", ".neq", ".gt", ".lt" })
                    if (resto.EndsWith(s, StringComparison.OrdinalIgnoreCase)) { sufixo = s; resto = resto[..^s.Length]; break; }
                Filtro f = sufixo is ".from" or ".to"
                    ? c.Filtros.FirstOrDefault(x => x.Condicao == "Between" && x.Campo.Equals(resto, StringComparison.OrdinalIgnoreCase))
                    : null;
                if (f == null) { f = new Filtro { Campo = resto }; c.Filtros.Add(f); }
                foreach (string v in kv.Value)
                {
                    switch (sufixo)
                    {
                        case ".from": f.De = v; f.Condicao = "Between"; break;
                        case ".to": f.Ate = v; f.Condicao = "Between"; break;
                        case ".like": f.Valores.Add(v); f.Condicao = "Like"; break;
                        case ".neq": f.Valores.Add(v); f.Condicao = "NEq"; break;
                        case ".gt": f.De = v; f.Condicao = "Gt"; break;
                        case ".lt": f.Ate = v; f.Condicao = "Lt"; break;
                        default: f.Valores.AddRange(v.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)); break; // an empty value filters nothing
                    }
                }
            }
            else if (chave.Equals("sort", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string v in kv.Value)
                    foreach (string parte in v.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                        c.Ordens.Add(LerOrdem(parte));
            }
            else if (chave.Equals("pag.offset", StringComparison.OrdinalIgnoreCase))
                int.TryParse(kv.Value, out c.Offset);
            else if (chave.Equals("pag.limit", StringComparison.OrdinalIgnoreCase))
                int.TryParse(kv.Value, out c.Limit);
        }
        c.Ajustar(pConfig);
        return c;
    }

    private static Ordem LerOrdem(string parte)
    {
        var o = new Ordem();
        string[] p = parte.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        o.Campo = p[0];
        if (o.Campo.StartsWith("-")) { o.Desc = true; o.Campo = o.Campo[1..]; }
        if (p.Length > 1 && (p[1].StartsWith("desc", StringComparison.OrdinalIgnoreCase) || p[1].Equals("Dsc", StringComparison.OrdinalIgnoreCase))) o.Desc = true;
        return o;
    }

    /// <summary>Reads a JaldaTo QueryModel body.</summary>
    public static Consulta DoCorpo(JsonObject q, Config pConfig)
    {
        var c = new Consulta { Limit = pConfig.LimitePadraoPagina };
        if (q == null) { c.Ajustar(pConfig); return c; }
        if (Jd.Get(q, "Filters") is JsonArray filtros)
            foreach (var n in filtros)
            {
                var f = new Filtro { Campo = Jd.Str(n, "Campo") ?? "", Condicao = CondicaoTexto(Jd.Get(n, "Condicao")) };
                if (Jd.Get(n, "Valores") is JsonArray vs) f.Valores.AddRange(vs.Select(Jd.Texto));
                else if (Jd.Get(n, "Valor") is JsonNode v) f.Valores.Add(Jd.Texto(v));
                if (Jd.Get(n, "Intervalo") is JsonObject it)
                {
                    f.De = Jd.Str(it, "From"); f.Ate = Jd.Str(it, "To");
                    if (f.Condicao == "Eq") f.Condicao = "Between";
                }
                c.Filtros.Add(f);
            }
        if (Jd.Get(q, "Sort") is JsonArray sorts)
            foreach (var s in sorts)
                c.Ordens.Add(new Ordem { Campo = Jd.Str(s, "Campo") ?? "", Desc = (Jd.Str(s, "Tipo") ?? "0") is "1" or "Dsc" or "dsc" });
        if (Jd.Get(q, "Pagination") is JsonObject p)
        {
            c.Limit = (int)Jd.Dec(p, "Limit", c.Limit);
            c.Offset = (int)Jd.Dec(p, "Offset", 0);
        }
        c.Ajustar(pConfig);
        return c;
    }

    private static readonly string[] Condicoes =
    {
        "Eq", "NEq", "Like", "LikeRight", "LikeLeft", "Gt", "GtEq", "Lt", "LtEq", "Between", "EqEmpty", "NEqEmpty",
        "RoundEq", "RoundNEq", "RoundGt", "RoundGtEq", "RoundLt", "RoundLtEq"
    };

    private static string CondicaoTexto(JsonNode n)
    {
        string s = Jd.Texto(n);
        if (s == null) return "Eq";
        if (int.TryParse(s, out int i) && i >= 0 && i < Condicoes.Length) return Condicoes[i];
        return Condicoes.FirstOrDefault(x => x.Equals(s, StringComparison.OrdinalIgnoreCase)) ?? "Eq";
    }

    private void Ajustar(Config pConfig)
    {
        if (Offset < 0) Offset = 0;
        if (Limit <= 0) Limit = pConfig.LimitePadraoPagina;
        if (Limit > pConfig.LimiteMaximoPagina) Limit = pConfig.LimiteMaximoPagina;
    }

    // ---------------- execution ----------------

    public (List<JsonObject> Pagina, int Total) Executar(IEnumerable<JsonObject> pDocs, Config pConfig, string pColecao)
    {
        var lista = pDocs.Where(d => Filtros.All(f => Atende(d, f, pConfig, pColecao))).ToList();
        IOrderedEnumerable<JsonObject> ord = null;
        foreach (var o in Ordens)
        {
            Func<JsonObject, IComparable> chave = d => Chave(Jd.Get(d, o.Campo));
            ord = ord == null
                ? (o.Desc ? lista.OrderByDescending(chave, Comparador.I) : lista.OrderBy(chave, Comparador.I))
                : (o.Desc ? ord.ThenByDescending(chave, Comparador.I) : ord.ThenBy(chave, Comparador.I));
        }
        IEnumerable<JsonObject> fim = ord == null ? lista.OrderBy(d => Chave(Jd.Get(d, "Id")), Comparador.I) : ord.ThenBy(d => Chave(Jd.Get(d, "Id")), Comparador.I);
        var todos = fim.ToList();
        return (todos.Skip(Offset).Take(Limit).ToList(), todos.Count);
    }

    public JsonObject Retorno(List<JsonNode> pResultados, int pTotal)
    {
        var filtros = new JsonArray();
        foreach (var f in Filtros)
        {
            var fo = new JsonObject { ["Campo"] = f.Campo, ["Condicao"] = Array.IndexOf(Condicoes, f.Condicao) };
            if (f.Valores.Count == 1) fo["Valor"] = f.Valores[0];
            else if (f.Valores.Count > 1) fo["Valores"] = new JsonArray(f.Valores.Select(v => (JsonNode)JsonValue.Create(v)).ToArray());
            if (f.De != null || f.Ate != null) fo["Intervalo"] = new JsonObject { ["From"] = f.De, ["To"] = f.Ate };
            filtros.Add(fo);
        }
        var sorts = new JsonArray();
        foreach (var o in Ordens) sorts.Add(new JsonObject { ["Campo"] = o.Campo, ["Tipo"] = o.Desc ? 1 : 0 });
        return new JsonObject
        {
            ["Filters"] = filtros,
            ["Pagination"] = new JsonObject { ["Limit"] = Limit, ["Offset"] = Offset, ["Total"] = pTotal },
            ["Sort"] = sorts,
            ["Results"] = new JsonArray(pResultados.ToArray()),
        };
    }

    /// <summary>The values at a dotted path; lists on the way are walked (filter.Enderecos.Estado).</summary>
    public static List<JsonNode> Folhas(JsonNode pNo, string pCaminho)
    {
        var r = new List<JsonNode>();
        void Ir(JsonNode n, string[] partes, int i)
        {
            if (n is JsonArray a) { foreach (var x in a) Ir(x, partes, i); return; }
            if (i == partes.Length) { if (n != null) r.Add(n); return; }
            var filho = Jd.Get(n, partes[i]);
            if (filho != null) Ir(filho, partes, i + 1);
        }
        Ir(pNo, pCaminho.Split('.'), 0);
        return r;
    }

    private static bool Atende(JsonObject d, Filtro f, Config pConfig, string pColecao)
    {
        var folhas = Folhas(d, f.Campo);
        var lista = pConfig.EnumDe(pColecao, f.Campo.Split('.').Last());
        switch (f.Condicao)
        {
            case "EqEmpty": return folhas.All(v => string.IsNullOrEmpty(Jd.Texto(v)));
            case "NEqEmpty": return folhas.Any(v => !string.IsNullOrEmpty(Jd.Texto(v)));
            case "NEq": case "RoundNEq": return folhas.All(v => f.Valores.All(x => Comparar(v, x, lista) != 0));
        }
        if (f.Condicao is "Eq" or "RoundEq" && f.Valores.Count == 0) return true;
        return folhas.Any(v => AtendeValor(v, f, lista));
    }

    private static bool AtendeValor(JsonNode v, Filtro f, EnumMapa lista)
    {
        switch (f.Condicao)
        {
            case "Like": case "LikeRight": case "LikeLeft":
            {
                string t = Jd.Texto(v) ?? "";
                return f.Valores.Any(x => f.Condicao switch
                {
                    "LikeRight" => t.StartsWith(x ?? "", StringComparison.OrdinalIgnoreCase),
                    "LikeLeft" => t.EndsWith(x ?? "", StringComparison.OrdinalIgnoreCase),
                    _ => t.Contains(x ?? "", StringComparison.OrdinalIgnoreCase),
                });
            }
            case "Eq": case "RoundEq": return f.Valores.Any(x => Comparar(v, x, lista) == 0);
            case "Gt": case "RoundGt": return Primeiro(f) is string g && Comparar(v, g, lista) > 0;
            case "GtEq": case "RoundGtEq": return Primeiro(f) is string ge && Comparar(v, ge, lista) >= 0;
            case "Lt": case "RoundLt": return (f.Ate ?? f.Valores.FirstOrDefault()) is string l && Comparar(v, l, lista) < 0;
            case "LtEq": case "RoundLtEq": return (f.Ate ?? f.Valores.FirstOrDefault()) is string le && Comparar(v, le, lista) <= 0;
            case "Between":
                if (!string.IsNullOrEmpty(f.De) && Comparar(v, f.De, lista) < 0) return false;
                if (!string.IsNullOrEmpty(f.Ate) && Comparar(v, f.Ate, lista, true) > 0) return false;
                return true;
        }
        return true;
    }

    private static string Primeiro(Filtro f) => f.De ?? f.Valores.FirstOrDefault();

    /// <summary>Compares a stored value with a query text by the stored value's kind (number, bool, date, enum, text).</summary>
    public static int Comparar(JsonNode pValor, string pTexto, EnumMapa pEnum = null, bool pFimDoDia = false)
    {
        if (pValor == null) return string.IsNullOrEmpty(pTexto) || pTexto.Equals("null", StringComparison.OrdinalIgnoreCase) ? 0 : -1;
        if (pValor is JsonArray arr) return arr.Any(x => Comparar(x, pTexto, pEnum) == 0) ? 0 : -1;
        string t = Jd.Texto(pValor);
        var el = (pValor as JsonValue)?.GetValueKind();
        if (el is System.Text.Json.JsonValueKind.True or System.Text.Json.JsonValueKind.False)
        {
            bool b = el == System.Text.Json.JsonValueKind.True;
            bool q = pTexto.Equals("true", StringComparison.OrdinalIgnoreCase) || pTexto == "1";
            return b.CompareTo(q);
        }
        if (el == System.Text.Json.JsonValueKind.Number)
        {
            decimal? n = Jd.Numero(pValor);
            if (decimal.TryParse(pTexto, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal q)
                || decimal.TryParse(pTexto, NumberStyles.Float, CultureInfo.GetCultureInfo("pt-BR"), out q))
                return (n ?? 0).CompareTo(q);
        }
        if (pEnum != null)
        {
            int? a = pEnum.Ordem(t), b = pEnum.Ordem(pTexto);
            if (a.HasValue && b.HasValue) return a.Value.CompareTo(b.Value);
        }
        if (PareceData(t) && Jd.Data(t) is DateTime dv && Jd.Data(pTexto) is DateTime dq)
        {
            if (pFimDoDia && dq.TimeOfDay == TimeSpan.Zero && !pTexto.Contains(':')) dq = dq.AddDays(1).AddTicks(-1);
            return dv.CompareTo(dq);
        }
        return string.Compare(t ?? "", pTexto ?? "", StringComparison.OrdinalIgnoreCase);
    }

    private static bool PareceData(string t) =>
        t != null && t.Length >= 10 && char.IsDigit(t[0]) && (t[4] == '-' || t[2] == '/');

    private static IComparable Chave(JsonNode v)
    {
        if (v == null) return null;
        var el = (v as JsonValue)?.GetValueKind();
        if (el == System.Text.Json.JsonValueKind.Number) return Jd.Numero(v);
        if (el is System.Text.Json.JsonValueKind.True or System.Text.Json.JsonValueKind.False) return el == System.Text.Json.JsonValueKind.True;
        string t = Jd.Texto(v);
        if (PareceData(t) && Jd.Data(t) is DateTime d) return d;
        if (long.TryParse(t, out long n)) return n;
        return t;
    }

    private class Comparador : IComparer<IComparable>
    {
        public static readonly Comparador I = new();
        public int Compare(IComparable x, IComparable y)
        {
            if (x == null) return y == null ? 0 : -1;
            if (y == null) return 1;
            if (x.GetType() == y.GetType())
                return x is string sx ? string.Compare(sx, (string)y, StringComparison.OrdinalIgnoreCase) : x.CompareTo(y);
            return string.Compare(x.ToString(), y.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
