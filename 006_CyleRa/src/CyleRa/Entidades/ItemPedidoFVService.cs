/*
 * Builds and keeps up to date the items of a sales order: choosing the price entry, applying the
 * payment condition's price index, keeping discount or surcharge values, checking quantities,
 * filling taxes and computing item and order totals. Most changes set one field on the item and
 * then call AtualizaValores. It reloads the base price, validates the discount, fills taxes and
 * recomputes both the item total and the order total. Every database read opens its own context
 * through the factory. NewItem and AddItemPedido chain these steps to create items and put them
 * into the order.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using JaldaTo.Exceptions;
using TaldaNo.Configuracoes;
using TaldaNo.Pedidos;
using TaldaNo.Produtos;
using CyleRa.DataBase;
using CyleRa.Services;
using CyleRa.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Entidades
{
    public class ItemPedidoFVService
    {
        private readonly DBContextFactory DBContextFactory;
        private readonly DescontoPedidoFVService DescontoPedidoFVService;
        private readonly ProdutoVariacaoService ProdutoVariacaoService;
        private readonly ProdutoService ProdutoService;
        private readonly ImpostoPedidoFVService ImpostoPedidoFVService;
        private readonly ConfigService ConfigService;
        public ItemPedidoFVService(
            DBContextFactory pDBContextFactory,
            DescontoPedidoFVService pDescontoPedidoFVService,
            ImpostoPedidoFVService pImpostoPedidoFVService,
            ProdutoService pProdutoService,
            ProdutoVariacaoService pProdutoVariacaoService,
            ConfigService pConfigService)
        {
            this.DBContextFactory = pDBContextFactory;
            this.DescontoPedidoFVService = pDescontoPedidoFVService;
            this.ImpostoPedidoFVService = pImpostoPedidoFVService;
            this.ProdutoVariacaoService = pProdutoVariacaoService;
            this.ProdutoService = pProdutoService;
            this.ConfigService = pConfigService;
        }

        /// <summary>
        /// Moves the item to another price entry; the same id is a no-op and an unknown id throws.
        /// The discount is kept as a percentage across the switch, so its value is recomputed
        /// against the new base price.
        /// </summary>
        public async Task TrocaPrecoProduto(PedidoFVItemModel pItem, string pIdPrecoProduto, PedidoFVModel pPedido)
        {
            if (pItem.TabelaPreco.Id_PrecoProduto != pIdPrecoProduto)
            {                
                TabelaPrecoProdutoModel precoProduto = await DBContextFactory.NewDBContext().TabelaPrecoProduto.GetAsync(pIdPrecoProduto);
                if (precoProduto is null)
                {
                    throw new ValmelorException($"Nenhuma tabela de preços localizada com o código {pIdPrecoProduto}");
                }

                // Read before the price id changes, because AtualizaValores below replaces the
                // base price the percentage is derived from.
                decimal percentualDescAcresc = DescontoPedidoFVService.ApuraPercentualDesconto(pItem);

                pItem.TabelaPreco.Id_TabelaPreco = precoProduto.Id_TabelaPreco;
                pItem.TabelaPreco.Id_PrecoProduto = precoProduto.Id;
                await AtualizaValores(pItem, pPedido);

                // A zero percentage needs no recalculation; any other is reapplied after the new
                // price is in place.
                if (percentualDescAcresc != decimal.Zero)
                {
                    await RecalculaDescontoPorPercentual(pItem, pPedido, percentualDescAcresc);
                }
            }
        }

        /// <summary>
        /// The target is compared with the unit value without taxes. The discount service derives
        /// the discount that reaches it, and AtualizaValores then rebuilds prices and totals. An
        /// unchanged value skips every database read.
        /// </summary>
        public async Task AjustaValorUnitarioLiquido(PedidoFVItemModel pItem, PedidoFVModel pPedido, decimal pNovoValorUnitarioLiquido)
        {
            if (pItem.ValorUnitarioLiquidoSemImpostos != pNovoValorUnitarioLiquido)
            {                
                pItem.DescontoAcrescimo = await DescontoPedidoFVService.ApuraDescontoPorUnitarioLiquido(pItem, pNovoValorUnitarioLiquido);                
                await AtualizaValores(pItem, pPedido);
            }
        }

        /// <summary>
        /// Works like AjustaValorUnitarioLiquido, but the target is the item total, compared with
        /// ValorTotalLiquido, which ApuraValorTotalItem builds with taxes included.
        /// </summary>
        public async Task AjustaValorTotal(PedidoFVItemModel pItem, PedidoFVModel pPedido, decimal pNovoValorTotal)
        {
            if (pItem.ValorTotalLiquido != pNovoValorTotal)
            {                
                pItem.DescontoAcrescimo = await DescontoPedidoFVService.ApuraDescontoPorTotal(pItem, pNovoValorTotal);
                await AtualizaValores(pItem, pPedido);
            }
        }

        /// <summary>
        /// Turns a percentage into a discount value and only writes and refreshes the item when the
        /// change is real.
        /// </summary>
        public async Task RecalculaDescontoPorPercentual(PedidoFVItemModel pItem, PedidoFVModel pPedido, decimal pPercentual)
        {
            decimal descontoPadrao = DescontoPedidoFVService.ApuraDescontoPorPercentual(pItem, pPercentual);
            // Both values are rounded to four places and must differ by more than 0.0005. For
            // example, 1.23454 gives 1.2345 and 1.23456 gives 1.2346; the gap is 0.0001, so
            // nothing is updated and no refresh runs.
            if (Math.Abs(Math.Round(pItem.DescontoAcrescimo, 4) - Math.Round(descontoPadrao, 4)) > 0.0005M)
            {                
                pItem.DescontoAcrescimo = descontoPadrao;
                await AtualizaValores(pItem, pPedido);
            }
        }

        public async Task ValidaQuantidadeItem(PedidoFVItemModel pItem)
        {
            ProdutoModel produto = await DBContextFactory.NewDBContext().Produto.GetAsync(pItem.Id_Produto);
            // A missing product, or a multiple of zero, accepts any quantity. Otherwise the
            // decimal remainder must be zero: with multiple 6, quantity 12 passes and 10 leaves 4
            // and throws; with multiple 1.5, quantity 4.5 passes.
            if ((produto?.QuantidadeMultipla ?? decimal.Zero) != decimal.Zero
                    && (pItem.Quantidade % (produto?.QuantidadeMultipla)) != 0)
            {
                throw new ValmelorException($"A quantidade deste produto deve ser múltipla de {produto?.QuantidadeMultipla}!");
            }
        }

        /// <summary>
        /// Checks all items concurrently, with each task opening its own contexts. Exceptions whose
        /// Aviso is set are rethrown with the product's internal code as a prefix, or its id when
        /// the product is not found; all other exceptions pass through unchanged.
        /// </summary>
        public async Task ValidaQuantidadeItens(PedidoFVModel pPedido)
            => await pPedido.Itens.ForEachParallelAsync(async pItem =>
            {
                try
                {
                    await ValidaQuantidadeItem(pItem);
                }
                catch (ValmelorException e) when (e.Aviso)
                {
                    ProdutoModel produto = await DBContextFactory.NewDBContext().Produto.GetAsync(pItem.Id_Produto);
                    throw ValmelorException.CreateInstance(e, $"Produto {produto?.CodigoInterno ?? pItem.Id_Produto}:", false);
                }
            });

        /// <summary>
        /// Changes the quantity while keeping the discount percentage. The percentage is taken
        /// before the quantity changes, so the new discount value follows the new quantity.
        /// </summary>
        public async Task AlteraQuantidadeItem(PedidoFVItemModel pItem, decimal pQuantidade, PedidoFVModel pPedido)
        {
            if (pItem.Quantidade != pQuantidade)
            {                
                decimal quantidadeAnterior = pItem.Quantidade;
                decimal percentualDescAcresc = DescontoPedidoFVService.ApuraPercentualDesconto(pItem);

                pItem.Quantidade = pQuantidade;

                // When the recalculation throws, the old quantity is restored and its discount
                // rebuilt before the original exception is rethrown, so the item goes back to its
                // earlier values.
                try
                {
                    await RecalculaDescontoPorPercentual(pItem, pPedido, percentualDescAcresc);
                }
                catch
                {
                    pItem.Quantidade = quantidadeAnterior;
                    await RecalculaDescontoPorPercentual(pItem, pPedido, percentualDescAcresc);
                    throw;
                }

                // Needed even after a successful recalculation: RecalculaDescontoPorPercentual
                // only refreshes when the discount value moved, but a new quantity always changes
                // the totals.
                await AtualizaValores(pItem, pPedido);
            }
        }

        public async Task AtualizaValores(PedidoFVItemModel pItem, PedidoFVModel pPedido)
        {
            // The base price is reloaded on every call. A missing price entry gives a base of 0,
            // which makes the unit price 0.
            TabelaPrecoProdutoModel precoProduto = await DBContextFactory.NewDBContext().TabelaPrecoProduto.GetAsync(pItem.TabelaPreco.Id_PrecoProduto);
            pItem.TabelaPreco.Valor = precoProduto?.Valor ?? 0m;
            
            decimal indiceReajusteTabelaPreco = await GetIndiceReajusteTabelaPreco(pPedido);
            // The base price is multiplied by the payment condition index; for example, base 50
            // with index 1.05 gives a unit price of 52.50.
            pItem.ValorUnitario = pItem.TabelaPreco.Valor * indiceReajusteTabelaPreco;

            try
            {
                await DescontoPedidoFVService.ValidaDescontoPercentual(pItem, pPedido, null);
            }
            catch
            {
                // A rejected discount is reset to zero before the exception goes up. The finally
                // block still fills taxes and totals, so the item and order reflect the reset
                // value.
                pItem.DescontoAcrescimo = 0;
                throw;
            }
            finally
            {
                await this.ImpostoPedidoFVService.PreencheImpostos(pItem, precoProduto, pPedido);

                // Cleared first, so the field reads zero rather than a stale total if
                // ApuraValorTotalItem throws.
                pItem.ValorTotalLiquido = decimal.Zero;
                pItem.ValorTotalLiquido = ApuraValorTotalItem(pItem);

                // Each item change ends by recomputing the order total.
                pPedido.ValorTotal = pPedido.CalculaValorTotal();
            }
        }

        /// <summary>
        /// With variations, the total is the sum of quantity times unit value over the variations;
        /// without them, it is the net value without taxes plus the item's taxes. Math.Round on
        /// decimal defaults to rounding halves to even, so 3 × 10.005 + 1 × 5 = 35.015 gives 35.02.
        /// </summary>
        public decimal ApuraValorTotalItem(PedidoFVItemModel pItem)
            => Math.Round(pItem.Variacoes.Any()
                ? pItem.Variacoes.Sum(v => v.Quantidade * v.ValorUnitario)
                : pItem.ValorTotalLiquidoSemImpostos + this.ImpostoPedidoFVService.GetTotalImpostos(pItem), decimals: 2);

        /// <summary>
        /// Looks up one table only, with no variation filter. When the table id is empty, it
        /// returns null without querying.
        /// </summary>
        public async Task<TabelaPrecoProdutoModel> GetPrecoProduto(string pIdProduto, string pIdTabelaPreco)
            => pIdTabelaPreco.IsNotEmpty()
            ? (await GetPrecosProduto(pIdProduto, new List<string> { pIdTabelaPreco }, null))
                .FirstOrDefault()
            : default;

        /// <summary>
        /// Filters by product and allowed tables, then orders by table description. The variation
        /// filter is added only when a variation id is given, and the ordering is applied again
        /// after it because Where drops the ordered type.
        /// </summary>
        public async Task<ObservableCollection<TabelaPrecoProdutoModel>> GetPrecosProduto(string pIdProduto, IEnumerable<string> pIdTabelasDisponiveis, string idVariacao)
        {
            IOrderedQueryable<TabelaPrecoProdutoModel> precos = 
                DBContextFactory.NewDBContext().TabelaPrecoProduto
                    .QueryLista()
                    .Where(p => p.Id_Produto == pIdProduto && pIdTabelasDisponiveis.Contains(p.Id_TabelaPreco))
                    .Distinct()
                    .OrderBy(e => e.Id_TabelaPrecoNavigation.Descricao);

            if (idVariacao != null)
                precos = precos.Where(p => p.Id_Variacao == idVariacao).OrderBy(e => e.Id_TabelaPrecoNavigation.Descricao);

            return await precos.ToObservableCollectionAsync();
        }

        /// <summary>
        /// One context serves both queries. Only prices tied to one of the product's variations are
        /// kept, so prices without a variation are excluded. Grouping by table runs in memory after
        /// the sorted list is loaded, and groups appear in the order their first entry has.
        /// </summary>
        public async Task<ObservableCollection<IGrouping<string, TabelaPrecoProdutoModel>>> GetPrecosProdutoAgrupado(string pIdProduto, IEnumerable<string> pIdTabelasDisponiveis)
        {
            var dbContext = DBContextFactory.NewDBContext();
            ObservableCollection<string> variacoes = await dbContext.ProdutoVariacao
                .Where(v => v.Id_Produto == pIdProduto)
                .Select(v => v.Id)
                .ToObservableCollectionAsync();
            
            ObservableCollection<IGrouping<string, TabelaPrecoProdutoModel>> precosAgrupados =
                (await dbContext.TabelaPrecoProduto
                    .QueryLista()
                    .Where(p => p.Id_Produto == pIdProduto && pIdTabelasDisponiveis.Contains(p.Id_TabelaPreco) && variacoes.Any(v => v == p.Id_Variacao))
                    .Distinct()
                    .OrderBy(e => e.Id_TabelaPrecoNavigation.Descricao)
                    .ToObservableCollectionAsync())
                        .GroupBy(p => p.Id_TabelaPreco)
                        .ToObservableCollection();

            return precosAgrupados;
        }

        /// <summary>
        /// Loads the product's images explicitly and picks the one marked as main. The lookup
        /// string stays empty when the product is missing and becomes null when no image is marked
        /// main; either one is passed to ProdutoService.GetImagem.
        /// </summary>
        public async Task<System.IO.Stream> GetImagemProduto(PedidoFVItemModel pItem)
        {
            DBContext dbContext = DBContextFactory.NewDBContext();
            TaldaNo.Produtos.ProdutoModel produto = await dbContext.Produto.GetAsync(pItem.Id_Produto);

            string urlImagem = "";
            if (produto != null)
            {
                await dbContext.Entry(produto).Collection(p => p.Imagens).LoadAsync();
                urlImagem = produto.Imagens
                    .FirstOrDefault(p => p.Principal)?.Imagem;
            }

            return this.ProdutoService.GetImagem(urlImagem);
        }

        /// <summary>
        /// Shows the adjusted price, not the stored one. With base 100 and index 1.1, the text is
        /// 110 formatted as currency in the current culture, then " - " and the table description.
        /// A missing table leaves the text after the dash empty.
        /// </summary>
        public async Task<string> GetDescricaoComboTabelaPreco(TabelaPrecoProdutoModel pPreco, PedidoFVModel pPedido)
        {
            decimal indiceReajusteTabelaPreco = await GetIndiceReajusteTabelaPreco(pPedido);
            decimal valor = pPreco.Valor * indiceReajusteTabelaPreco;
            TabelaPrecoModel tabelaPreco = await DBContextFactory.NewDBContext().TabelaPreco.GetAsync(pPreco.Id_TabelaPreco);
            return string.Format("{0:C} - {1}", valor, tabelaPreco?.Descricao);
        }

        public async Task<string> GetDescricaoComboTabelaPrecoVariacao(string pIdTabelaPreco)
        {
            TabelaPrecoModel tabelaPreco = await DBContextFactory.NewDBContext().TabelaPreco.GetAsync(pIdTabelaPreco);
            return tabelaPreco?.Descricao ?? "";
        }

        /// <summary>
        /// The index defaults to 1, meaning no change, when the order has no payment condition or
        /// the condition is not found. An index of 0.95 turns a base of 100 into 95.
        /// </summary>
        public async Task<decimal> GetIndiceReajusteTabelaPreco(PedidoFVModel pPedido)
        {
            if (string.IsNullOrEmpty(pPedido.Id_CondicaoPagamento))
            {
                return decimal.One;
            }

            return (await DBContextFactory.NewDBContext().CondicaoPagamento.GetAsync(pPedido.Id_CondicaoPagamento))?.IndiceReajustePreco ?? decimal.One;
        }

        //Retorna um item válido para ser adicionado a coleção de itens do pedido
        public async Task<PedidoFVItemModel> NewItem(
            PedidoFVModel pPedido, 
            string pIdProduto, 
            string pIdTabelaPreco = null, 
            decimal pQuantidade = decimal.Zero, 
            decimal pUnitarioLiquido = decimal.Zero,
            ICollection<string> idsTabelasLiberadas = null)
        {
            // Starts with only product and quantity; prices, discount and taxes come from the
            // calls below.
            var item = new PedidoFVItemModel
            {
                Id_Produto = pIdProduto,
                Quantidade = pQuantidade,
            };

            //Tenta determinar qual seria a melhor tabela de preço a utilizar
            TabelaPrecoProdutoModel precoProduto = await GetPrecoProduto(pIdProduto, pIdTabelaPreco);
            // Falls back in order: the requested table, then the configured default table, then
            // the first allowed table in description order.
            if (precoProduto is null)
            {
                precoProduto = await GetPrecoProduto(pIdProduto, await ConfigService.Get<string>(Config.FV_TABELA_PRECO));
            }
            if (precoProduto is null && idsTabelasLiberadas != null)
            {
                precoProduto = (await GetPrecosProduto(pIdProduto, idsTabelasLiberadas, null)).FirstOrDefault();
            }

            // When no price entry is found, the item keeps none and AtualizaValores gives it a
            // base price of 0.
            if (precoProduto != null)
            {
                await TrocaPrecoProduto(item, precoProduto.Id, pPedido);
            }

            //Se o unitario líquido esta "setado", devemos ajustá le no nosso item, ajustando o total do item tambem
            if (pUnitarioLiquido.IsNotEmpty())
            {
                await AjustaValorUnitarioLiquido(item, pPedido, pUnitarioLiquido);
            }

            //Precisamos recalcular o valor dos impostos, pois pode ter variado entre as tabelas de preço
            await AtualizaValores(item, pPedido);

            /*Se o desconto vier do "UnitarioLiquido" nós devemos ignorar o desconto padrão,
              pois o unitario liquido que o cliente esta solicitando pode ser maior*/
            if (pUnitarioLiquido.IsEmpty())
            {
                // The order's default discount is applied only when no net unit value was
                // requested, and a zero default leaves the discount untouched.
                decimal descontoPadrao = await DescontoPedidoFVService.GetDescontoPadrao(pPedido);
                if (descontoPadrao != decimal.Zero)
                {
                    descontoPadrao *= -1; //Acrescimo por padrão
                    await RecalculaDescontoPorPercentual(item, pPedido, descontoPadrao);
                }
            }
            return item;
        }

        /// <summary>
        /// With variations, the given item is not added. Each variation becomes its own order item,
        /// holding only that variation, so ApuraValorTotalItem sums just that one. Each item is
        /// added to the order before AtualizaValores, whose last step recomputes the order total.
        /// </summary>
        public async Task AddItemPedido(PedidoFVModel pPedido, PedidoFVItemModel pItem)
        {
            if (pItem.Variacoes.Any())
            {
                foreach (PedidoFVItemVariacaoModel pItemVariacao in pItem.Variacoes)
                {
                    PedidoFVItemModel newItem = await NewItem(pPedido, pItem.Id_Produto ?? ""
                        , pQuantidade: pItemVariacao.Quantidade);
                    // A null price entry id becomes an empty string, which TrocaPrecoProduto looks
                    // up like any other id unless the item already points to it.
                    await TrocaPrecoProduto(newItem, pItemVariacao.Id_PrecoProduto ?? "", pPedido);
                    newItem.Id_Variacao = pItemVariacao.Id_Variacao;
                    newItem.Variacoes.Add(pItemVariacao);
                    pPedido.Itens.Add(newItem);
                    await AtualizaValores(newItem, pPedido);
                }
            }
            else
            {
                // Without variations, an item with no price entry gets one from its price table
                // when a match exists. It is then added and refreshed, which also updates the
                // order total.
                if (string.IsNullOrEmpty(pItem.TabelaPreco.Id_PrecoProduto))
                {
                    TabelaPrecoProdutoModel precoProduto = await GetPrecoProduto(pItem.Id_Produto, pItem.TabelaPreco.Id_TabelaPreco);
                    if (precoProduto != null)
                    {
                        await TrocaPrecoProduto(pItem, precoProduto.Id, pPedido);
                        await AtualizaValores(pItem, pPedido);
                    }
                }
                pPedido.Itens.Add(pItem);
                await AtualizaValores(pItem, pPedido);
            }
        }
    }
}
