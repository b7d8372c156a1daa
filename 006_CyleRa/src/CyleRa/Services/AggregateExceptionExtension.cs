/*
 * Joins each inner exception of an AggregateException into one dash-prefixed, blank-line-separated
 * message, appending the outer stack trace unless every inner exception is a ValmelorException
 * with Aviso set.
 */
using JaldaTo.Exceptions;
using System;
using System.Linq;

namespace CyleRa.Services {
	public static class AggregateExceptionExtension {
		public static string AggragateToString(this AggregateException ex) {
			bool isAviso = true;

			string message = "";

			ex.InnerExceptions.ToList().ForEach(error => {
				if(!string.IsNullOrEmpty(message)) message += "\n\n";

				message += string.Format("- {0}", error);
				if(!(error is ValmelorException aviso) || aviso.Aviso == false)
					isAviso = false;
			});

			if(isAviso == false)
				message += "\n\n " + ex.StackTrace;

			return message;
		}
	}
}
