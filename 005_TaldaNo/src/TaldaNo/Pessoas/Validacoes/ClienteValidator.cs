/*
 * Extends the person rules for clients with address checks. A client needs exactly one principal
 * address, each address is validated by the injected EnderecoValidator, and the state registration
 * in Documento2 is checked against the principal address's state. ValidateAndThrowAsync hands off
 * to BaseValidateAndThrowAsync.
 */
using TaldaNo.Enderecos.Validacoes;
using JaldaTo.Validations;
using FluentValidation;
using System.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TaldaNo.Pessoas.Validacoes
{
    public class ClienteValidator : PessoaValidator<ClienteModel>
    {
        public ClienteValidator(EnderecoValidator enderecoValidator) : base()
        {

            RuleFor(x => x.Enderecos).Must((enderecos) =>
            {
                // Zero principal addresses fail and so do two, while one principal plus one
                // address of another type passes.
                return enderecos.Count(e => e.Tipo == Enderecos.TipoEnderecoEnum.Principal) == 1;
            }).WithMessage("É obrigatório ter um endereço definido como principal no cliente!");

            RuleForEach(x => x.Enderecos).SetValidator(enderecoValidator);


            RuleFor(x => x.Documento2).Must((cliente, ie) =>
            {

                // With no principal address, or one whose Estado has no value, the rule passes
                // rather than failing. The rule runs only for Juridica clients whose
                // NaoContribuinte is false.
                var estado = cliente.Enderecos.FirstOrDefault(e => e.Tipo == Enderecos.TipoEnderecoEnum.Principal)?.Estado;

                return (!estado.HasValue) ? true : InscricaoEstadual.Validar(ie, estado.ToString());

            })
                .When(c => c.TipoPessoa == TipoPessoaEnum.Juridica && c.NaoContribuinte == false)
                .WithMessage("O número da Inscrição Estadual não é válido para o estado definido no endereço principal." + Environment.NewLine + Environment.NewLine + "Em caso de isenção é aceito apenas a palavra ISENTO.");
        }

        public override Task ValidateAndThrowAsync(ClienteModel instance, CancellationToken cancellationToken = default)
        {
            return BaseValidateAndThrowAsync(instance, cancellationToken);
        }
    }
}
