/*
 * Extends DatePicker with a label attached property and with a subclass that can hold no date.
 * NullableDatePicker keeps NullableDate and the base Date in step through OnPropertyChanged. A
 * Date change is copied into NullableDate. A NullableDate change is copied back into Date and sets
 * Format to dd/MM/yyyy, or to two spaces when null, so the field shows blank text while Date keeps
 * its last value.
 */
#region

using System;
using Xamarin.Forms;

#endregion

namespace CyleRa.Components
{
    public static class DatePickerExtension
    {
        /// <summary>
        /// The property is registered under a new GUID name on each run, so it can only be reached
        /// through this field.
        /// </summary>
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(Guid.NewGuid().ToString(), typeof(string), typeof(DatePicker), null, BindingMode.OneWay);

        public static T SetLabel<T>(this T pDatePicker, string pLabel) where T : DatePicker
        {
            pDatePicker.SetValue(LabelProperty, pLabel);
            return pDatePicker;
        }
    }

    public class NullableDatePicker:DatePicker
    {
        #region Properties

        /// <summary>
        /// TwoWay by default, so a date the user picks flows back into the bound source.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty =
           BindableProperty.Create(
                                   propertyName: "NullableDate",
                                   returnType: typeof(DateTime?),
                                   declaringType: typeof(NullableDatePicker),
                                   defaultBindingMode: BindingMode.TwoWay);

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set
            {
                // Equal values, including both being null, return early and raise no notification.
                if (Nullable.Equals(NullableDate, value)) return;
                if (value != NullableDate)
                {
                    SetValue(NullableDateProperty, value);

                    UpdateDate();
                }
                // This notification goes through the OnPropertyChanged override below, which syncs
                // Date and Format again.
                OnPropertyChanged(nameof(NullableDate));
            }
        }

        #endregion

        #region Methods

        public void CleanDate()
        {
            // Only Format turns blank; Date keeps the previous day, so a later AssignValue shows
            // that same day again.
            NullableDate = null;
            UpdateDate();
        }

        public void AssignValue()
        {
            // Copies the picker's current Date, which makes a blanked picker show a date again.
            NullableDate = Date;
            UpdateDate();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Reapplies Date and Format from NullableDate whenever the binding context changes.
            UpdateDate();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if(propertyName == DateProperty.PropertyName)
            {
                // A date the user picks flows into NullableDate. For example, choosing 5 March
                // sets NullableDate to that day, and the next branch sets Format to dd/MM/yyyy.
                NullableDate = Date;
            }
            if (propertyName == NullableDateProperty.PropertyName)
            {
                if (NullableDate != null)
                {
                    Date = NullableDate.Value;
                    Format = "dd/MM/yyyy";
                }
                else
                {
                    // A custom format made only of spaces outputs those spaces literally, so the
                    // picker shows blank-looking text.
                    Format = "  ";
                }
            }
        }

        private void UpdateDate()
        {
            if (NullableDate != null)
            {
                Date = NullableDate.Value;
                Format = "dd/MM/yyyy";
            }
            else
            {
                Format = "  ";
            }
        }

        #endregion
    }
}
