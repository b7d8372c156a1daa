/*
 * Validates one order line: product id, positive quantity, unit price and net total, the optional
 * IPI and ST taxes through the injected tax validator, and the line's price-table reference. Each
 * failing message embeds the product id, so errors from several lines can be told apart.
 */
using FluentValidation;
using JaldaTo.Reflection;
using TaldaNo.Validacoes;
using System.Threading;
using System.Threading.Tasks;

namespace TaldaNo.Pedidos.Validacoes
{
    public class ItemPedidoFVValidator : CustomAbstractValidator<PedidoFVItemModel>
    {
        public ItemPedidoFVValidator(IValidator<ImpostoBaseProduto> impostoValidator, IValidator<PedidoFVItemTabelaPreco> precoProdutoValidator) : base()
        {

            RuleFor(x => x.Id_Produto)
                .NotEmpty()
                .WithMessage("O produto não foi informado");

            // The message is built per failing item: Id_Produto "P1" with Quantidade 0 yields
            // "Produto [P1]: Quantidade não foi informada".
            RuleFor(x => x.Quantidade)
                .GreaterThan(0)
                .WithMessage(item => $"Produto [{item.Id_Produto}]: Quantidade não foi informada");

            RuleFor(x => x.ValorUnitario)
                .GreaterThan(0)
                .WithMessage(item => $"Produto [{item.Id_Produto}]: Valor Unitário deve ser maior que zero");

            // The tax rules run only when the tax object is present, so a null Ipi or ST passes.
            RuleFor(x => x.Ipi)
                .SetValidator(impostoValidator)
                .When(x => x.Ipi != null);

            RuleFor(x => x.ST)
                .SetValidator(impostoValidator)
                .When(x => x.ST != null);

            RuleFor(x => x.TabelaPreco.Id_TabelaPreco)
                .NotEmpty()
                .WithMessage(item => $"Produto [{item.Id_Produto}]: Tabela de Preço não foi informada");

            RuleFor(x => x.TabelaPreco.Valor)
                .GreaterThan(0)
                .WithMessage(item => $"Produto [{item.Id_Produto}]: Valor da Tabela de Preço deve ser maior que zero");

            RuleFor(x => x.ValorTotalLiquido)
                .GreaterThan(0)
                .WithMessage(item => $"Produto [{item.Id_Produto}]: O valor total líquido calculado ({item.ValorTotalLiquido}) deve ser maior do que zero");
        }

        /// <summary>
        /// Calls the base helper rather than this.ValidateAndThrowAsync, which would bind back to
        /// this override and recurse.
        /// </summary>
        public override Task ValidateAndThrowAsync(PedidoFVItemModel instance, CancellationToken cancellationToken = default)
        {
            return this.BaseValidateAndThrowAsync(instance, cancellationToken);
        }
    }
}
