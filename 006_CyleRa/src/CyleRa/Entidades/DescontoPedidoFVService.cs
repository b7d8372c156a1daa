/*
 * Works out and checks discounts on order items. Discounts are stored per item in
 * DescontoAcrescimo as an amount on the gross value without taxes, negative meaning a discount.
 * The Apura methods turn a target total, a net unit price or a percentage into that amount, using
 * the tax index from ImpostoPedidoFVService. The ValidaDescontoPercentual overloads check each
 * item's discount against the highest of the client, price table and configured default limits,
 * and ValidaTrocaCliente runs that check with a newly chosen client's limit.
 */
using NordaNor;
using System;
using System.Threading.Tasks;

using JaldaTo;
using JaldaTo.Exceptions;

using CyleRa.DataBase;
using CyleRa.Services;

using TaldaNo;
using TaldaNo.Pedidos;
using TaldaNo.Configuracoes;
using TaldaNo.Pessoas;
using TaldaNo.Produtos;

namespace CyleRa.Entidades
{
    public class DescontoPedidoFVService
    {
        private readonly DBContextFactory DBContextFactory;
        private readonly ImpostoPedidoFVService ImpostoPedidoFVService;
        private readonly ConfigService ConfigService;

        public DescontoPedidoFVService(
            DBContextFactory pDBContextFactory,
            ImpostoPedidoFVService pImpostoPedidoFVService,
            ConfigService pConfigService)
        {
            DBContextFactory = pDBContextFactory;
            ImpostoPedidoFVService = pImpostoPedidoFVService;
            ConfigService = pConfigService;
        }

        /// <summary>
        /// Returns the discount or surcharge as a percent of the gross value; for example,
        /// DescontoAcrescimo -10 on 200 gives -5. A gross value of zero or less returns 0, so the
        /// division never sees zero.
        /// </summary>
        public decimal ApuraPercentualDesconto(PedidoFVItemModel pItem)
        {
            if (pItem.ValorTotalBrutoSemImpostos <= 0) return 0;

            return (pItem.DescontoAcrescimo / pItem.ValorTotalBrutoSemImpostos) * 100;
        }

        /// <summary>
        /// Both totals are scaled by the tax index, and the difference is brought back to a value
        /// without taxes. Example: gross 100, index 1.1, new total 99 gives (99 - 110) / 1.1 = -10.
        /// </summary>
        public async Task<decimal> ApuraDescontoPorTotal(PedidoFVItemModel pItem, decimal pNovoValorTotal)
        {
            decimal indiceImpostos = ImpostoPedidoFVService.GetIndiceImpostos(pItem);
            decimal descontoSemImpostos = pItem.ValorTotalBrutoSemImpostos * indiceImpostos;

            return (pNovoValorTotal - descontoSemImpostos) / indiceImpostos;
        }

        public async Task<decimal> ApuraDescontoPorUnitarioLiquido(PedidoFVItemModel pItem, decimal pNovoValorUnitarioLiquido)
        {
            var indiceImpostos = ImpostoPedidoFVService.GetIndiceImpostos(pItem);

            // The unit price is turned into a taxed total, with OrValue(1m) supplying 1 as the
            // quantity fallback. Example: unit 9, index 1.1, quantity 10 gives 99, which the
            // total-based calculation then handles.
            var novoTotal = pNovoValorUnitarioLiquido * indiceImpostos * pItem.Quantidade.OrValue(1m);

            return await ApuraDescontoPorTotal(pItem, novoTotal);
        }

        /// <summary>
        /// The sign follows pPercentual; 5 on a gross of 200 gives 10.
        /// </summary>
        public decimal ApuraDescontoPorPercentual(PedidoFVItemModel pItem, decimal pPercentual)
        {
            return pItem.ValorTotalBrutoSemImpostos * pPercentual / 100;
        }

        public async Task ValidaDescontoPercentual(PedidoFVItemModel pItem, PedidoFVModel pPedidoModel, decimal? pDescontoMaximoCliente = null)
        {
            DBContext dbContext = DBContextFactory.NewDBContext();
            ClienteModel cliente = await dbContext.Cliente.GetAsync(pPedidoModel.Id_Cliente);
            TabelaPrecoProdutoModel tabelaPreco = await dbContext.TabelaPrecoProduto.GetAsync(pItem.TabelaPreco.Id_PrecoProduto);

            // An explicitly passed limit replaces the stored client's limit, which lets
            // ValidaTrocaCliente check against a client not yet on the order.
            decimal? descontoCliente = pDescontoMaximoCliente ?? cliente?.DescontoMaximo;
            decimal? descontoTabelaPreco = tabelaPreco?.DescontoMaximo;

            decimal descontoPadrao = await ConfigService.Get<decimal>(Config.FV_DESCONTO_MAXIMO_PADRAO);

            decimal percentual = ApuraPercentualDesconto(pItem);

            // Only discounts, which are negative, are checked; surcharges pass. Missing limits
            // count as 0. Example: client 5, table null, default 3 gives a limit of 5, so a 6%
            // discount throws.
            if (percentual < 0)
            {
                percentual = Math.Abs(percentual);

                decimal maxDesconto = Math.Max(Math.Max((descontoCliente ?? 0), (descontoTabelaPreco ?? 0)), descontoPadrao);
                if (percentual > maxDesconto)
                {
                    throw new ValmelorException($"O desconto informado ultrapassou o desconto máximo de {maxDesconto}%:\n" +
                        $"Desconto informado: {Math.Round(percentual, 4)}%\n" +
                        $"Desconto máximo deste cliente: {(descontoCliente ?? 0)}%\n" +
                        $"Desconto máximo deste produto: {(descontoTabelaPreco ?? 0)}%\n" +
                        $"Desconto máximo padrão: {descontoPadrao}%");
                }
            }
        }

        public async Task ValidaDescontoPercentual(PedidoFVModel pPedido, decimal? pDescontoMaximoCliente = null)
        {
            //não usa foreach por estar dentro de uma task e ter que chamar outra função async
            await pPedido.Itens.ForEachAsync(async pItem =>
            {
                try
                {
                    await ValidaDescontoPercentual(pItem, pPedido, pDescontoMaximoCliente);
                }
                catch (ValmelorException ex) when (ex.Aviso)
                {
                    DBContext dBContext = DBContextFactory.NewDBContext();
                    ProdutoModel produtoModel = await dBContext.Produto.GetAsync(pItem.Id_Produto);

                    throw ValmelorException.CreateInstance(ex, $"Produto {produtoModel?.CodigoInterno ?? pItem.Id_Produto}:", false);
                }
            });
        }

        public async Task ValidaTrocaCliente(PedidoFVModel pPedido, ClienteModel pClienteSelecionado)
        {
            // The check runs only when the new client has a positive limit.
            if (pClienteSelecionado.DescontoMaximo > 0)
            {
                try
                {
                    await ValidaDescontoPercentual(pPedido, pClienteSelecionado.DescontoMaximo);
                }
                catch (ValmelorException ex) when (ex.Aviso)
                {
                    throw ValmelorException.CreateInstance(ex, $"Alguns produtos possuem um desconto superior ao limite máximo, altere o desconto destes produtos antes de alterar o cliente: \n", false);
                }
            }
        }

        public async Task<decimal> GetDescontoPadrao(PedidoFVModel pPedidoModel)
        {
            DBContext dBContext = DBContextFactory.NewDBContext();

            ClienteModel cliente = await dBContext.Cliente.GetAsync(pPedidoModel.Id_Cliente);
            // Returns 0 when the client is missing or has no limit.
            return cliente?.DescontoMaximo ?? 0.0m;
        }
    }
}
