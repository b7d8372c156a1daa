/*
 * Applies a colour theme to the Xamarin.Forms application by writing TemaStyle colours under fixed
 * resource keys. InitialConfig replaces all merged dictionaries with a single StyleTheme holding
 * the default theme and forces light mode. Configurar later writes into whatever dictionary is
 * first in MergedDictionaries, which is that StyleTheme only after InitialConfig has run, and then
 * raises TemaChanged so subscribers can refresh.
 */
using JaldaTo.Applications;
using CyleRa.Components;
using System;
using System.Linq;
using Xamarin.Forms;

namespace CyleRa.Services {
	public static class ConfigTemas {
		public static event Action TemaChanged;

		public static void InitialConfig() {
			var resourceDictionary = Application.Current.Resources.MergedDictionaries;
			var rd = new StyleTheme();
			SetResourceColor(rd, TemaStyle.GetTemaDefault());
			resourceDictionary.Clear();
			resourceDictionary.Add(rd);
			Application.Current.UserAppTheme = OSAppTheme.Light;
		}

		public static void Configurar(TemaStyle pTema) {
			//define o tema atual
			var rd = Application.Current.Resources.MergedDictionaries?.FirstOrDefault();
			if (rd != null) {
				SetResourceColor(rd, pTema);
				TemaChanged?.Invoke();
			}
		}

		private static void SetResourceColor(ResourceDictionary pResource, TemaStyle temaStyle) {
			pResource["PageBackgroundColor"] = temaStyle.PageBackgroundColor;
			pResource["CardBackgroundColor"] = temaStyle.CardBackgroundColor;

			pResource["NavigationBarColor"] = temaStyle.NavigationBarColor;
			pResource["PrimaryColor"] = temaStyle.PrimaryColor;
			pResource["NavigationBarTextColor"] = temaStyle.NavigationBarTextColor;

			pResource["TitleTextColor"] = temaStyle.TitleTextColor;
			pResource["PrimaryTextColor"] = temaStyle.PrimaryTextColor;
			pResource["SecondaryTextColor"] = temaStyle.SecondaryTextColor;
			pResource["PlaceholderColor"] = temaStyle.PlaceholderColor;

			pResource["SideMenuBackgroundColor"] = temaStyle.SideMenuBackgroundColor;
			pResource["SideMenuTextColor"] = temaStyle.SideMenuTextColor;
			pResource["SideMenuBackgroundSelectedColor"] = temaStyle.SideMenuBackgroundSelectedColor;
			pResource["SideMenuSelectedTextColor"] = temaStyle.SideMenuSelectedTextColor;
		}
	}
}
