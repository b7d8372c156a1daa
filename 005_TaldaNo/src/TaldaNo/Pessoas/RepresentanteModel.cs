/*
 * Defines a representative as a PessoaModel plus two collections: its addresses and its
 * price-table links. The link row TabelaPrecoRepresentante ties one price table to one
 * representative by id. Every setter returns early on equal values and otherwise raises a change
 * notification. Link rows carry their foreign keys as strings, plus navigation objects that JSON
 * skips and that only the class or its subclasses can set.
 */
using JaldaTo.Reflection;
using TaldaNo.Enderecos;
using TaldaNo.Produtos;
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace TaldaNo.Pessoas
{
    public class RepresentanteModel : PessoaModel
    {
        /// <summary>
        /// Starts as null, unlike TabelasPreco, so callers must assign a collection before reading
        /// items from it.
        /// </summary>
        private ObservableCollection<RepresentanteEnderecoModel> _enderecos;
        public virtual ObservableCollection<RepresentanteEnderecoModel> Enderecos
        {
            get { return _enderecos; }
            set
            {
                if (Equals(_enderecos, value)) return;
                _enderecos = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Initialized empty so that TabelasPreco can be enumerated right away. The property name
        /// differs from the field name.
        /// </summary>
        private ObservableCollection<TabelaPrecoRepresentante> _tabelaPrecoRepresentantes = new ObservableCollection<TabelaPrecoRepresentante>();

        public ObservableCollection<TabelaPrecoRepresentante> TabelasPreco
        {
            get { return _tabelaPrecoRepresentantes; }
            set
            {
                // Compares references, so a new collection instance notifies even if its items
                // match, and changes to items inside it never reach this setter.
                if (Equals(_tabelaPrecoRepresentantes, value)) return;
                _tabelaPrecoRepresentantes = value;
                OnPropertyChanged();
            }
        }

    }


    /// <summary>
    /// The public Id satisfies IModelo directly, without the null-to-empty mapping that PessoaModel
    /// and ContatoModel add, though it starts as an empty string.
    /// </summary>
    public class TabelaPrecoRepresentante : NotifyPropertyChanged<TabelaPrecoRepresentante>, IModelo
    {

        private string _id = "";
        public string Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal)) return;
                _id = value;
                OnPropertyChanged();
            }
        }

        private string _id_TabelaPreco = "";
        public string Id_TabelaPreco
        {
            get => _id_TabelaPreco;
            set
            {
                if (string.Equals(_id_TabelaPreco, value, StringComparison.Ordinal)) return;
                _id_TabelaPreco = value;
                OnPropertyChanged();
            }
        }

        private string _id_Representante = "";
        public string Id_Representante
        {
            get => _id_Representante;
            set
            {
                if (string.Equals(_id_Representante, value, StringComparison.Ordinal)) return;
                _id_Representante = value;
                OnPropertyChanged();
            }
        }

        private DateTime? _dateUpdated;
        public DateTime? DateUpdated
        {
            get => _dateUpdated;
            set
            {
                if (Nullable.Equals(_dateUpdated, value)) return;
                _dateUpdated = value;
                OnPropertyChanged();
            }
        }

        private bool _ativo = true;
        public bool Ativo
        {
            get => _ativo;
            set
            {
                if (_ativo == value) return;
                _ativo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable and virtual with a protected setter, so outside code can read the related table
        /// but not assign it. JSON skips it.
        /// </summary>
        private TabelaPrecoModel? _id_TabelaPrecoNavigation;
        [JsonIgnore]
        public virtual TabelaPrecoModel? Id_TabelaPrecoNavigation
        {
            get { return _id_TabelaPrecoNavigation; }
            protected set
            {
                if (Equals(_id_TabelaPrecoNavigation, value)) return;
                _id_TabelaPrecoNavigation = value;
                OnPropertyChanged();
            }
        }

        private RepresentanteModel? _id_RepresentanteNavigation;
        [JsonIgnore]
        public virtual RepresentanteModel? Id_RepresentanteNavigation
        {
            get { return _id_RepresentanteNavigation; }
            protected set
            {
                if (Equals(_id_RepresentanteNavigation, value)) return;
                _id_RepresentanteNavigation = value;
                OnPropertyChanged();
            }
        }


    }

}
