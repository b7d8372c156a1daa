/*
 * Holds one contact of a person as a bindable model. Each setter compares the new value with the
 * stored one and returns early when they are equal, so change notifications fire only on real
 * changes. The non-generic class carries the data and the masked phone views, and the generic
 * subclass adds a typed navigation to the owning person. Id_Pessoa, the masked properties and the
 * navigation are marked JsonIgnore, so System.Text.Json leaves them out.
 */
using JaldaTo;
using JaldaTo.Reflection;
using TaldaNo.Enderecos;
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace TaldaNo.Pessoas
{
    public class ContatoModel : NotifyPropertyChanged<ContatoModel>, IModelo
    {
        /// <summary>
        /// Reads turn a null Id into an empty string, and writes go through the Id setter so its
        /// notifications still fire.
        /// </summary>
        string IModelo.Id { get => Id ?? ""; set => Id = value; }

        private string _id;
        public string Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal)) return;
                _id = value;
                base.OnPropertyChanged(nameof(IModelo.Id));
                OnPropertyChanged();
            }
        }

        private string _nome = "";
        public string Nome
        {
            get => _nome;
            set
            {
                if (string.Equals(_nome, value, StringComparison.Ordinal)) return;
                _nome = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<EmailModel> _emails = new ObservableCollection<EmailModel>();
        public ObservableCollection<EmailModel> Emails
        {
            get { return _emails; }
            set
            {
                // ObservableCollection does not override Equals, so this compares references.
                // Assigning a different collection with the same items still notifies, and adding
                // or removing emails inside the collection never passes through this setter.
                if (Equals(_emails, value)) return;
                _emails = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        private string _setor = "";
        public string Setor
        {
            get => _setor;
            set
            {
                if (string.Equals(_setor, value, StringComparison.Ordinal)) return;
                _setor = value;
                OnPropertyChanged();
            }
        }


        private DateTime? _nascimento;
        public DateTime? Nascimento
        {
            get => _nascimento;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a date as
                // different, so clearing a date that is already empty raises nothing.
                if (Nullable.Equals(_nascimento, value)) return;
                _nascimento = value;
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

        private string _id_Pessoa = "";
        [JsonIgnore]
        public string Id_Pessoa
        {
            get => _id_Pessoa;
            set
            {
                if (string.Equals(_id_Pessoa, value, StringComparison.Ordinal)) return;
                _id_Pessoa = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The mask has ten # slots, two inside the parentheses and eight after them. The setter
        /// writes through Telefone, so listeners see a Telefone change.
        /// </summary>
        [JsonIgnore]
        public string TelefoneComMascara
        {
            get => Telefone.ApplyMask("(##) ####-####");
            set => Telefone = value.ApenasNumeros();
        }

        /// <summary>
        /// Follows the landline pattern but with eleven slots, because the first group after the
        /// parentheses has five digits.
        /// </summary>
        [JsonIgnore]
        public string CelularComMascara
        {
            get => Celular.ApplyMask("(##) #####-####");
            set => Celular = value.ApenasNumeros();
        }
    }

    /// <summary>
    /// Each subclass picks TPessoa so that its contact kind exposes the owner with the right type.
    /// </summary>
    public class ContatoModel<TPessoa> : ContatoModel
    {
        private TPessoa _id_PessoaNavigation;
        [JsonIgnore]
        public TPessoa Id_PessoaNavigation
        {
            get { return _id_PessoaNavigation; }
            // The setter is protected, so only this class or its subclasses can assign the owner.
            // The static Equals call handles null on either side.
            protected set
            {
                if (Equals(_id_PessoaNavigation, value)) return;
                _id_PessoaNavigation = value;
                OnPropertyChanged();
            }
        }
    }
}
