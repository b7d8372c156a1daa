/*
 * Derives a six-letter code from a date's week of year, weekday, month and day.
 */
using System;
using System.Globalization;

namespace JaldaTo.Valmelor
{
	public static class SenhaDoDia
	{
		public static string GetSenha(DateTime? pData = null)
		{
			DateTime data = pData ?? DateTime.Now;
			string senha = "";
			string txt_senha;
			int diaSemana = (int) (data.DayOfWeek) + 1;

			DateTimeFormatInfo myCinfo = DateTimeFormatInfo.CurrentInfo;
			int semanaDoAno = myCinfo.Calendar.GetWeekOfYear(data, myCinfo.CalendarWeekRule, myCinfo.FirstDayOfWeek);

			txt_senha = semanaDoAno.ToString().PadLeft(2, '0');
			txt_senha += diaSemana.ToString().PadLeft(1, '0');
			txt_senha += data.Month.ToString().PadLeft(2, '0');
			txt_senha += data.Day.ToString().PadLeft(2, '0');

			for (int i = txt_senha.Length - 1; i >= 0; i--)
			{
				// Digits are read right to left and each becomes a letter offset by the weekday:
				// digit 3 on a Monday (diaSemana 2) gives 65+3+2, which is 'F'.
				senha += ((char) (65 + (txt_senha[i] - 48) + diaSemana)).ToString();
			}

			return senha.ToUpper().Substring(1, 6);
		}
	}
}
