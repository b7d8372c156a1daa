/*
 * Reports an exception and shows it to the user. An OverflowException is first swapped for a
 * friendly ValmelorException, and the report is then started in the background through
 * ExcecaoService. Unless pNoShow is set, a 401 from a request outside login logs the user off and
 * restarts the app, and the message is then shown as a red five-second toast or as an alert.
 */
using Xamarin.Forms;

using Microsoft.Extensions.DependencyInjection;
using System;
using CyleRa.Applications;
using CyleRa.Components;
using JaldaTo.Tasks;
using System.Threading.Tasks;
using JaldaTo.Exceptions;

namespace CyleRa.Services {

	public static class Error {
		/// <summary>
		/// Trata exceção do Valmelor, sendo especificas caso sejam exceções amigaveis (JaldaTo.Exceptions) e exceções globais (AggregateException, etc.)
		/// </summary>
		/// <param name="pEx">Exception executada</param>
		/// <param name="pToast">True para aparecer no Toast e false para um Alert</param>
		/// <param name="pNoShow">True para não mostar um MessageBox</param>
		/// <returns></returns>
		public static async Task HandleException(Exception pEx, bool pToast = false, bool pNoShow = false) {
			if (pEx is OverflowException) {
				pEx = new ValmelorException("Valor máximo atingido!\nAltere o último valor digitado para um valor menor." + System.Environment.NewLine + System.Environment.NewLine + "Caso o problema persistir reabra o aplicativo e tente novamente.");
			}

			ExcecaoService exceptionService = ApplicationService.GlobalServiceProvider.GetRequiredService<ExcecaoService>();
			// RunNoWait does not await the report, so it is started even when pNoShow ends the
			// method on the next line.
			TaskUtil.RunNoWait(() => exceptionService.EnviarExcecaoValmelor(pEx));

			if (pNoShow) return;

			// Requests whose text contains "login" are excluded, so their 401 falls through to the
			// normal message rather than triggering a logoff and restart.
			if (pEx is HttpException && ((HttpException) pEx).StatusCode == 401 && !((HttpException) pEx).Request.Contains("login")) {
				LoginService LoginService = ApplicationService.GlobalServiceProvider.GetRequiredService<LoginService>();
				ApplicationService app = ApplicationService.GlobalServiceProvider.GetRequiredService<ApplicationService>();
				await LoginService.Logoff();
				await app.RestartApplication();
				app = null;
			}

			ValmelorException ex = ValmelorException.CreateInstance(pEx);
			string message = ex.ToString();

			// Exceptions not marked as warnings always go to a toast with a generic prefix,
			// overriding pToast set to false.
			if (ex.Aviso == false) {
				pToast = true;
				message = "Falha inesperada. Caso o problema persistir reabra o aplicativo e tente novamente. " + ex.Message;
			}

			if (pToast) {
				Xamarin.CommunityToolkit.UI.Views.Options.ToastOptions toast = new Xamarin.CommunityToolkit.UI.Views.Options.ToastOptions();
				toast.BackgroundColor = System.Drawing.Color.Red;
				toast.Duration = TimeSpan.FromSeconds(5);
				toast.MessageOptions = new Xamarin.CommunityToolkit.UI.Views.Options.MessageOptions {
					Message = message
				};
				Alert.DisplayToast(toast);
			}
			else {
				await Alert.DisplayAlert("Atenção", message, "Ok");
			}

		}
	}
}
