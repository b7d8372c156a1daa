/*
 * Validates an address field by field, passes each entry in Emails to the injected EmailValidator,
 * and routes ValidateAndThrowAsync to BaseValidateAndThrowAsync.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using TaldaNo.Validacoes;

namespace TaldaNo.Enderecos.Validacoes
{
    public class EnderecoValidator : CustomAbstractValidator<EnderecoModel>
    {
        public EnderecoValidator(EmailValidator emailValidator)
        {
            RuleFor(x => x.Logradouro).NotEmpty().WithMessage("Logradouro não foi informado.");
            RuleFor(x => x.Numero).GreaterThanOrEqualTo(0);
            RuleFor(x => x.Bairro).NotEmpty().WithMessage("Bairro não foi informado.");
            RuleFor(x => x.Id_Cidade).NotEmpty();
            RuleFor(x => x.Estado).NotEmpty();
            // The phone rules apply only when a value is present, and they accept digits only: an
            // 11-digit "12345678901" passes, while the same number with parentheses or a hyphen
            // fails.
            RuleFor(x => x.Celular)
                .Matches(@"^(\d{11}|\d{12})$")
                .When(x => !string.IsNullOrEmpty(x.Celular));
            RuleFor(x => x.Telefone)
                .Matches(@"^(\d{10}|\d{11})$")
                .When(x => !string.IsNullOrEmpty(x.Telefone));
            RuleForEach(x => x.Emails).SetValidator(emailValidator);
            // Trim runs before the checks, so " 12345678 " passes and "12345-678" fails.
            // WithMessage attaches only to Matches, so an empty CEP reports NotEmpty's default
            // message.
            RuleFor(x => x.Cep.Trim())
                .NotEmpty()
                .Matches(@"^\d{8}$")
                .WithMessage("CEP não está em um formato válido.");
        }

        public override Task ValidateAndThrowAsync(EnderecoModel instance,
            CancellationToken cancellationToken = new CancellationToken()) =>
            base.BaseValidateAndThrowAsync(instance, cancellationToken);
    }
}
