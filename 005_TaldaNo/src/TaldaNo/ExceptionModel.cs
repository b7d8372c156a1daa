/*
 * Holds one recorded exception as a change-notifying model: an identifier, a DadosExcecao payload,
 * an active flag, an update timestamp and a flag for whether it was sent to Valmelor. Each setter
 * ignores a value equal to the current one, and otherwise stores it and raises a change
 * notification, so bound listeners hear only real changes.
 */
using JaldaTo.Exceptions.RegistraValmelor;
using JaldaTo.Reflection;
using System;

namespace TaldaNo
{
    public class ExceptionModel : NotifyPropertyChanged<ExceptionModel>, IModelo
    {
      
        private string _id;
        public string Id
        {
            get { return _id; }
            set
            {
                // Ordinal comparison is case-sensitive and treats null and "" as different, so
                // replacing a null id with "" still counts as a change.
                if (string.Equals(_id, value, StringComparison.Ordinal)) { return; }
                _id = value;
                // Each real change raises two notifications: the parameterless call first, then
                // one that names Id explicitly.
                OnPropertyChanged();
                OnPropertyChanged(nameof(Id));
            }
        }
        /// <summary>
        /// Interface view of Id: reads turn a null id into "", and writes go through Id, so its own
        /// equality check and notifications run before the extra notification below.
        /// </summary>
        string IModelo.Id
        {
            get { return Id ?? ""; }
            set
            {
                if (string.Equals(Id, value, StringComparison.Ordinal)) { return; }
                Id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at the moment the instance is built, while the other models' timestamps start
        /// null.
        /// </summary>
        private DateTime? _dateUpdated = DateTime.Now;
        /// <summary>
        ///     <para>
        ///         Somente para gravação no banco, pois os registros nunca são atualizados, apenas adicionados
        ///         novos.
        ///     </para>
        /// </summary>
        public DateTime? DateUpdated
        {
            get { return _dateUpdated; }
            set
            {
                if (Nullable.Equals(_dateUpdated, value)) { return; }
                _dateUpdated = value;
                OnPropertyChanged();
            }
        }
        private bool _ativo = true;
        public bool Ativo
        {
            get { return _ativo; }
            set
            {
                if (_ativo == value) { return; }
                _ativo = value;
                OnPropertyChanged();
            }
        }

        private DadosExcecao _dadosExcecao = new DadosExcecao();
        public DadosExcecao DadosExcecao
        {
            get { return _dadosExcecao; }
            set
            {
                // object.Equals is used here, so unless DadosExcecao overrides Equals only a
                // different instance counts as a change, and editing the current instance in place
                // raises nothing.
                if (Equals(_dadosExcecao, value)) { return; }
                _dadosExcecao = value;
                OnPropertyChanged();
            }
        }

        private bool _enviadoValmelor = false;
        public bool EnviadoValmelor
        {
            get { return _enviadoValmelor; }
            set
            {
                if (_enviadoValmelor == value) { return; }
                _enviadoValmelor = value;
                OnPropertyChanged();
            }
        }

        #region Métodos gerados pelo template

        public ExceptionModel()
        {
            
        }
        #endregion Métodos gerados pelo template
    }
}
