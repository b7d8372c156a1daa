/*
 * Requires a price-table entry's Valor to be present and above zero, with FluentValidation's
 * default messages since none are set.
 */
using FluentValidation;
using TaldaNo.Produtos;
using TaldaNo.Validacoes;
using System.Threading;
using System.Threading.Tasks;

namespace TaldaNo.Pedidos.Validacoes
{
    public class PrecoProdutoValidator : CustomAbstractValidator<TabelaPrecoProdutoModel>
    {
        public PrecoProdutoValidator()
        {
            RuleFor(x => x.Valor)
                .NotNull()
                .GreaterThan(0);
        }

        /// <summary>
        /// Delegates to the shared helper, so failures come out as the project's exception.
        /// </summary>
        public override Task ValidateAndThrowAsync(TabelaPrecoProdutoModel instance, CancellationToken cancellationToken = default)
        {
            return this.BaseValidateAndThrowAsync(instance, cancellationToken);
        }
    }
}
