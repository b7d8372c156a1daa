/*
 * One stock line for a product variation: the quantity held for Id_Variacao inside the parent
 * stock-product link named by Id_EstoqueProduto. Ids start as "", Ativo as true and Quantidade as
 * 0. Setters skip equal values and notify otherwise, and the two Navigation properties are
 * JsonIgnore with protected setters.
 */
using JaldaTo.Reflection;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Produtos
{
    public class EstoqueProdutoVariacaoModel : NotifyPropertyChanged<EstoqueProdutoVariacaoModel>, IModelo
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

        private string _idVariacao = "";
        public string Id_Variacao
        {
            get { return _idVariacao; }
            set
            {
                if (string.Equals(_idVariacao, value, StringComparison.Ordinal)) { return; }
                _idVariacao = value;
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

        private decimal _quantidade = 0;
        public decimal Quantidade
        {
            get { return _quantidade; }
            set
            {
                // Quantity of this variation alone; the parent's Quantidade is its own field and
                // is not summed from these lines here.
                if (decimal.Equals(_quantidade, value)) { return; }
                _quantidade = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Names the parent EstoqueProdutoModel whose Variacoes can hold this line; it is a plain
        /// string, so this code does not tie it to membership in that collection.
        /// </summary>
        private string _idEstoqueProduto = "";
        public string Id_EstoqueProduto
        {
            get { return _idEstoqueProduto; }
            set
            {
                if (string.Equals(_idEstoqueProduto, value, StringComparison.Ordinal)) { return; }
                _idEstoqueProduto = value;
                OnPropertyChanged();
            }
        }

        /************************************
        MODELO REFERENCIADO
        ************************************/
        private EstoqueProdutoModel _idEstoqueProdutoNavigation;

        /// <summary>
        /// Left out of JSON: when a parent is serialized with its Variacoes, each child writes only
        /// Id_EstoqueProduto, so the serializer never walks back from child to parent.
        /// </summary>
        [JsonIgnore]
        public virtual EstoqueProdutoModel Id_EstoqueProdutoNavigation
        {
            get { return _idEstoqueProdutoNavigation; }
            protected set
            {
                if (Equals(_idEstoqueProdutoNavigation, value)) { return; }
                _idEstoqueProdutoNavigation = value;
                OnPropertyChanged();
            }
        }

        /************************************
        MODELO REFERENCIADO
        ************************************/
        private ProdutoVariacaoModel _idVariacaoNavigation;

        /// <summary>
        /// Reference to the variation record itself; like the parent reference, only this class or
        /// a subclass can set it, and it is not serialized.
        /// </summary>
        [JsonIgnore]
        public virtual ProdutoVariacaoModel Id_VariacaoNavigation
        {
            get { return _idVariacaoNavigation; }
            protected set
            {
                if (Equals(_idVariacaoNavigation, value)) { return; }
                _idVariacaoNavigation = value;
                OnPropertyChanged();
            }
        }
#endregion Propriedades

#region Métodos gerados pelo template

        public EstoqueProdutoVariacaoModel()
        {
            
        }
#endregion Métodos gerados pelo template
    }
}
