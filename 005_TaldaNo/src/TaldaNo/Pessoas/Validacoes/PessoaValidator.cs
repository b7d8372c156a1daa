/*
 * Defines validation rules for person models, generic so that derived person types can reuse them.
 * Name and document are required, the person type must be a defined enum value, and the document
 * is checked for format, for length by person type and by CnpjCpf.Validar.
 */
using System.Text.RegularExpressions;
using FluentValidation;
using JaldaTo.Validations;
using TaldaNo.Validacoes;

namespace TaldaNo.Pessoas.Validacoes
{
    public class PessoaValidator<T> : CustomAbstractValidator<T>
        where T : PessoaModel
    {
        public PessoaValidator()
        {
            RuleFor( x => x.Nome )
                .NotEmpty()
                .WithMessage( "Nome deve ser informado." );

            RuleFor( x => x.Documento )
                .NotEmpty()
                .WithMessage( "Documento deve ser informado." );
            
            // VALIDACAO - Tipo Pessoa:
            RuleFor( x => x.TipoPessoa )
                .IsInEnum();

            // VALIDACAO - Documento (CNPJ e CPF):
            DocumentoPessoaValidator( this );
        }

        /// <summary>
        /// Public and static so that other validators for the same model can attach these document
        /// rules; it adds two separate rules on Documento, each with its own message.
        /// </summary>
        public static void DocumentoPessoaValidator( AbstractValidator<T> pValidator )
        {
            pValidator
                .RuleFor( x => x.Documento )
                .Must( ( pessoa, documento ) =>
                {
                    // Null becomes an empty string, which fails the pattern, so the switch below
                    // never reads Length on a null. The pattern accepts exactly 11 or 14 digits
                    // with no dots or dashes; \d in .NET also matches non-ASCII Unicode digits.
                    bool aResult = Regex.IsMatch( documento ?? string.Empty, @"^((\d{11})|(\d{14}))$" );

                    if( aResult )
                    {
                        // Narrows the length by type: a Fisica person needs 11 digits and a
                        // Juridica one 14, so a 14-digit document on a Fisica fails; any other
                        // TipoPessoa value keeps the pattern result.
                        switch( pessoa.TipoPessoa )
                        {
                            case TipoPessoaEnum.Fisica:
                                aResult = documento.Length == 11;
                                break;
                            case TipoPessoaEnum.Juridica:
                                aResult = documento.Length == 14;
                                break;
                        }
                    }

                    return aResult;
                } )
                .WithMessage( "'Documento' deve conter 11 dígitos (Pessoa Física) ou 14 dígitos (Pessoa Jurídica)" );

            pValidator
                .RuleFor( x => x.Documento )
                .Must( ( pessoa, documento ) =>
                {
                    return CnpjCpf.Validar( documento );
                } )
                .WithMessage( "O documento informado não é um CPF / CNPJ válido" );
        }

        /// <summary>
        /// True when the root context data holds the EmAlteracao key, whatever its value.
        /// </summary>
        private static bool EmAlteracao( ValidationContext<T> context )
        {
            return context.RootContextData.ContainsKey( "EmAlteracao" );
        }

        /// <summary>
        /// Routes the async validate-and-throw call to BaseValidateAndThrowAsync with the same
        /// instance and cancellation token.
        /// </summary>
        public override System.Threading.Tasks.Task ValidateAndThrowAsync( T instance,
                                                                           System.Threading.CancellationToken cancellationToken = default )
        {
            return BaseValidateAndThrowAsync( instance, cancellationToken );
        }
    }
}
