/*
 * Computes the IPI and ST taxes for an order item and stores them on the item. PreencheImpostos
 * loads the order's client, then calls ApuraIPI, which takes the rate from the product's NCM, and
 * ApuraST, which takes the rate from the price-table entry adjusted by the client's tax profile.
 * Both use the item's net value without taxes as the base and CalculaValorImposto for the amount.
 * GetTotalImpostos and GetIndiceImpostos only read the taxes already stored on the item, so they
 * reflect PreencheImpostos only after it has run.
 */
using TaldaNo.Pedidos;
using TaldaNo.Pessoas;
using TaldaNo.Produtos;
using CyleRa.DataBase;
using System;
using System.Threading.Tasks;
namespace CyleRa.Entidades
{
    public class ImpostoPedidoFVService
    {
        private readonly DBContextFactory DBContextFactory;
        public ImpostoPedidoFVService(DBContextFactory pDBContextFactory)
        {
            DBContextFactory = pDBContextFactory;
        }
        public async Task PreencheImpostos(PedidoFVItemModel pItem, TabelaPrecoProdutoModel pPrecoProduto, PedidoFVModel pPedido)
        {
            ClienteModel _cliente = await DBContextFactory.NewDBContext().Cliente.GetAsync(pPedido.Id_Cliente);

            IpiImposto _ipi = await ApuraIPI(pItem);
            // Values are compared, so a null result clears an existing IPI, while a result with
            // the same value leaves the current object in place.
            if (_ipi?.Valor != pItem.Ipi?.Valor)
                pItem.Ipi = _ipi;

            StImposto _st = await ApuraST(pItem, pPrecoProduto, _cliente);
            if (_st?.Valor != pItem.ST?.Valor)
                pItem.ST = _st;
        }

        public async Task<IpiImposto> ApuraIPI(PedidoFVItemModel pItem)
        {
            NordaNor.DBContext _db = DBContextFactory.NewDBContext();

            ProdutoModel _produto = await _db.Produto.GetAsync(pItem.Id_Produto);
            NcmModel _ncm = await _db.Ncm.GetAsync(_produto?.Id_Ncm);
            // IPI applies only when the NCM exists and its rate is positive; null means no IPI.
            if (_ncm != null && _ncm.Ipi > decimal.Zero)
            {
                IpiImposto _ipi = new IpiImposto()
                {
                    Aliquota = _ncm.Ipi,
                    Base = pItem.ValorTotalLiquidoSemImpostos
                };
                _ipi.Valor = CalculaValorImposto(_ipi);
                return _ipi;
            }
            else
                return null;
        }

        public async Task<StImposto> ApuraST(PedidoFVItemModel pItem, TabelaPrecoProdutoModel pTabelaPrecoProduto, ClienteModel pCliente)
        {
            decimal _st = pTabelaPrecoProduto?.AliquotaST ?? decimal.Zero;
            // The Simples Nacional rate replaces the standard rate, and a non-contributor client
            // zeroes it, overriding both. A null client keeps the standard rate.
            if (pCliente?.TipoEnquadramentoFiscal == TipoEnquadramentoFiscalEnum.SIMPLES_NACIONAL)
                _st = pTabelaPrecoProduto?.AliquotaSTSimples ?? decimal.Zero;
            if (pCliente?.TipoContribuinte == TipoContribuinteEnum.NÃO_CONTRIBUINTE)
                _st = decimal.Zero;
            if (_st > decimal.Zero)
            {
                StImposto _stImp = new StImposto()
                {
                    Aliquota = _st,
                    Base = pItem.ValorTotalLiquidoSemImpostos
                };
                _stImp.Valor = CalculaValorImposto(_stImp);
                return _stImp;
            }
            else
                return null;
        }

        public decimal GetTotalImpostos(PedidoFVItemModel pItem)
        {
            // A missing tax counts as zero.
            return (pItem.Ipi?.Valor ?? decimal.Zero) + (pItem.ST?.Valor ?? decimal.Zero);
        }
        public decimal GetIndiceImpostos(PedidoFVItemModel pItem)
        {
            // The factors multiply rather than add: IPI 10 and ST 5 give 1.10 × 1.05 = 1.155.
            decimal _fatorSt = decimal.One + (pItem.ST?.Aliquota ?? decimal.Zero) / 100;
            return (decimal.One + (pItem.Ipi?.Aliquota ?? decimal.Zero) / 100) * _fatorSt;
        }

        private decimal CalculaValorImposto(ImpostoBaseProduto pImposto)
        {
            // The rate is a percentage with no rounding: base 200 at rate 10 gives 200 × 0.10 =
            // 20.
            return pImposto.Base * (pImposto.Aliquota / 100);
        }
    }
}
