/*
 * Product record: descriptive strings, unit, packaging, barcode, a multiple quantity, the NCM key
 * and reference, images, variations, stock quantity and a price list. CodigoInterno falls back to
 * Id while no internal code is stored, so the Id setter also announces CodigoInterno. The image
 * and variation collections start empty and are serialized; the NCM reference, stock quantity and
 * price list are JsonIgnore and start null. Every setter compares first and notifies only when the
 * value really changes.
 */
using JaldaTo.Reflection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace TaldaNo.Produtos
{
    public class ProdutoModel : NotifyPropertyChanged<ProdutoModel>, IModelo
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
                // Announced before Id because CodigoInterno's getter reads Id while its backing
                // field is null: with no internal code, setting Id to "42" moves CodigoInterno to
                // "42". It also fires when an internal code is stored and CodigoInterno did not
                // move.
                OnPropertyChanged(nameof(CodigoInterno)); // Se esta chave tem a ver com o Id, a chave interna se baseava nesta chave externa
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts false, so a new product is inactive until set, while its images default to
        /// active.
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

        /// <summary>
        /// Starts as an empty collection; only a different instance counts as a change, and adding
        /// images raises CollectionChanged rather than this property's notification.
        /// </summary>
        private ObservableCollection<ProdutoImagemModel> _imagens = new ObservableCollection<ProdutoImagemModel>();
        public virtual ObservableCollection<ProdutoImagemModel> Imagens
        {
            get { return _imagens; }
            set
            {
                if (Equals(_imagens, value)) { return; }
                _imagens = value;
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

        private string _informacoesAdicionais = "";
        public string InformacoesAdicionais
        {
            get { return _informacoesAdicionais; }
            set
            {
                if (string.Equals(_informacoesAdicionais, value, StringComparison.Ordinal)) { return; }
                _informacoesAdicionais = value;
                OnPropertyChanged();
            }
        }

        private string _caracteristicas = "";
        public string Caracteristicas
        {
            get { return _caracteristicas; }
            set
            {
                if (string.Equals(_caracteristicas, value, StringComparison.Ordinal)) { return; }
                _caracteristicas = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null by default, unlike the other strings here, which start as "".
        /// </summary>
        private string _idNcm;
        public string Id_Ncm
        {
            get { return _idNcm; }
            set
            {
                if (string.Equals(_idNcm, value, StringComparison.Ordinal)) { return; }
                _idNcm = value;
                OnPropertyChanged();
            }
        }

        private string _unidade = "";
        public string Unidade
        {
            get { return _unidade; }
            set
            {
                if (string.Equals(_unidade, value, StringComparison.Ordinal)) { return; }
                _unidade = value;
                OnPropertyChanged();
            }
        }

        private string _embalagem = "";
        public string Embalagem
        {
            get { return _embalagem; }
            set
            {
                if (string.Equals(_embalagem, value, StringComparison.Ordinal)) { return; }
                _embalagem = value;
                OnPropertyChanged();
            }
        }

        private string _codigoBarras = "";
        public string CodigoBarras
        {
            get { return _codigoBarras; }
            set
            {
                if (string.Equals(_codigoBarras, value, StringComparison.Ordinal)) { return; }
                _codigoBarras = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to 0; decimal comparison ignores scale, so 6 and 6.00 are the same value and
        /// raise nothing.
        /// </summary>
        private decimal _quantidadeMultipla = 0;
        public decimal QuantidadeMultipla
        {
            get { return _quantidadeMultipla; }
            set
            {
                if (decimal.Equals(_quantidadeMultipla, value)) { return; }
                _quantidadeMultipla = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ProdutoVariacaoModel> _variacoes = new ObservableCollection<ProdutoVariacaoModel>();
        public virtual ObservableCollection<ProdutoVariacaoModel> Variacoes
        {
            get { return _variacoes; }
            set
            {
                if (Equals(_variacoes, value)) { return; }
                _variacoes = value;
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

        /// <summary>
        /// Null means no internal code of its own, which makes the getter return Id.
        /// </summary>
        private string _CodigoInterno;
        /// <summary>
        /// Campo que retorna _CodigoInterno se ele não for null, se for null retorna o Id
        /// </summary>
        public string CodigoInterno
        {
            get { return _CodigoInterno ?? Id; }
            set
            {
                // Compares against the stored field, not the getter: with the field null and Id
                // "42", assigning "42" stores it and notifies, after which later Id changes no
                // longer show through; assigning null brings the fallback back.
                if (string.Equals(_CodigoInterno, value, StringComparison.Ordinal)) { return; }
                _CodigoInterno = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the navigation properties in the other models, this setter is public, so any
        /// caller can attach an NcmModel; setting it does not update Id_Ncm.
        /// </summary>
        private NcmModel _idNcmNavigation;
        [JsonIgnore]
        public virtual NcmModel Id_NcmNavigation
        {
            get { return _idNcmNavigation; }
            set
            {
                if (Equals(_idNcmNavigation, value)) { return; }
                _idNcmNavigation = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Nullable, so null stays distinct from a stock of 0; not written to JSON.
        /// </summary>
        private decimal? _quantidadeEstoque;
        [JsonIgnore]
        public virtual decimal? QuantidadeEstoque
        {
            get { return _quantidadeEstoque; }
            set
            {
                if (Nullable.Equals(_quantidadeEstoque, value)) { return; }
                _quantidadeEstoque = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plain List that starts null and is JsonIgnore; adding or removing prices raises
        /// nothing, and only assigning a different list notifies.
        /// </summary>
        private List<TabelaPrecoProdutoModel> _listaPrecos;

        [JsonIgnore]
        public virtual List<TabelaPrecoProdutoModel> ListaPrecos
        {
            get { return _listaPrecos; }
            set
            {
                if (Equals(_listaPrecos, value)) { return; }
                _listaPrecos = value;
                OnPropertyChanged();
            }
        }
        #endregion Propriedades
        #region Métodos gerados pelo template

        public ProdutoModel()
        {
        }
        #endregion Métodos gerados pelo template
    }
}
