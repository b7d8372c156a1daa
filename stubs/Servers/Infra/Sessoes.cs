// Stand-in for the company's API: bearer tokens of logged-in users, password hashes, and the
// endpoint filter that answers 401 to a missing, unknown or expired token.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace Servers.Infra;

public class Sessao
{
    public string Token = "";
    public string IdUsuario = "";
    public string Login = "";
    public string Area = "";
    public string IdRepresentante = "";
    public string Modulo = "";
    /// <summary>Logged in as ADMIN on behalf of a representative.</summary>
    public bool Admin;
    public DateTime Expira;
}

public class Sessoes
{
    private readonly ConcurrentDictionary<string, Sessao> Ativas = new();
    private readonly Armazem Armazem;

    public Sessoes(Armazem pArmazem) { Armazem = pArmazem; }

    public Sessao Criar(string pIdUsuario, string pLogin, string pArea, string pIdRepresentante, string pModulo, bool pAdmin, bool pPermanecer)
    {
        var s = new Sessao
        {
            Token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).Replace('+', '-').Replace('/', '_').TrimEnd('='),
            IdUsuario = pIdUsuario, Login = pLogin, Area = pArea, IdRepresentante = pIdRepresentante ?? "",
            Modulo = pModulo ?? "", Admin = pAdmin,
            Expira = DateTime.Now.AddHours(pPermanecer ? Armazem.Config.ValidadeTokenHoras : 8),
        };
        Ativas[s.Token] = s;
        return s;
    }

    public Sessao Validar(string pToken)
    {
        if (string.IsNullOrWhiteSpace(pToken)) return null;
        if (!Ativas.TryGetValue(pToken.Trim(), out var s)) return null;
        if (s.Expira < DateTime.Now) { Ativas.TryRemove(s.Token, out _); return null; }
        return s;
    }

    public void Encerrar(string pToken) => Ativas.TryRemove(pToken ?? "", out _);

    public static string TokenDaRequisicao(HttpRequest r)
    {
        string h = r.Headers.Authorization.ToString();
        if (h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return h[7..].Trim();
        if (!string.IsNullOrEmpty(h)) return h.Trim();
        return r.Query["auth"].ToString();
    }

    /// <summary>Password hash as stored in usuario.json: "sha256:salt:hex(sha256(salt + senha))".</summary>
    public static string Hash(string pSenha, string pSal = null)
    {
        pSal ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        string h = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(pSal + (pSenha ?? "")))).ToLowerInvariant();
        return $"sha256:{pSal}:{h}";
    }

    public static bool Confere(string pSenha, string pHash)
    {
        if (string.IsNullOrEmpty(pHash)) return false;
        string[] p = pHash.Split(':');
        if (p.Length != 3 || p[0] != "sha256") return false;
        return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Hash(pSenha, p[1])), Encoding.ASCII.GetBytes(pHash));
    }
}

public static class Autenticacao
{
    /// <summary>Endpoint filter: the request must carry a valid bearer token (or ?auth= for web pages).</summary>
    public static async ValueTask<object> Exigir(EndpointFilterInvocationContext ctx, EndpointFilterDelegate next)
    {
        var http = ctx.HttpContext;
        var sessoes = http.RequestServices.GetRequiredService<Sessoes>();
        string token = Sessoes.TokenDaRequisicao(http.Request);
        var s = sessoes.Validar(token);
        if (s == null)
            return string.IsNullOrEmpty(token)
                ? Erro.NaoAutorizado("Acesso não autorizado: faça o login para continuar.")
                : Erro.NaoAutorizado();
        http.Items["sessao"] = s;
        return await next(ctx);
    }

    public static Sessao Sessao(this HttpContext ctx) => ctx.Items["sessao"] as Sessao;

    public static RouteGroupBuilder Protegido(this IEndpointRouteBuilder app) => app.MapGroup("").AddEndpointFilter(Exigir);
}
