/*
 * Checks a line's price-table link on its own: the table id must be non-empty and the value above
 * zero, with fixed messages that carry no product id.
 */
using FluentValidation;
using TaldaNo.Validacoes;
using System.Threading;
using System.Threading.Tasks;

namespace TaldaNo.Pedidos.Validacoes
{
    public class ItemPedidoPrecoProdutoValidator : CustomAbstractValidator<PedidoFVItemTabelaPreco>
    {
        public ItemPedidoPrecoProdutoValidator() : base()
        {
            RuleFor(x => x.Id_TabelaPreco)
                .NotEmpty()
                .WithMessage("Tabela de Preço não foi informado");

            RuleFor(x => x.Valor)
                .GreaterThan(0)
                .WithMessage("Valor da Tabela de Preço deve ser maior que zero");
        }

        /// <summary>
        /// Delegates to the base helper, so a failure is thrown as the project's
        /// ValidationException.
        /// </summary>
        public override Task ValidateAndThrowAsync(PedidoFVItemTabelaPreco instance, CancellationToken cancellationToken = default)
        {
            return this.BaseValidateAndThrowAsync(instance, cancellationToken);
        }
    }
}
