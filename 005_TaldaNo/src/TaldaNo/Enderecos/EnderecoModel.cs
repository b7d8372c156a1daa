/*
 * Defines a bindable address model, a generic variant that adds a typed link to the owning person,
 * client and representative address types, and a bindable e-mail entry. Each setter returns early
 * when the new value equals the current one, so notifications fire only on real changes. Strings
 * compare ordinally, so a change of case counts as a change. The phone, mobile and postal code
 * setters also notify their masked read-only counterparts. Those counterparts are computed on each
 * read and, like the navigation and person fields, are excluded from JSON.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using JaldaTo;
using JaldaTo.Reflection;
using TaldaNo.Pessoas;

namespace TaldaNo.Enderecos
{
    public class EnderecoModel : NotifyPropertyChanged<EnderecoModel>, IModelo
    {
        /// <summary>
        /// Left null by default, unlike the other string fields. The explicit IModelo.Id below
        /// turns null into an empty string.
        /// </summary>
        private string _id;

        public string Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal)) return;
                _id = value;
                OnPropertyChanged(nameof(IModelo.Id));
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Interface view of Id, so callers through IModelo never see null. Its setter goes through
        /// the public Id setter, which raises its own notifications, and then raises one more under
        /// the qualified interface name.
        /// </summary>
        string IModelo.Id
        {
            get => Id ?? "";
            set
            {
                if (string.Equals(Id, value, StringComparison.Ordinal)) return;
                Id = value;
                OnPropertyChanged("TaldaNo.IModelo.Id");
            }
        }

        private TipoEnderecoEnum _tipo = TipoEnderecoEnum.Entrega;
        public TipoEnderecoEnum Tipo
        {
            get => _tipo;
            set
            {
                if (_tipo == value) return;
                _tipo = value;
                OnPropertyChanged(nameof(Tipo));
            }
        }

        private string _logradouro = "";
        public string Logradouro
        {
            get => _logradouro;
            set
            {
                if (string.Equals(_logradouro, value, StringComparison.Ordinal)) return;
                _logradouro = value;
                OnPropertyChanged(nameof(Logradouro));
            }
        }

        private int _numero;
        public int Numero
        {
            get => _numero;
            set
            {
                if (_numero == value) return;
                _numero = value;
                OnPropertyChanged(nameof(Numero));
            }
        }

        private string _bairro = "";
        public string Bairro
        {
            get => _bairro;
            set
            {
                if (string.Equals(_bairro, value, StringComparison.Ordinal)) return;
                _bairro = value;
                OnPropertyChanged(nameof(Bairro));
            }
        }

        private string _id_Cidade = "";
        public string Id_Cidade
        {
            get => _id_Cidade;
            set
            {
                if (string.Equals(_id_Cidade, value, StringComparison.Ordinal)) return;
                _id_Cidade = value;
                OnPropertyChanged(nameof(Id_Cidade));
            }
        }

        /// <summary>
        /// Starts as EstadoEnum.SC. EnderecoValidator's NotEmpty on Estado fails only when the
        /// value equals the enum's default.
        /// </summary>
        private EstadoEnum _estado = EstadoEnum.SC;
        public EstadoEnum Estado
        {
            get => _estado;
            set
            {
                if (_estado == value) return;
                _estado = value;
                OnPropertyChanged(nameof(Estado));
            }
        }

        private string _cep = "";
        public string Cep
        {
            get => _cep;
            set
            {
                if (string.Equals(_cep, value, StringComparison.Ordinal)) return;
                _cep = value;
                // CepComMascara has no setter of its own, so this is where its change is
                // announced.
                OnPropertyChanged(nameof(CepComMascara));
                OnPropertyChanged(nameof(Cep));
            }
        }

        private string _complemento = "";
        public string Complemento
        {
            get => _complemento;
            set
            {
                if (string.Equals(_complemento, value, StringComparison.Ordinal)) return;
                _complemento = value;
                OnPropertyChanged(nameof(Complemento));
            }
        }

        private string _telefone = "";
        public string Telefone
        {
            get => _telefone;
            set
            {
                if (string.Equals(_telefone, value, StringComparison.Ordinal)) return;
                _telefone = value;
                OnPropertyChanged(nameof(TelefoneComMascara));
                OnPropertyChanged(nameof(Telefone));
            }
        }

        private string _celular = "";
        public string Celular
        {
            get => _celular;
            set
            {
                if (string.Equals(_celular, value, StringComparison.Ordinal)) return;
                _celular = value;
                OnPropertyChanged(nameof(CelularComMascara));
                OnPropertyChanged(nameof(Celular));
            }
        }

        /// <summary>
        /// Only replacing the collection raises a notification. Adding or removing e-mails in the
        /// current collection raises nothing on this model, because no CollectionChanged handler is
        /// attached.
        /// </summary>
        private ObservableCollection<EmailModel> _emails = new ObservableCollection<EmailModel>();
        public ObservableCollection<EmailModel> Emails
        {
            get => _emails;
            set
            {
                if (Equals(_emails, value)) return;
                _emails = value;
                OnPropertyChanged(nameof(Emails));
            }
        }

        private decimal _latitude;
        public decimal Latitude
        {
            get => _latitude;
            set
            {
                // decimal.Equals compares numeric value, so 1.0 and 1.00 count as equal and raise
                // no notification.
                if (decimal.Equals(_latitude, value)) return;
                _latitude = value;
                OnPropertyChanged(nameof(Latitude));
            }
        }

        private decimal _longitude;
        public decimal Longitude
        {
            get => _longitude;
            set
            {
                if (decimal.Equals(_longitude, value)) return;
                _longitude = value;
                OnPropertyChanged(nameof(Longitude));
            }
        }

        private DateTime? _dateUpdated;
        public DateTime? DateUpdated
        {
            get => _dateUpdated;
            set
            {
                // Nullable comparison: null equals null, and null compared with a date counts as a
                // change.
                if (_dateUpdated == value) return;
                _dateUpdated = value;
                OnPropertyChanged(nameof(DateUpdated));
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
                OnPropertyChanged(nameof(Ativo));
            }
        }

        /// <summary>
        /// Only this class and its subclasses can set the city navigation, and [JsonIgnore] keeps
        /// it out of System.Text.Json output, so only Id_Cidade is serialized.
        /// </summary>
        private CidadeModel _id_CidadeNavigation;
        [JsonIgnore]
        public virtual CidadeModel? Id_CidadeNavigation
        {
            get => _id_CidadeNavigation;
            protected set
            {
                if (Equals(_id_CidadeNavigation, value)) return;
                _id_CidadeNavigation = value;
                OnPropertyChanged(nameof(Id_CidadeNavigation));
            }
        }

        /// <summary>
        /// Excluded from System.Text.Json, so it is neither written to nor read from JSON.
        /// </summary>
        private string _id_Pessoa = "";
        [JsonIgnore]
        public string Id_Pessoa
        {
            get => _id_Pessoa;
            set
            {
                if (string.Equals(_id_Pessoa, value, StringComparison.Ordinal)) return;
                _id_Pessoa = value;
                OnPropertyChanged(nameof(Id_Pessoa));
            }
        }

        /// <summary>
        /// Computed from Cep on each read by the ApplyMask extension with the pattern shown. It is
        /// neither stored nor serialized.
        /// </summary>
        [JsonIgnore]
        public string CepComMascara => Cep.ApplyMask("##.###-###");
        [JsonIgnore]
        public string TelefoneComMascara => Telefone.ApplyMask("(##) ####-####");
        [JsonIgnore]
        public string CelularComMascara => Celular.ApplyMask("(##) #####-####");
    }

    /// <summary>
    /// Adds a navigation to the owning person of type TPessoa. Equals(object, object) is used
    /// because TPessoa has no constraint, so the check works for both reference and value types.
    /// </summary>
    public class EnderecoModel<TPessoa> : EnderecoModel
    {
        private TPessoa _id_PessoaNavigation;

        [JsonIgnore]
        public TPessoa Id_PessoaNavigation
        {
            get => _id_PessoaNavigation;
            protected set
            {
                if (Equals(_id_PessoaNavigation, value)) return;
                _id_PessoaNavigation = value;
                OnPropertyChanged(nameof(Id_PessoaNavigation));
            }
        }
    }

    /// <summary>
    /// Closes the generic address over ClienteModel and adds no members.
    /// </summary>
    public class ClienteEnderecoModel : EnderecoModel<ClienteModel>
    {
    }

    public class RepresentanteEnderecoModel : EnderecoModel<RepresentanteModel>
    {

    }

    /// <summary>
    /// A single e-mail entry whose Email value EmailValidator checks.
    /// </summary>
    public class EmailModel : NotifyPropertyChanged<EmailModel>
    {
        private string _email = "";
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal)) return;
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
    }
}
