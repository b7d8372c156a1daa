using JaldaTo;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>
    /// Entry members that ObsaRio's pages call (the Editor versions live in EditorExtension):
    /// font size, completed / lost focus / text changed callbacks, select-all on focus and masks.
    /// </summary>
    public static class EntryObsaRioExtension
    {
        public static TEntry SetFontSize<TEntry>(this TEntry pEntry, double pFontSize) where TEntry : Entry
        {
            pEntry.FontSize = pFontSize;
            return pEntry;
        }

        /// <summary>Runs pFunc with the text when the person confirms the entry (Enter).</summary>
        public static TEntry OnCompleted<TEntry>(this TEntry pEntry, Func<string, Task> pFunc, bool pTravarTela = false) where TEntry : Entry
        {
            pEntry.Completed += async (elemento, evento) => { await EntryExtension.InternalLostFocus(((TEntry)elemento).Text ?? "", pFunc, pTravarTela); };
            return pEntry;
        }

        /// <summary>Runs pFunc with the text when the entry loses the focus.</summary>
        public static TEntry LostFocus<TEntry>(this TEntry pEntry, Func<string, Task> pFunc, bool pTravarTela = false) where TEntry : Entry
        {
            pEntry.Unfocused += async (elemento, evento) => { await EntryExtension.InternalLostFocus(((TEntry)elemento).Text ?? "", pFunc, pTravarTela); };
            return pEntry;
        }

        /// <summary>Runs pFunc with the new text each time the text changes (not while it is being reformatted to the same value).</summary>
        public static TEntry OnTextChanged<TEntry>(this TEntry pEntry, Func<string, Task> pFunc, bool pTravarTela = false) where TEntry : Entry
        {
            pEntry.TextChanged += async (elemento, evento) =>
            {
                if (string.Equals(evento.OldTextValue ?? "", evento.NewTextValue ?? "", StringComparison.Ordinal))
                    return;

                await EntryExtension.InternalLostFocus(evento.NewTextValue ?? "", pFunc, pTravarTela);
            };
            return pEntry;
        }

        /// <summary>Selects the whole text when the entry gets the focus, so typing replaces it.</summary>
        public static TEntry SelectAllTextOnFocus<TEntry>(this TEntry pEntry) where TEntry : Entry
        {
            pEntry.Focused += (elemento, evento) =>
            {
                var entry = (TEntry)elemento;
                entry.CursorPosition = 0;
                entry.SelectionLength = entry.Text?.Length ?? 0;
            };
            return pEntry;
        }

        #region Mask

        /// <summary>The mask of an entry: '#' is a digit, every other character is written by the mask.</summary>
        public static readonly BindableProperty MaskProperty = BindableProperty.CreateAttached(
            "Mask", typeof(string), typeof(EntryObsaRioExtension), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is Entry entry)
                    AplicaMascara(entry);
            });

        private static readonly BindableProperty MaskAttachedProperty = BindableProperty.CreateAttached(
            "MaskAttached", typeof(bool), typeof(EntryObsaRioExtension), false);

        public static string GetMask(BindableObject pView) => (string)pView.GetValue(MaskProperty);

        public static void SetMask(BindableObject pView, string pMask) => pView.SetValue(MaskProperty, pMask);

        /// <summary>Formats the text with a fixed mask as it is typed.</summary>
        public static TEntry Mask<TEntry>(this TEntry pEntry, string pMask) where TEntry : Entry
        {
            AnexaMascara(pEntry);
            SetMask(pEntry, pMask);
            return pEntry;
        }

        /// <summary>Formats the text with a mask that follows a property of the context (e.g. CPF or CNPJ by person type).</summary>
        public static TEntry BindMask<TEntry, TContext, TProperty>(this TEntry pEntry, TContext pContext,
            Expression<Func<TContext, TProperty>> pKeySelector, Func<TProperty, string> pConverter)
            where TEntry : Entry
            where TContext : INotifyPropertyChanged
        {
            AnexaMascara(pEntry);
            string path = PropertyUtil.GetPropertyName(pKeySelector);
            pEntry.Bind(MaskProperty, path, BindingMode.OneWay,
                new MaskConverter<TProperty>(pConverter), source: pContext);
            return pEntry;
        }

        /// <summary>Binds the entry to a property that holds only the digits: the entry shows them through its mask.</summary>
        public static TEntry BindUnMaskedText<TEntry, TContext>(this TEntry pEntry, TContext pContext,
            Expression<Func<TContext, string>> pKeySelector)
            where TEntry : Entry
            where TContext : INotifyPropertyChanged
        {
            AnexaMascara(pEntry);
            string path = PropertyUtil.GetPropertyName(pKeySelector);
            pEntry.Bind(Entry.TextProperty, path, BindingMode.TwoWay, new UnMaskedTextConverter(pEntry), source: pContext);
            return pEntry;
        }

        /// <summary>Applies a mask to the digits of a text, writing the mask's characters only up to the last digit.</summary>
        public static string FormataComMascara(string pTexto, string pMask)
        {
            if (string.IsNullOrEmpty(pMask))
                return pTexto ?? "";

            string digitos = Digitos(pTexto);
            var resultado = new StringBuilder();
            int indice = 0;
            foreach (char caractere in pMask)
            {
                if (indice >= digitos.Length)
                    break;

                if (caractere == '#')
                    resultado.Append(digitos[indice++]);
                else
                    resultado.Append(caractere);
            }

            return resultado.ToString();
        }

        private static string Digitos(string pTexto)
        {
            var digitos = new StringBuilder();
            foreach (char caractere in pTexto ?? "")
            {
                if (char.IsDigit(caractere))
                    digitos.Append(caractere);
            }
            return digitos.ToString();
        }

        private static void AnexaMascara(Entry pEntry)
        {
            if ((bool)pEntry.GetValue(MaskAttachedProperty))
                return;

            pEntry.SetValue(MaskAttachedProperty, true);
            pEntry.TextChanged += (elemento, evento) => AplicaMascara((Entry)elemento);
        }

        private static void AplicaMascara(Entry pEntry)
        {
            string mask = GetMask(pEntry);
            if (string.IsNullOrEmpty(mask) || pEntry.Text == null)
                return;

            string formatado = FormataComMascara(pEntry.Text, mask);
            if (!string.Equals(formatado, pEntry.Text, StringComparison.Ordinal))
                pEntry.Text = formatado;
        }

        private class MaskConverter<TProperty> : IValueConverter
        {
            private readonly Func<TProperty, string> Converter;

            public MaskConverter(Func<TProperty, string> pConverter)
            {
                Converter = pConverter;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Converter(value is TProperty valor ? valor : default);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        private class UnMaskedTextConverter : IValueConverter
        {
            private readonly Entry Entry;

            public UnMaskedTextConverter(Entry pEntry)
            {
                Entry = pEntry;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                string texto = value?.ToString() ?? "";
                string mask = GetMask(Entry);
                return string.IsNullOrEmpty(mask) ? texto : FormataComMascara(texto, mask);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                string texto = value?.ToString() ?? "";
                return string.IsNullOrEmpty(GetMask(Entry)) ? texto : Digitos(texto);
            }
        }

        #endregion
    }
}
