// Stand-in for the company's API: client registration (POST mobile/cliente: validated, id and nested ids
// assigned, stored, returned), credit check and receivables, the CNPJ card, a client's product history.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Api;

public static class ApiCadastros
{
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    public static string Moeda(decimal v) => v.ToString("C2", PtBr);

    public static string Digitos(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

    public static void Mapear(WebApplication app)
    {
        var g = app.Protegido();

        g.MapPost("/mobile/cliente", async (HttpContext ctx, Armazem a, Saida s) =>
        {
            var cliente = await ApiLogin.Corpo(ctx);
            if (cliente == null) return Erro.Http(400, "Corpo da requisição inválido: esperado um cliente em JSON.");
            s.NormalizarEntrada(cliente, "cliente");
            var erros = Validar(a, cliente);
            if (erros.Count > 0)
                return Erro.Validacao("Cliente com informações inválidas:\n" + string.Join("\n", erros.SelectMany(e => e.Value)), erros);

            string id = Jd.Str(cliente, "Id");
            var existente = a.Buscar("cliente", id);
            string documento = Digitos(Jd.Str(cliente, "Documento"));
            var duplicado = a.Todos("cliente").FirstOrDefault(c =>
                Digitos(Jd.Str(c, "Documento")) == documento && !string.Equals(Jd.Str(c, "Id"), id, StringComparison.OrdinalIgnoreCase));
            if (duplicado != null)
                return Erro.Http(400, $"Cliente com documento {documento} já está cadastrado! (código {Jd.Str(duplicado, "Id")} - {Jd.Str(duplicado, "Nome")})");

            if (existente == null) Jd.Remove(cliente, "Id");
            else
            {
                foreach (var campo in new[] { "_LimiteCredito", "_Id_RepresentanteCadastro" })
                    if (Jd.Get(existente, campo) is JsonNode v) cliente[campo] = v.DeepClone();
                if (Jd.Bool(existente, "CreditoBloqueado")) Jd.Set(cliente, "CreditoBloqueado", true);
            }
            Jd.Set(cliente, "Documento", documento);
            if (Jd.Get(cliente, "Ativo") == null) Jd.Set(cliente, "Ativo", true);
            IdsInternos(cliente, existente, "Enderecos", "E");
            IdsInternos(cliente, existente, "Contatos", "K");
            if (existente == null) cliente["_Id_RepresentanteCadastro"] = ctx.Sessao().IdRepresentante;
            var gravado = a.Gravar("cliente", cliente);

            // the representative who registers a client gets it in his portfolio
            string rep = ctx.Sessao().IdRepresentante;
            if (!a.Todos("cliente-representante").Any(r => Jd.Str(r, "Id_Cliente") == Jd.Str(gravado, "Id") && Jd.Str(r, "Id_Representante") == rep))
                a.Gravar("cliente-representante", new JsonObject
                {
                    ["Id_Cliente"] = Jd.Str(gravado, "Id"), ["Id_Representante"] = rep, ["Ativo"] = true, ["ClienteFavorito"] = false,
                });
            return s.Json(gravado, "cliente");
        });

        g.MapGet("/mobile/cliente/consulta-credito/{id}", (string id, Armazem a, Saida s) =>
        {
            var cliente = a.Buscar("cliente", id);
            if (cliente == null) return Erro.NaoEncontrado($"Cliente {id} não encontrado.");
            return s.Json(Credito(a, cliente, false));
        });

        g.MapGet("/mobile/cliente/analise-credito-completa/{id}", (string id, Armazem a, Saida s) =>
        {
            var cliente = a.Buscar("cliente", id);
            if (cliente == null) return Erro.NaoEncontrado($"Cliente {id} não encontrado.");
            return s.Json(Credito(a, cliente, true));
        });

        g.MapGet("/mobile/cliente/cartao-cnpj/{cnpj}", (string cnpj, Armazem a) =>
        {
            string digitos = Digitos(cnpj);
            if (!DocumentoValido(digitos, false)) return Erro.Http(400, $"CNPJ {cnpj} inválido.");
            var cartao = (a.LerSemente("cnpj.json") as JsonArray)?.OfType<JsonObject>()
                .FirstOrDefault(c => Digitos(Jd.Str(c, "cnpj")) == digitos);
            if (cartao == null) return Erro.NaoEncontrado($"CNPJ {cnpj} não encontrado na base da Receita.");
            var r = Jd.Clone(cartao);
            r["status"] = "OK";
            r["ultima_atualizacao"] = Jd.Agora();
            return Results.Text(Jd.Serializar(r), "application/json; charset=utf-8", Encoding.UTF8);
        });

        g.MapGet("/mobile/produto/historicoprodutocliente/{idProduto}/{idCliente}", (string idProduto, string idCliente, Armazem a, Saida s) =>
        {
            var produto = a.Buscar("produto", idProduto);
            var cliente = a.Buscar("cliente", idCliente);
            if (produto == null) return Erro.NaoEncontrado($"Produto [{idProduto}] não encontrado.");
            if (cliente == null) return Erro.NaoEncontrado($"Cliente {idCliente} não encontrado.");
            var linhas = new StringBuilder();
            int n = 0;
            foreach (var p in a.Todos("pedido-fv").Where(p => Jd.Str(p, "Id_Cliente") == idCliente)
                         .OrderByDescending(p => Jd.Data(Jd.Str(p, "DateCreated")) ?? DateTime.MinValue))
            {
                if (Jd.Get(p, "Itens") is not JsonArray itens) continue;
                foreach (var item in itens.Where(i => Jd.Str(i, "Id_Produto") == idProduto))
                {
                    n++;
                    decimal qtd = Jd.Dec(item, "Quantidade"), unit = Jd.Dec(item, "ValorUnitario");
                    linhas.Append($"<tr><td>{(Jd.Data(Jd.Str(p, "DateCreated")) ?? DateTime.MinValue):dd/MM/yyyy}</td><td>{Jd.Str(p, "Id")}</td>" +
                                  $"<td>{qtd.ToString("N2", PtBr)}</td><td>{Moeda(unit)}</td><td>{Moeda(Jd.Dec(item, "DescontoAcrescimo"))}</td>" +
                                  $"<td>{Moeda(Jd.Dec(item, "ValorTotalLiquido"))}</td><td>{Jd.Str(p, "StatusPedido.Status")}</td></tr>");
                }
            }
            string html = n == 0
                ? $"<p>Nenhuma venda do produto {H(Jd.Str(produto, "CodigoInterno"))} para {H(Jd.Str(cliente, "Nome"))}.</p>"
                : $"<h3>{H(Jd.Str(produto, "CodigoInterno"))} - {H(Jd.Str(produto, "Descricao"))}</h3><p>{H(Jd.Str(cliente, "Nome"))}</p>" +
                  "<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\"><tr><th>Data</th><th>Pedido</th><th>Qtde</th><th>Unitário</th><th>Desc./Acrésc.</th><th>Total</th><th>Situação</th></tr>" +
                  linhas + "</table>";
            return s.Json(new JsonObject { ["HtmlTabelaHistorico"] = html });
        });
    }

    public static string H(string s) => Jd.Html(s);

    private static void IdsInternos(JsonObject pDoc, JsonObject pExistente, string pLista, string pPrefixo)
    {
        if (Jd.Get(pDoc, pLista) is not JsonArray lista) return;
        var idsExistentes = (Jd.Get(pExistente, pLista) as JsonArray)?.Select(x => Jd.Str(x, "Id")).ToHashSet() ?? new HashSet<string>();
        foreach (var item in lista.OfType<JsonObject>())
        {
            string id = Jd.Str(item, "Id");
            if (string.IsNullOrEmpty(id) || !idsExistentes.Contains(id)) Jd.Set(item, "Id", Armazem.NovoIdInterno(pPrefixo));
            Jd.Set(item, "DateUpdated", Jd.Agora());
            if (Jd.Get(item, "Ativo") == null) Jd.Set(item, "Ativo", true);
        }
    }

    private static Dictionary<string, List<string>> Validar(Armazem a, JsonObject c)
    {
        var erros = new Dictionary<string, List<string>>();
        void Add(string campo, string msg) { if (!erros.TryGetValue(campo, out var l)) erros[campo] = l = new(); l.Add(msg); }
        if (string.IsNullOrWhiteSpace(Jd.Str(c, "Nome"))) Add("Nome", "Informe o nome / razão social do cliente.");
        bool fisica = Jd.Str(c, "TipoPessoa") == "Fisica";
        string doc = Digitos(Jd.Str(c, "Documento"));
        if (!DocumentoValido(doc, fisica)) Add("Documento", $"{(fisica ? "CPF" : "CNPJ")} {doc} inválido.");
        if (Jd.Get(c, "Enderecos") is not JsonArray enderecos || enderecos.Count == 0)
            Add("Enderecos", "Informe ao menos um endereço.");
        else
            for (int i = 0; i < enderecos.Count; i++)
            {
                var e = enderecos[i];
                if (Digitos(Jd.Str(e, "Cep")).Length != 8) Add($"Enderecos[{i}].Cep", $"Endereço {i + 1}: CEP inválido.");
                if (string.IsNullOrWhiteSpace(Jd.Str(e, "Logradouro"))) Add($"Enderecos[{i}].Logradouro", $"Endereço {i + 1}: informe o logradouro.");
                string cidade = Jd.Str(e, "Id_Cidade");
                if (string.IsNullOrEmpty(cidade) || a.Buscar("cidade", cidade) == null)
                    Add($"Enderecos[{i}].Id_Cidade", $"Endereço {i + 1}: cidade {cidade} não cadastrada.");
                ValidarEmails(e, $"Enderecos[{i}]", Add);
            }
        if (Jd.Get(c, "Contatos") is JsonArray contatos)
            for (int i = 0; i < contatos.Count; i++)
                ValidarEmails(contatos[i], $"Contatos[{i}]", Add);
        return erros;
    }

    private static void ValidarEmails(JsonNode pDono, string pCaminho, Action<string, string> pAdd)
    {
        if (Jd.Get(pDono, "Emails") is not JsonArray emails) return;
        for (int j = 0; j < emails.Count; j++)
        {
            string email = Jd.Str(emails[j], "Email") ?? "";
            if (email.Length > 0 && !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                pAdd($"{pCaminho}.Emails[{j}]", $"E-mail {email} inválido.");
        }
    }

    /// <summary>CPF (11 digits) or CNPJ (14 digits) check digits.</summary>
    public static bool DocumentoValido(string d, bool pCpf)
    {
        if (pCpf)
        {
            if (d.Length != 11 || d.Distinct().Count() == 1) return false;
            for (int t = 9; t < 11; t++)
            {
                int soma = 0;
                for (int i = 0; i < t; i++) soma += (d[i] - '0') * (t + 1 - i);
                int dv = soma * 10 % 11 % 10;
                if (d[t] - '0' != dv) return false;
            }
            return true;
        }
        if (d.Length != 14 || d.Distinct().Count() == 1) return false;
        int[] p1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 }, p2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
        int Dv(int[] pesos)
        {
            int soma = 0;
            for (int i = 0; i < pesos.Length; i++) soma += (d[i] - '0') * pesos[i];
            int r = soma % 11;
            return r < 2 ? 0 : 11 - r;
        }
        return d[12] - '0' == Dv(p1) && d[13] - '0' == Dv(p2);
    }

    /// <summary>Credit: limit minus open receivables and open orders; overdue titles or a block take it away.</summary>
    public static JsonObject Credito(Armazem a, JsonObject pCliente, bool pCompleto)
    {
        string id = Jd.Str(pCliente, "Id");
        decimal limite = Jd.Dec(pCliente, "_LimiteCredito");
        var titulos = a.Todos("titulo-receber").Where(t => Jd.Str(t, "Id_Cliente") == id && !Jd.Bool(t, "Pago")).ToList();
        decimal emAberto = titulos.Sum(t => Jd.Dec(t, "Valor"));
        var vencidos = titulos.Where(t => (Jd.Data(Jd.Str(t, "Vencimento")) ?? DateTime.MaxValue) < DateTime.Today).ToList();
        decimal pedidos = a.Todos("pedido-fv")
            .Where(p => Jd.Str(p, "Id_Cliente") == id && Jd.Str(p, "StatusPedido.Status") is "EMABERTO" or "SEPARACAOANDAMENTO")
            .Sum(p => Jd.Dec(p, "ValorTotal"));
        decimal disponivel = limite - emAberto - pedidos;
        bool bloqueado = Jd.Bool(pCliente, "CreditoBloqueado");
        bool tem = !bloqueado && vencidos.Count == 0 && disponivel > 0;

        var msg = new StringBuilder();
        if (pCompleto)
        {
            if (titulos.Count > 0)
            {
                msg.Append($"<h3>Parcelas a receber de {H(Jd.Str(pCliente, "Nome"))}</h3><table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">" +
                           "<tr><th>Documento</th><th>Vencimento</th><th>Valor</th><th>Situação</th></tr>");
                foreach (var t in titulos.OrderBy(t => Jd.Str(t, "Vencimento")))
                {
                    var venc = Jd.Data(Jd.Str(t, "Vencimento")) ?? DateTime.MinValue;
                    msg.Append($"<tr><td>{H(Jd.Str(t, "Documento"))}</td><td>{venc:dd/MM/yyyy}</td><td>{Moeda(Jd.Dec(t, "Valor"))}</td>" +
                               $"<td>{(venc < DateTime.Today ? $"Vencida há {(DateTime.Today - venc).Days} dia(s)" : "A vencer")}</td></tr>");
                }
                msg.Append($"</table><p>Total em aberto: {Moeda(emAberto)} — limite disponível: {Moeda(disponivel)}</p>");
            }
        }
        else
        {
            if (bloqueado) msg.Append($"<p>Crédito bloqueado pelo financeiro. {H(Jd.Str(pCliente, "ObservacoesCredito"))}</p>");
            if (vencidos.Count > 0)
                msg.Append($"<p>{vencidos.Count} parcela(s) vencida(s), total {Moeda(vencidos.Sum(t => Jd.Dec(t, "Valor")))}.</p>");
            if (disponivel <= 0) msg.Append($"<p>Limite de crédito esgotado: limite {Moeda(limite)}, em aberto {Moeda(emAberto + pedidos)}.</p>");
        }
        return new JsonObject { ["TemCredito"] = tem, ["Mensagem"] = msg.ToString(), ["LimiteDisponivel"] = Math.Max(0, disponivel) };
    }
}
