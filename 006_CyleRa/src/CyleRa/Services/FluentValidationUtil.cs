/*
 * Converts a FluentValidation ValidationException into a ValmelorException carrying only its
 * message text.
 */
using JaldaTo.Exceptions;

namespace CyleRa.Services {
	public static class FluentValidationUtil {

		public static ValmelorException ToValmelorException(this FluentValidation.ValidationException pEx) {
			return new ValmelorException(pEx.Message);
		}
	}
}
