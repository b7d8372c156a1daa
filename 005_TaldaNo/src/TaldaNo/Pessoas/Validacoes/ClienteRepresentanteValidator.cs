/*
 * Validates a client-representative link by requiring both ids, and routes ValidateAndThrowAsync
 * to BaseValidateAndThrowAsync.
 */
using TaldaNo.Validacoes;
using FluentValidation;
using System.Threading;
using System.Threading.Tasks;

namespace TaldaNo.Pessoas.Validacoes
{
    public class ClienteRepresentanteValidator : CustomAbstractValidator<ClienteRepresentanteModel>
    {
        public ClienteRepresentanteValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only ids.
            RuleFor(x => x.Id_Cliente).NotEmpty();
            RuleFor(x => x.Id_Representante).NotEmpty();
        }

        public override Task ValidateAndThrowAsync(ClienteRepresentanteModel instance, CancellationToken cancellationToken = default)
        {
            return BaseValidateAndThrowAsync(instance, cancellationToken);
        }
    }
}
