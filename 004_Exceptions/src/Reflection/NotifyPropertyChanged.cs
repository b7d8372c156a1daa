using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JaldaTo.Reflection
{
    /// <summary>Base of the observable models: <typeparamref name="T"/> is the class itself.</summary>
    public abstract class NotifyPropertyChanged<T> : INotifyPropertyChanged
        where T : NotifyPropertyChanged<T>
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Stores <paramref name="value"/> and raises the change when it differs.</summary>
        protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
