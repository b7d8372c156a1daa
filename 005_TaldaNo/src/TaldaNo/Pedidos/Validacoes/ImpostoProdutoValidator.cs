using System.Threading;
using System.Threading.Tasks;
using TaldaNo.Validacoes;

namespace TaldaNo.Pedidos.Validacoes
{
    /// <summary>The IValidator&lt;ImpostoBaseProduto&gt; that ItemPedidoFVValidator takes for Ipi and ST: the item's taxes carry no rules of their own.</summary>
    public class ImpostoProdutoValidator : CustomAbstractValidator<ImpostoBaseProduto>
    {
        public override Task ValidateAndThrowAsync(ImpostoBaseProduto instance, CancellationToken cancellationToken = default) =>
            BaseValidateAndThrowAsync(instance, cancellationToken);
    }
}
