/*
 * Links a stock (Id_Estoque) to a product (Id_Produto) with a quantity, and holds the
 * per-variation stock lines in Variacoes. The id strings and Variacoes are written to JSON, while
 * the Navigation properties are JsonIgnore and can only be assigned by this class or a subclass
 * through their protected setters. Every setter compares with the current value first and raises a
 * notification only on an actual change.
 */
using JaldaTo.Reflection;
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace TaldaNo.Produtos
{
    /// <summary>
    /// <para>
    /// Criada para facilitar a maneira de realizar transações de sincronização e ter um documento de 
    /// referência para sincronizar as informações no ERP.
    /// </para>
    /// <para>
    /// Pode ser utilizada para guardar informações no cache e realizar consultas.
    /// </para>
    /// </summary>
    public class EstoqueProdutoModel : NotifyPropertyChanged<EstoqueProdutoModel>, IModelo
    {
       
        /************************************
        MODELO REFERENCIA
        ************************************/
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

        /// <summary>
        /// Unlike Id, the two foreign-key strings start as null, so a new link names no stock or
        /// product until they are set.
        /// </summary>
        private string _idEstoque;
        public string Id_Estoque
        {
            get { return _idEstoque; }
            set
            {
                if (string.Equals(_idEstoque, value, StringComparison.Ordinal)) { return; }
                _idEstoque = value;
                OnPropertyChanged();
            }
        }

        private string _idProduto;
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

        /************************************
        MODELO REFERENCIADO
        ************************************/
        private ObservableCollection<EstoqueProdutoVariacaoModel> _variacoes = new ObservableCollection<EstoqueProdutoVariacaoModel>();
        /// <summary>
        /// Assigning notifies only when a different collection instance is given; adding or
        /// removing variation lines raises the collection's own CollectionChanged, not this
        /// property's notification.
        /// </summary>
        public virtual ObservableCollection<EstoqueProdutoVariacaoModel> Variacoes
        {
            get { return _variacoes; }
            set
            {
                if (Equals(_variacoes, value)) { return; }
                _variacoes = value;
                OnPropertyChanged();
            }
        }

        private decimal _quantidade = 0;
        public decimal Quantidade
        {
            get { return _quantidade; }
            set
            {
                // decimal equality ignores trailing zeros, so changing 5.0 to 5.00 counts as no
                // change and raises nothing.
                if (decimal.Equals(_quantidade, value)) { return; }
                _quantidade = value;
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
        /// Starts true, so a new link is active by default.
        /// </summary>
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
        private EstoqueModel _idEstoqueNavigation;

        /// <summary>
        /// Kept out of JSON, so serializing this link writes only Id_Estoque, not the whole stock
        /// record; outside code fills the id string because only this class or a subclass can set
        /// this reference.
        /// </summary>
        [JsonIgnore]
        public virtual EstoqueModel Id_EstoqueNavigation
        {
            get { return _idEstoqueNavigation; }
            protected set
            {
                if (Equals(_idEstoqueNavigation, value)) { return; }
                _idEstoqueNavigation = value;
                OnPropertyChanged();
            }
        }

        /************************************
        MODELO REFERENCIADO
        ************************************/
        private ProdutoModel _idProdutoNavigation;

        /// <summary>
        /// Same pattern for the product; the reference and Id_Produto are stored separately and
        /// nothing here keeps one in step with the other.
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
#endregion Propriedades

#region Métodos gerados pelo template

        public EstoqueProdutoModel()
        {
            
        }
#endregion Métodos gerados pelo template
    }
}
