/*
 * NCM classification record holding a code, an optional Ex_Tipi number, a description and an IPI
 * rate, plus the usual active flag and update timestamp. Setters ignore equal values and otherwise
 * notify. No member carries a JSON attribute, so every public property is serialized.
 */
using JaldaTo.Reflection;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Produtos
{
    public class NcmModel : NotifyPropertyChanged<NcmModel>, IModelo
    {
       
        #region Propriedades
        private string _id = "";
        public string Id
        {
            get { return _id; }
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal)) { return; }
                _id = value;
                OnPropertyChanged();
            }
        }

        private string _codigo = "";
        public string Codigo
        {
            get { return _codigo; }
            set
            {
                // Codigo is compared ordinally with no trimming, so "1234" and " 1234" are
                // different values and switching between them notifies.
                if (string.Equals(_codigo, value, StringComparison.Ordinal)) { return; }
                _codigo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// int? lets a missing Ex_Tipi stay null rather than 0; Nullable.Equals makes null to null
        /// a no-op and null to 0 a change.
        /// </summary>
        private int? _exTipi;
        public int? Ex_Tipi
        {
            get { return _exTipi; }
            set
            {
                if (Nullable.Equals(_exTipi, value)) { return; }
                _exTipi = value;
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
        /// Defaults to 0; being decimal, 10.0 and 10.00 compare equal, so rewriting a rate with a
        /// different scale raises nothing.
        /// </summary>
        private decimal _ipi = 0;
        public decimal Ipi
        {
            get { return _ipi; }
            set
            {
                if (decimal.Equals(_ipi, value)) { return; }
                _ipi = value;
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
        #endregion Propriedades

        #region Métodos gerados pelo template

        public NcmModel()
        {
            
        }
        #endregion Métodos gerados pelo template
    }
}
