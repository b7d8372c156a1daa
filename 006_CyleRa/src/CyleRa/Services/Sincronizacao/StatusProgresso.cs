/*
 * Holds the progress of a sync step as a percentage, a title and a detail message. Each setter
 * raises a property-change notification, which lets bound views refresh. No event is raised when
 * the new value equals the current one. Both messages start as empty strings, so they are not null
 * until set.
 */
using JaldaTo.Reflection;

namespace CyleRa.Services.Sincronizacao
{
    public class StatusProgresso : NotifyPropertyChanged<StatusProgresso>
    {
        private double _Percentual;
        public double Percentual
        {
            get { return _Percentual; }
            set
            {
                // Uses an exact double comparison, so even a tiny difference counts as a change.
                if (_Percentual == value) return; 
                _Percentual = value;
                OnPropertyChanged();
            }
        }

        private string _MensagemTitulo = "";
        public string MensagemTitulo
        {
            get { return _MensagemTitulo; }
            set
            {
                // An ordinal, null-safe comparison, so setting null over an empty string still
                // notifies.
                if (string.Equals(_MensagemTitulo, value)) return; 
                _MensagemTitulo = value;
                OnPropertyChanged();
            }
        }

        private string _MensagemProgresso = "";
        public string MensagemProgresso
        {
            get { return _MensagemProgresso; }
            set
            {
                if (string.Equals(_MensagemProgresso, value)) return; 
                _MensagemProgresso = value;
                OnPropertyChanged();
            }
        }
    }
}
