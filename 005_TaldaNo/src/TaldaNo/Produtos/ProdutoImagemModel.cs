/*
 * One image of a product: the Imagem string, a Principal flag, the owning product's id and
 * reference, and download bookkeeping. Id, Imagem, Principal, DateUpdated and Ativo are written to
 * JSON. Id_Produto, the navigation, DataDownloadImagem and ErroDownloadImagem are JsonIgnore, so
 * after a JSON round trip Id_Produto is back to "" and the others are null. Each setter skips an
 * equal value and otherwise notifies.
 */
using JaldaTo.Reflection;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Produtos
{
    /// <summary>
    ///     <para>
    ///         Pode ser utilizada para guardar informações no cache e realizar consultas.
    ///     </para>
    /// </summary>
    public class ProdutoImagemModel : NotifyPropertyChanged<ProdutoImagemModel>, IModelo
    {
       
        /************************************
        MODELO REFERENCIA
        ************************************/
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

        private string _imagem = "";
        public string Imagem
        {
            get { return _imagem; }
            set
            {
                if (string.Equals(_imagem, value, StringComparison.Ordinal)) { return; }
                _imagem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A per-image flag; nothing here stops several images of one product from all having it
        /// set.
        /// </summary>
        private bool _principal;
        public bool Principal
        {
            get { return _principal; }
            set
            {
                if (_principal == value) { return; }
                _principal = value;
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
        /************************************
        MODELO REFERENCIADO
        ************************************/
        private ProdutoModel _idProdutoNavigation;
        /// <summary>
        /// Only this class or a subclass can assign the owning product, and it is not written to
        /// JSON, so an image serialized inside ProdutoModel.Imagens does not lead back to its
        /// product.
        /// </summary>
        [JsonIgnore]
        public virtual ProdutoModel Id_ProdutoNavigation
        {
            get { return _idProdutoNavigation; }
            protected set
            {
                if (Equals(_idProdutoNavigation, value)) { return; }
                _idProdutoNavigation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the foreign keys in the other models, this one is also JsonIgnore, so a
        /// deserialized image has Id_Produto reset to "".
        /// </summary>
        private string _idProduto = "";
        [JsonIgnore]
        public string Id_Produto
        {
            get { return _idProduto; }
            set
            {
                if (string.Equals(_idProduto, value, StringComparison.Ordinal)) { return; }
                _idProduto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Time of the image download; null means none is recorded, and the value is not
        /// serialized.
        /// </summary>
        private DateTime? _dataDownloadImagem;
        [JsonIgnore]
        public DateTime? DataDownloadImagem
        {
            get { return _dataDownloadImagem; }
            set
            {
                if (Nullable.Equals(_dataDownloadImagem, value)) { return; }
                _dataDownloadImagem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Error text from a download attempt; it starts null, and the ordinal check treats null
        /// and "" as different values.
        /// </summary>
        private string _erroDownloadImagem;
        [JsonIgnore]
        public string ErroDownloadImagem
        {
            get { return _erroDownloadImagem; }
            set
            {
                if (string.Equals(_erroDownloadImagem, value, StringComparison.Ordinal)) { return; }
                _erroDownloadImagem = value;
                OnPropertyChanged();
            }
        }
        #region Métodos gerados pelo template

        public ProdutoImagemModel()
        {
            
        }
        #endregion Métodos gerados pelo template
    }
}
