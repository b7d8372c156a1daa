/*
 * Holds an inventory count session: ERP id, name, responsible person, start and end times, owning
 * stock key, active flag and an observable collection of items. It implements IModelo.Id
 * explicitly, so code using the interface never sees null, while the public Id stays nullable.
 * Every setter returns early on an equal value and otherwise calls OnPropertyChanged; items added
 * to or removed from Itens do not pass through these setters.
 */
using JaldaTo.Reflection;
using TaldaNo.Produtos;
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace TaldaNo.Inventarios
{
    public class InventarioModel : NotifyPropertyChanged<InventarioModel>, IModelo
    {
        #region Interface

        /// <summary>
        /// Nullable
        /// </summary>
        string IModelo.Id
        {
            // Maps a null Id to an empty string for IModelo callers: with Id null, IModelo.Id
            // reads "".
            get => Id ?? "";
            set
            {
                // Compares against the raw Id, so with Id null, assigning "" through IModelo still
                // counts as a change and stores "". Setting Id runs its own notifications first,
                // and this then adds one more under the interface-qualified name.
                if (Id == value)
                {
                    return;
                }

                Id = value;
                OnPropertyChanged("TaldaNo.IModelo.Id");
            }
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Itens starts as an empty collection rather than null, so items can be added right after
        /// construction; Ativo starts false and every other field starts null.
        /// </summary>
        private ObservableCollection<InventarioItemModel> _itens = new ObservableCollection<InventarioItemModel>();
        private string _id;
        private int? _idErp;
        private string _nomeInventario;
        private string _nomeResponsavel;
        private DateTime? _inicioInventario;
        private DateTime? _fimInventario;
        private string _id_Estoque;
        private bool _ativo;
        private DateTime? _dateUpdated;
        private EstoqueModel _id_EstoqueNavigation;


        #endregion

        #region Properties

        public string Id
        {
            get { return _id; }
            set
            {
                // No null check: Id may be set to null, and IModelo.Id then reads it as an empty
                // string.
                if (_id == value)
                    return;

                _id = value;

                OnPropertyChanged(nameof(IModelo.Id));
                OnPropertyChanged(nameof(Id));
            }
        }
        public int? IdErp
        {
            get => _idErp;
            set
            {
                if (_idErp == value)
                {
                    return;
                }

                _idErp = value;
                OnPropertyChanged();
            }
        }
        public string NomeInventario
        {
            get => _nomeInventario;
            set
            {
                if (_nomeInventario == value)
                {
                    return;
                }

                _nomeInventario = value;
                OnPropertyChanged();
            }
        }
        public string NomeResponsavel
        {
            get => _nomeResponsavel;
            set
            {
                if (_nomeResponsavel == value)
                {
                    return;
                }

                _nomeResponsavel = value;
                OnPropertyChanged();
            }
        }
        public DateTime? InicioInventario
        {
            get => _inicioInventario;
            set
            {
                if (_inicioInventario == value)
                {
                    return;
                }

                _inicioInventario = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// No check ties FimInventario to InicioInventario; either can be null or be set in any
        /// order.
        /// </summary>
        public DateTime? FimInventario
        {
            get => _fimInventario;
            set
            {
                if (_fimInventario == value)
                {
                    return;
                }

                _fimInventario = value;
                OnPropertyChanged();
            }
        }
        public virtual ObservableCollection<InventarioItemModel> Itens
        {
            get => _itens;
            // Notifies only when a different collection instance is assigned; changes inside the
            // collection raise the ObservableCollection's own CollectionChanged, not
            // PropertyChanged for Itens.
            set
            {
                if (_itens == value)
                {
                    return;
                }

                _itens = value;
                OnPropertyChanged();
            }
        }
        public string Id_Estoque
        {
            get => _id_Estoque;
            set
            {
                if (_id_Estoque == value)
                {
                    return;
                }

                _id_Estoque = value;
                OnPropertyChanged();
            }
        }
        public bool Ativo
        {
            get => _ativo;
            set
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
                if (_dateUpdated == value)
                {
                    return;
                }

                _dateUpdated = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Excluded from JSON so that only the Id_Estoque key is serialized; the protected setter
        /// lets only this class or a subclass attach the stock object, compared by reference.
        /// </summary>
        [JsonIgnore]
        public virtual EstoqueModel Id_EstoqueNavigation
        {
            get => _id_EstoqueNavigation;
            protected set
            {
                if (_id_EstoqueNavigation == value)
                {
                    return;
                }

                _id_EstoqueNavigation = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
