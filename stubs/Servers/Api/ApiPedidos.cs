// Stand-in for the company's API: receiving orders (POST mobile/pedido-fv: validated against the
// registers, number and status assigned, stored, returned; a resent order is not duplicated) and the
// order PDF (POST mobile/pedido-fv/gerar-pdf with a pending order, GET .../gerar-pdf/{id} for a stored one).
using System.Globalization;
using System.Text.Json.Nodes;
using Servers.Infra;

namespace Servers.Api;

public static class ApiPedidos
{
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    public static void Mapear(WebApplication app)
    {
        var g = app.Protegido();

        g.MapPost("/mobile/pedido-fv", async (HttpContext ctx, Armazem a, Saida s) =>
        {
            var pedido = await ApiLogin.Corpo(ctx);
            if (pedido == null) return Erro.Http(400, "Corpo da requisição inválido: esperado um pedido em JSON.");
            s.NormalizarEntrada(pedido, "pedido-fv");
            var sessao = ctx.Sessao();

            string codigo = Jd.Str(pedido, "CodigoInterno");
            string usuario = Jd.Str(pedido, "Id_Usuario") ?? sessao.IdUsuario;
            if (!string.IsNullOrEmpty(codigo))
            {
                var jaRecebido = a.Todos("pedido-fv").FirstOrDefault(p =>
                    Jd.Str(p, "CodigoInterno") == codigo && Jd.Str(p, "Id_Usuario") == usuario && Jd.Str(p, "_IdOrigem") == Jd.Str(pedido, "Id"));
                if (jaRecebido != null) return s.Json(jaRecebido, "pedido-fv");
            }

            var erros = Validar(a, pedido, sessao);
            if (erros.Count > 0)
                return Erro.Validacao(string.Join("\n", erros.SelectMany(e => e.Value)), erros);

            pedido["_IdOrigem"] = Jd.Str(pedido, "Id");
            Jd.Remove(pedido, "Id");
            Jd.Set(pedido, "Id_Usuario", usuario);
            if (string.IsNullOrEmpty(Jd.Str(pedido, "Id_Representante"))) Jd.Set(pedido, "Id_Representante", sessao.IdRepresentante);
            Jd.Set(pedido, "PedidoPendente", false);
            Jd.Set(pedido, "Ativo", true);
            if (Jd.Get(pedido, "DateCreated") == null) Jd.Set(pedido, "DateCreated", Jd.Agora());
            Jd.Set(pedido, "StatusPedido", new JsonObject { ["Status"] = "EMABERTO" });
            var tipo = a.Buscar("tipo-pedido", Jd.Str(pedido, "Id_TipoPedido"));
            Jd.Set(pedido, "Bonificacao", Jd.Bool(tipo, "Bonificacao"));
            decimal total = 0;
            foreach (var item in ((JsonArray)Jd.Get(pedido, "Itens")).OfType<JsonObject>())
            {
                Jd.Set(item, "Id", Armazem.NovoIdInterno("I"));
                Jd.Set(item, "QuantidadeFaturada", 0);
                if (Jd.Get(item, "Variacoes") is JsonArray vs)
                    foreach (var v in vs.OfType<JsonObject>())
                    {
                        Jd.Set(v, "Id", Armazem.NovoIdInterno("V"));
                        Jd.Set(v, "Id_PedidoItem", Jd.Str(item, "Id"));
                    }
                total += Jd.Dec(item, "ValorTotalLiquido") + Jd.Dec(item, "Ipi.Valor") + Jd.Dec(item, "ST.Valor");
            }
            if (Jd.Dec(pedido, "ValorTotal") <= 0) Jd.Set(pedido, "ValorTotal", Math.Round(total, 2));
            return s.Json(a.Gravar("pedido-fv", pedido), "pedido-fv");
        });

        g.MapPost("/mobile/pedido-fv/gerar-pdf", async (HttpContext ctx, Armazem a, Saida s) =>
        {
            var pedido = await ApiLogin.Corpo(ctx);
            if (pedido == null) return Erro.Http(400, "Corpo da requisição inválido: esperado um pedido em JSON.");
            s.NormalizarEntrada(pedido, "pedido-fv");
            return Results.File(GerarPdf(a, pedido), "application/pdf", $"Pedido_{Jd.Str(pedido, "CodigoInterno")}.pdf");
        });

        g.MapGet("/mobile/pedido-fv/gerar-pdf/{id}", (string id, Armazem a) =>
        {
            var pedido = a.Buscar("pedido-fv", id);
            if (pedido == null) return Erro.NaoEncontrado($"Pedido {id} não encontrado.");
            return Results.File(GerarPdf(a, pedido), "application/pdf", $"Pedido_{id}.pdf");
        });
    }

    private static Dictionary<string, List<string>> Validar(Armazem a, JsonObject p, Sessao sessao)
    {
        var erros = new Dictionary<string, List<string>>();
        void Add(string campo, string msg) { if (!erros.TryGetValue(campo, out var l)) erros[campo] = l = new(); l.Add(msg); }

        var cliente = a.Buscar("cliente", Jd.Str(p, "Id_Cliente"));
        if (cliente == null) Add("Id_Cliente", $"Cliente {Jd.Str(p, "Id_Cliente")} não cadastrado no servidor: sincronize os clientes antes de enviar o pedido.");
        else if (!Jd.Bool(cliente, "Ativo", true)) Add("Id_Cliente", $"Cliente {Jd.Str(cliente, "Nome")} está inativo.");
        var tipo = a.Buscar("tipo-pedido", Jd.Str(p, "Id_TipoPedido"));
        if (tipo == null) Add("Id_TipoPedido", $"Tipo de pedido {Jd.Str(p, "Id_TipoPedido")} não cadastrado.");
        else if (Jd.Bool(tipo, "Orcamento") && Jd.Bool(a.Todos("configuracao").FirstOrDefault(c => Jd.Str(c, "Id") == "FV_BLOQUEIA_ENVIO_ORCAMENTO"), "ValueString"))
            Add("Id_TipoPedido", "Não é permitido enviar orçamentos para o servidor, altere o tipo de pedido deste registro!");
        var condicao = a.Buscar("condicao-pagamento", Jd.Str(p, "Id_CondicaoPagamento"));
        if (condicao == null && !(string.IsNullOrEmpty(Jd.Str(p, "Id_CondicaoPagamento")) && Jd.Bool(tipo, "Bonificacao")))
            Add("Id_CondicaoPagamento", $"Condição de pagamento {Jd.Str(p, "Id_CondicaoPagamento")} não cadastrada.");
        string endereco = Jd.Str(p, "Id_EnderecoEntrega");
        if (cliente != null && !string.IsNullOrEmpty(endereco)
            && !((Jd.Get(cliente, "Enderecos") as JsonArray)?.Any(e => Jd.Str(e, "Id") == endereco) ?? false))
            Add("Id_EnderecoEntrega", $"Endereço de entrega {endereco} não pertence ao cliente.");
        string rep = Jd.Str(p, "Id_Representante");
        if (!string.IsNullOrEmpty(rep) && !string.Equals(rep, sessao.IdRepresentante, StringComparison.OrdinalIgnoreCase))
            Add("Id_Representante", $"Pedido do representante {rep} enviado pelo representante {sessao.IdRepresentante}.");

        if (Jd.Get(p, "Itens") is not JsonArray itens || itens.Count == 0)
        {
            Add("Itens", "O pedido não possui itens.");
            return erros;
        }
        decimal total = 0;
        for (int i = 0; i < itens.Count; i++)
        {
            var item = itens[i];
            string idProduto = Jd.Str(item, "Id_Produto");
            var produto = a.Buscar("produto", idProduto);
            if (produto == null || !Jd.Bool(produto, "Ativo", true))
            {
                Add($"Itens[{i}].Id_Produto", $"Produto [{idProduto}] não cadastrado ou inativo.");
                continue;
            }
            decimal qtd = Jd.Dec(item, "Quantidade");
            if (qtd <= 0) Add($"Itens[{i}].Quantidade", $"Produto [{idProduto}] com quantidade inválida.");
            decimal multiplo = Jd.Dec(produto, "QuantidadeMultipla");
            if (multiplo > 0 && qtd % multiplo != 0)
                Add($"Itens[{i}].Quantidade", $"Produto [{idProduto}]: a quantidade deve ser múltipla de {multiplo.ToString("G29", PtBr)}.");
            string tabela = Jd.Str(item, "TabelaPreco.Id_TabelaPreco");
            if (!string.IsNullOrEmpty(tabela)
                && !a.Todos("tabela-preco-produto").Any(t => Jd.Str(t, "Id_TabelaPreco") == tabela && Jd.Str(t, "Id_Produto") == idProduto && Jd.Bool(t, "Ativo", true)))
                Add($"Itens[{i}].TabelaPreco", $"Produto [{idProduto}] sem preço na tabela {tabela}.");
            total += Jd.Dec(item, "ValorTotalLiquido");
        }
        if (condicao != null && tipo != null && !Jd.Bool(tipo, "Bonificacao"))
        {
            decimal minimo = Jd.Dec(condicao, "ValorMinimo");
            decimal valor = Math.Max(Jd.Dec(p, "ValorTotal"), total);
            if (valor < minimo)
                Add("ValorTotal", $"Valor do pedido {ApiCadastros.Moeda(valor)} abaixo do mínimo {ApiCadastros.Moeda(minimo)} da condição {Jd.Str(condicao, "Descricao")}.");
        }
        return erros;
    }

    public static byte[] GerarPdf(Armazem a, JsonObject p)
    {
        var pdf = new Pdf();
        var empresa = a.Todos("empresa").FirstOrDefault();
        var cliente = a.Buscar("cliente", Jd.Str(p, "Id_Cliente"));
        var tipo = a.Buscar("tipo-pedido", Jd.Str(p, "Id_TipoPedido"));
        var condicao = a.Buscar("condicao-pagamento", Jd.Str(p, "Id_CondicaoPagamento"));
        var rep = a.Buscar("representante", Jd.Str(p, "Id_Representante"));
        bool pendente = Jd.Bool(p, "PedidoPendente");

        pdf.Linha(Jd.Str(empresa, "Nome") ?? "", 14, true);
        pdf.Linha("CNPJ " + Jd.Str(empresa, "Documento"), 9);
        pdf.Espaco();
        pdf.Linha(pendente ? $"PEDIDO {Jd.Str(p, "CodigoInterno")} (não enviado)" : $"PEDIDO {Jd.Str(p, "Id")} - código {Jd.Str(p, "CodigoInterno")}", 13, true);
        var data = Jd.Data(Jd.Str(p, "DateCreated"));
        pdf.Linha($"Data: {data:dd/MM/yyyy HH:mm}    Situação: {(pendente ? "PENDENTE" : Jd.Str(p, "StatusPedido.Status"))}");
        pdf.Linha($"Tipo: {Jd.Str(tipo, "Descricao")}    Condição de pagamento: {Jd.Str(condicao, "Descricao")}");
        pdf.Linha($"Representante: {Jd.Str(rep, "Nome")}");
        pdf.Espaco();
        pdf.Linha("Cliente", 11, true);
        pdf.Linha($"{Jd.Str(cliente, "Nome") ?? Jd.Str(p, "Id_Cliente")}  -  {Jd.Str(cliente, "Documento")}");
        var endereco = (Jd.Get(cliente, "Enderecos") as JsonArray)?.FirstOrDefault(e => Jd.Str(e, "Id") == Jd.Str(p, "Id_EnderecoEntrega"))
                       ?? (Jd.Get(cliente, "Enderecos") as JsonArray)?.FirstOrDefault();
        if (endereco != null)
        {
            var cidade = a.Buscar("cidade", Jd.Str(endereco, "Id_Cidade"));
            pdf.Linha($"{Jd.Str(endereco, "Logradouro")}, {Jd.Str(endereco, "Numero")} - {Jd.Str(endereco, "Bairro")} - " +
                      $"{Jd.Str(cidade, "Nome")}/{Jd.Str(endereco, "Estado")} - CEP {Jd.Str(endereco, "Cep")}");
        }
        pdf.Espaco();
        pdf.Colunas(9, true, (40, "Código"), (110, "Descrição"), (340, "Qtde"), (390, "Unitário"), (460, "IPI+ST"), (520, "Total"));
        decimal soma = 0, impostos = 0;
        foreach (var item in (Jd.Get(p, "Itens") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
        {
            var produto = a.Buscar("produto", Jd.Str(item, "Id_Produto"));
            string desc = Jd.Str(produto, "Descricao") ?? Jd.Str(item, "Id_Produto");
            if (desc.Length > 42) desc = desc[..42];
            decimal total = Jd.Dec(item, "ValorTotalLiquido"), imp = Jd.Dec(item, "Ipi.Valor") + Jd.Dec(item, "ST.Valor");
            soma += total; impostos += imp;
            pdf.Colunas(9, false, (40, Jd.Str(produto, "CodigoInterno") ?? ""), (110, desc),
                (340, Jd.Dec(item, "Quantidade").ToString("N2", PtBr)), (390, Jd.Dec(item, "ValorUnitario").ToString("N2", PtBr)),
                (460, imp.ToString("N2", PtBr)), (520, total.ToString("N2", PtBr)));
        }
        pdf.Espaco();
        pdf.Linha($"Total dos produtos: {ApiCadastros.Moeda(soma)}    Impostos (IPI + ST): {ApiCadastros.Moeda(impostos)}", 10, true);
        pdf.Linha($"Total do pedido: {ApiCadastros.Moeda(Jd.Dec(p, "ValorTotal", soma + impostos))}", 12, true);
        if (!string.IsNullOrWhiteSpace(Jd.Str(p, "ObservacaoPedido"))) pdf.Linha("Observação: " + Jd.Str(p, "ObservacaoPedido"));
        return pdf.Gerar();
    }
}
