/*
 * Base for the project's validators: when throwing validation fails, FluentValidation calls
 * RaiseValidationException, and this override copies each error's property name and message into
 * JaldaTo's ValidationException before throwing it. Subclasses must supply ValidateAndThrowAsync.
 */
using FluentValidation;
using FluentValidation.Results;
using JaldaTo.Exceptions;
using System.Threading;
using System.Threading.Tasks;

namespace TaldaNo.Validacoes
{
    public abstract class CustomAbstractValidator<T> : AbstractValidator<T>
    {
        public abstract Task ValidateAndThrowAsync(T instance, CancellationToken cancellationToken = default);

        protected override void RaiseValidationException(ValidationContext<T> context, ValidationResult result)
        {
            JaldaTo.Exceptions.ValidationException exception = new JaldaTo.Exceptions.ValidationException();

            result.Errors.ForEach(e =>
            {
                exception.AddError(e.PropertyName, e.ErrorMessage);
            });

            throw exception;
        }

        /// <summary>
        /// Names DefaultValidatorExtensions explicitly because this.ValidateAndThrowAsync would
        /// bind to the abstract instance method instead of the extension.
        /// </summary>
        public Task BaseValidateAndThrowAsync(T instance, CancellationToken cancellationToken = default)
        {
            return DefaultValidatorExtensions.ValidateAndThrowAsync(this, instance, cancellationToken);
        }
    }
}
