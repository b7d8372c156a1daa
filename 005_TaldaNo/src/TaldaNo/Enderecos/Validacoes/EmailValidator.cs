/*
 * Validates one e-mail entry with FluentValidation's AspNetCoreCompatible mode, which only
 * requires a single '@' that is neither the first nor the last character. ValidateAndThrowAsync is
 * routed to the base class's BaseValidateAndThrowAsync.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Validators;
using TaldaNo.Validacoes;

namespace TaldaNo.Enderecos.Validacoes
{
    public class EmailValidator : CustomAbstractValidator<EmailModel>
    {
        public EmailValidator()
        {
            RuleFor(x => x.Email)
                .EmailAddress(EmailValidationMode.AspNetCoreCompatible)
                .WithMessage("Endereço de e-mail inválido.");
        }

        public override Task ValidateAndThrowAsync(EmailModel instance,
            CancellationToken cancellationToken = new CancellationToken()) =>
            base.BaseValidateAndThrowAsync(instance, cancellationToken);
    }
}
