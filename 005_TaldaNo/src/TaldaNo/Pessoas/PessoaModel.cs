/*
 * Models a person or company as a bindable object whose setters skip equal values and notify
 * otherwise. TipoPessoa decides which document masks apply, so its setter and the two document
 * setters also announce the computed masked properties that depend on them. IModelo.Id is mapped
 * explicitly so that readers through the interface never see null.
 */
using JaldaTo;
using JaldaTo.Reflection;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Pessoas
{
    public class PessoaModel : NotifyPropertyChanged<PessoaModel>, IModelo
    {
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

        private string _fantasia = "";
        public string Fantasia
        {
            get => _fantasia;
            set
            {
                if (string.Equals(_fantasia, value, StringComparison.Ordinal)) return;
                _fantasia = value;
                OnPropertyChanged();
            }
        }

        private DateTime? _nascimento;
        public DateTime? Nascimento
        {
            get => _nascimento;
            set
            {
                if (Nullable.Equals(_nascimento, value)) return;
                _nascimento = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to Juridica, so a new instance formats Documento with the fourteen-slot mask
        /// until the type is changed.
        /// </summary>
        private TipoPessoaEnum _tipoPessoa = TipoPessoaEnum.Juridica;
        public TipoPessoaEnum TipoPessoa
        {
            get => _tipoPessoa;
            set
            {
                if (_tipoPessoa == value) return;
                _tipoPessoa = value;
                // Both masked values depend on TipoPessoa through the mask getters. Without these
                // calls, bound views would keep showing the old format.
                OnPropertyChanged(nameof(DocumentoComMascara));
                OnPropertyChanged(nameof(Documento2ComMascara));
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

        private string _documento = "";
        public string Documento
        {
            get => _documento;
            set
            {
                if (string.Equals(_documento, value, StringComparison.Ordinal)) return;
                _documento = value;
                // DocumentoComMascara is computed from this field, so it must be announced again
                // whenever the raw value changes.
                OnPropertyChanged(nameof(DocumentoComMascara));
                OnPropertyChanged();
            }
        }

        private string _documento2 = "";
        public string Documento2
        {
            get => _documento2;
            set
            {
                if (string.Equals(_documento2, value, StringComparison.Ordinal)) return;
                _documento2 = value;
                OnPropertyChanged(nameof(Documento2ComMascara));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read and left out of JSON, so only the raw Documento is stored.
        /// </summary>
        [JsonIgnore]
        public string DocumentoComMascara => Documento.ApplyMask(GetMascaraDocumento());

        [JsonIgnore]
        public string Documento2ComMascara => Documento2.ApplyMask(GetMascaraDocumento2());


        /// <summary>
        /// Fisica gets eleven # slots, and every other TipoPessoa value, including the default
        /// Juridica, gets fourteen.
        /// </summary>
        public string GetMascaraDocumento() => TipoPessoa == TipoPessoaEnum.Fisica ? "###.###.###-##" : "##.###.###/####-##";

        /// <summary>
        /// Only Fisica has a pattern for the second document, with nine slots; every other type
        /// gets an empty mask.
        /// </summary>
        public string GetMascaraDocumento2() => TipoPessoa == TipoPessoaEnum.Fisica ? "##.###.###-#" : "";

    }
}
