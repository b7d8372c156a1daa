/*
 * Holds one city record with an id, name, state, active flag and last update time, and implements
 * IModelo. Each setter stores the value and calls OnPropertyChanged only when the new value
 * differs, so writing an equal value fires nothing.
 */
using JaldaTo.Reflection;
using System;

namespace TaldaNo.Enderecos
{
    public class CidadeModel : NotifyPropertyChanged<CidadeModel>, IModelo
    {
        #region Private Variables

        /// <summary>
        /// Id and Nome start as empty strings rather than null, Estado as SC and Ativo as true, so
        /// a newly built city is active in SC until assigned otherwise.
        /// </summary>
        private string _id = "";
        private string _nome = "";
        private EstadoEnum _estado = EstadoEnum.SC;
        private bool _ativo = true;
        private DateTime? _dateUpdated;

        #endregion

        #region Properties

        public string Id
        {
            get => _id; set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged();
            }
        }
        public string Nome
        {
            get => _nome; set
            {
                if (_nome == value)
                {
                    return;
                }

                _nome = value;
                OnPropertyChanged();
            }
        }
        public EstadoEnum Estado
        {
            get => _estado; set
            {
                if (_estado == value)
                {
                    return;
                }

                _estado = value;
                OnPropertyChanged();
            }
        }
        public bool Ativo
        {
            get => _ativo; set
            {
                if (_ativo == value)
                {
                    return;
                }

                _ativo = value;
                OnPropertyChanged();
            }
        }
        public DateTime? DateUpdated
        {
            get => _dateUpdated;
            set
            {
                // Nullable comparison: null against null is equal and returns early, while null
                // against any date counts as a change and notifies.
                if (_dateUpdated == value)
                {
                    return;
                }

                _dateUpdated = value;
                OnPropertyChanged();
            }

        }

        #endregion
    }
}
