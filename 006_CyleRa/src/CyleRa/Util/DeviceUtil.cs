/*
 * Runs delegates on the Xamarin.Forms main thread, calling them directly when already there and
 * marshalling through Device.InvokeOnMainThreadAsync otherwise, in awaitable, fire-and-forget and
 * blocking forms.
 */
using Xamarin.Essentials;
using CyleRa.Services;
using System.Threading.Tasks;
using JaldaTo.Tasks;
using System;
using Xamarin.Forms;

namespace CyleRa.Util
{
	public static class DeviceUtil
	{
		public static void InvokeOnMainThreadNoWait(Func<Task> pFunc)
		{
			// Errors surface through TaskUtil.RunNoWait's error handling, not to the caller.
			TaskUtil.RunNoWait(async () =>
			   await DeviceUtil.InvokeOnMainThreadAsync(pFunc));
		}

		public static async Task InvokeOnMainThreadAsync(Func<Task> pFunc)
		{
			if (MainThread.IsMainThread)
				await pFunc.Invoke();
			else
				await Device.InvokeOnMainThreadAsync(pFunc);
		}

		public static async Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> pFunc)
		{
			//Está na thread principal
			if (MainThread.IsMainThread)
				return await pFunc.Invoke();

			return await Device.InvokeOnMainThreadAsync(pFunc);
		}

		public static void BeginInvokeOnMainThread(Action pFunc)
		{
			//Está na thread principal
			if (MainThread.IsMainThread)
			{
				pFunc.Invoke();
				return;
			}
			// A caller off the main thread is blocked by Wait until the action has run.
			var task = Device.InvokeOnMainThreadAsync(pFunc);
			task.Wait();
			
			if(task.IsFaulted)
				throw task.Exception;
		}

		public static T BeginInvokeOnMainThread<T>(Func<T> pFunc)
		{
			//Está na thread principal
			if (MainThread.IsMainThread)
			{	
				return pFunc.Invoke();
			}

			return JaldaTo.Tasks.TaskUtil.RunSync(async () =>
			{
				return await Device.InvokeOnMainThreadAsync(pFunc);
			});
		}

		public static void FinalizarAplicativo()
		{
			DeviceUtil.BeginInvokeOnMainThread(async () =>
			{
				if (await Components.Alert.DisplayAlert("Confirmação", "Você deseja finalizar este aplicativo?", "Sim", "Não"))
				{
					// On confirmation Android kills the current process, iOS aborts the current
					// thread, and other platforms do nothing.
					if (Device.RuntimePlatform == Device.Android)
						System.Diagnostics.Process.GetCurrentProcess().Kill();
					else if (Device.RuntimePlatform == Device.iOS)
						System.Threading.Thread.CurrentThread.Abort();
				}
			});
		}
	}
}
