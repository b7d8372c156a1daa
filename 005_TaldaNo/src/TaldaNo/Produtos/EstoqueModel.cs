/*
 * Stock record with an id, a description, an active flag and an update timestamp; each setter
 * skips equal values and notifies on real changes.
 */
using JaldaTo.Reflection;
using System;

namespace TaldaNo.Produtos
{
    public class EstoqueModel : NotifyPropertyChanged<EstoqueModel>, IModelo
    {
      
        #region Propriedades
        private string _id = "";
        public string Id
        {
            get { return _id; }
            set
            {
                // Id and Descricao start as "" rather than null, and the ordinal check makes a
                // case-only edit a real change.
                if (string.Equals(_id, value, StringComparison.Ordinal)) { return; }
                _id = value;
                OnPropertyChanged();
            }
        }

        private string _descricao = "";
        public string Descricao
        {
            get { return _descricao; }
            set
            {
                if (string.Equals(_descricao, value, StringComparison.Ordinal)) { return; }
                _descricao = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts false, so a new stock record is inactive until Ativo is set, unlike the models
        /// here that default to true.
        /// </summary>
        private bool _ativo;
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

        private DateTime? _dateUpdated;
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
                // Nullable.Equals treats two nulls as equal and null against a date as different,
                // so clearing a set timestamp notifies once and clearing it again does nothing.
                if (Nullable.Equals(_dateUpdated, value)) { return; }
                _dateUpdated = value;
                OnPropertyChanged();
            }
        }
        #endregion Propriedades

        #region Métodos gerados pelo template

        public EstoqueModel()
        {
            
        }
        #endregion Métodos gerados pelo template
    }
}
