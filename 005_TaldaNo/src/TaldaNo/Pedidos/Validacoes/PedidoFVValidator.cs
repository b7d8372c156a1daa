/*
 * Validates a whole order header, then every line through ItemPedidoFVValidator, and finishes by
 * checking that the stated total matches the recomputed one.
 */
using FluentValidation;
using TaldaNo.Validacoes;
using System.Threading;
using System.Threading.Tasks;

namespace TaldaNo.Pedidos.Validacoes
{
    public class PedidoFVValidator : CustomAbstractValidator<PedidoFVModel>
    {
        public PedidoFVValidator(ItemPedidoFVValidator itemValidator) : base()
        {
            RuleFor(x => x.Id_Cliente)
                .NotEmpty()
                .WithMessage("Cliente não foi informado.");

            RuleFor(x => x.Id_TipoPedido)
                .NotEmpty()
                .WithMessage("Tipo do Pedido não foi informado.");

            RuleFor(x => x.Id_Usuario)
                .NotEmpty();

            RuleFor(x => x.Id_Representante)
                .NotEmpty();

            // When applies to the NotEmpty before it, so a bonus order (Bonificacao true) may
            // leave the payment condition empty.
            RuleFor(x => x.Id_CondicaoPagamento)
                .NotEmpty()
                .When(x => !x.Bonificacao)
                .WithMessage("Condição de Pagamento não foi informada.");

            //Pedido não pode estar Vázio.
            RuleFor(x => x.Itens)
                .NotEmpty()
                .WithMessage("Nenhum item informado.");

            //Validação dos itens do Pedido infirmado
            RuleForEach(x => x.Itens)
                 .SetValidator(itemValidator);

            RuleFor(x => x.Id_EnderecoEntrega)
                .NotEmpty()
                .WithMessage("Endereço não foi informado.");

            // IsInEnum rejects integers cast to the enum that match no defined member.
            RuleFor(x => x.TipoFrete)
                .IsInEnum()
                .WithMessage("Tipo de Frete não foi informado.");

            // WithMessage attaches to the Equal check only, so a total of zero or less fails
            // GreaterThan with FluentValidation's default message. CalculaValorTotal runs again to
            // build the message.
            RuleFor(x => x.ValorTotal)
                .GreaterThan(0)
                .Equal(pedido => pedido.CalculaValorTotal())
                .WithMessage(pedido => $"O valor total do pedido informado ({pedido.ValorTotal}) não coincide com o valor total calculado ({pedido.CalculaValorTotal()})");
        }

        /// <summary>
        /// Calls the FluentValidation extension directly; on failure the base class's
        /// RaiseValidationException turns the errors into the project's exception.
        /// </summary>
        public override Task ValidateAndThrowAsync(PedidoFVModel instance, CancellationToken cancellationToken = default)
        {
            return DefaultValidatorExtensions.ValidateAndThrowAsync(this, instance, cancellationToken);
        }
    }
}
