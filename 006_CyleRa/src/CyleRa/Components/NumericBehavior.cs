/*
 * Attaches to an InputView to keep numeric text between MinValue and MaxValue with Decimais
 * decimal places, truncated rather than rounded. The code treats '.' as a group separator and ','
 * as the decimal separator. On focus the dots are removed. While typing, dots become commas,
 * commas after the first are dropped and a leading zero is trimmed. On attach and on losing focus,
 * AjustaTexto reformats the text through GetNewText. BindConverter applies the same formatting to
 * bound values unless the user is editing, and BindConverterBack turns an empty string into 0.
 */
using CyleRa.Services;
using CyleRa.Util;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>
    /// Classe de controle de valores numericos com varias casas decimais
    /// </summary>
    public class NumericBehavior : CustomBaseBehavior<InputView>
    {
        private int _decimais;

        public int Decimais
        {
            get { return _decimais; }
            set
            {
                if (_decimais == value)
                    return;

                _decimais = value;
                OnPropertyChanged();
            }
        }

        public decimal MaxValue
        {
            get { return _maxValue; }
            set
            {
                if (Equals(_maxValue, value))
                    return;
                _maxValue = value;
                OnPropertyChanged();
            }
        }

        public decimal MinValue
        {
            get { return _minValue; }
            set
            {
                if (Equals(_minValue, value))
                    return;
                _minValue = value;
                OnPropertyChanged();
            }
        }


        /// <summary>Mostra o campo vazio quando o valor e zero.</summary>
        public bool BlankIfZero { get; set; }

        public override object BindConverter(object valor, string propertyName)
        {
            object value = base.BindConverter(valor, propertyName);
            // A null propertyName is always formatted. For Text, formatting happens only while the
            // view is unfocused, so binding updates do not reformat what the user is typing.
            if (propertyName == null ||
                (propertyName == InputView.TextProperty.PropertyName && !View.IsFocused)
               )
                value = GetNewText(value == null ? "" : value.ToString());

            return value;
        }

        public override object BindConverterBack(object valor, string propertyName)
        {
            object value = base.BindConverterBack(valor, propertyName);

            var stringValue = value as string;

            // An empty string converts back to the int 0, so a cleared field gives the source zero
            // instead of an empty string.
            if (stringValue != null && string.IsNullOrEmpty(stringValue))
            {
                value = 0;
            }

            return value;
        }

        protected override void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewPropertyChanged(sender, e);
            if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
                if (View.IsFocused)
                {
                    // On gaining focus the dots are stripped so the user edits the bare number,
                    // e.g. "1.234,50" becomes "1234,50".
                    SetViewValue(InputView.TextProperty, View.Text.Replace(".", ""));
                }
            }

            if (View.IsFocused && e.PropertyName == Entry.TextProperty.PropertyName)
            {
                if (View != null)
                {
                    string text = View.Text;
                    if (text.Contains("."))
                    {
                        text = text.Replace(".", ",");
                    }

                    // Keeps the text up to and including the first comma and strips commas after
                    // it, e.g. "12,3,4" becomes "12,34".
                    if (text.Count(c => c == ',') > 1)
                    {
                        int pos = text.IndexOf(",");
                        string antes = text.Substring(0, pos + 1);
                        string depois = text.Substring(antes.Length).Replace(",", "");
                        text = antes + depois;
                    }

                    // Drops a leading zero unless a comma follows it, so "05" becomes "5" while
                    // "0,5" stays.
                    if (text.Length > 1 && text.Substring(0, 1) == "0" && text.Substring(1, 1) != ",")
                    {
                        text = text.Substring(1, text.Length - 1);
                    }

                    SetViewValue(InputView.TextProperty, text);
                }
            }

            if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
                if (!View.IsFocused)
                {
                    // On losing focus the text is reformatted. Text that does not parse becomes an
                    // empty string.
                    AjustaTexto();
                }
            }
        }


        private void OnTextPropertyChanged()
        {
            var to = View;
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            // The numeric keyboard is set and any existing text is formatted as soon as the
            // behavior attaches.
            bindable.Keyboard = Keyboard.Numeric;
            AjustaTexto();
        }

        private void AjustaTexto()
        {
            if (View == null)
                return;
            try
            {
                string text = GetNewText(View.Text);
                SetViewValue(InputView.TextProperty, text);
            }
            catch (Exception exception)
            {
                // The error is handed to Error.HandleException without waiting, so a formatting
                // failure does not propagate out of AjustaTexto.
                TaskUtil.RunNoWait(async () => await CyleRa.Services.Error.HandleException(exception, true, false));
            }
        }

        private string GetNewText(string pOldText)
        {
            var result = "";

            decimal valor;

            // TryParse uses the current culture. Text that fails to parse returns the empty
            // result.
            if (decimal.TryParse(pOldText, out valor))
            {
                if (valor > MaxValue)
                    valor = MaxValue;
                if (valor < MinValue)
                    valor = MinValue;

                // With Decimais 2, 12.349 * 100 = 1234.9 truncates to 1234 and divides back to
                // 12.34, which "N2" then formats with group separators.
                decimal divisor = (decimal)Math.Pow(10, Decimais);

                result = (Math.Truncate(valor * divisor) / divisor).ToString(string.Format("N{0}", Decimais));

                // The test uses the clamped value before truncation. So 0.004 with Decimais 2
                // displays as zero to two places rather than blank, and a zero raised by a
                // positive MinValue is shown.
                if (BlankIfZero && valor == 0)
                    result = "";
            }

            return result;
        }
        /// <summary>
        /// These defaults leave the value unbounded until MaxValue or MinValue is set.
        /// </summary>
        private decimal _maxValue = decimal.MaxValue;
        private decimal _minValue = decimal.MinValue;
    }
}
