/*
 * Holds one counted line of an inventory: barcode, product description, quantity, notes and last
 * count time. It links to its inventory both by the Id_Inventario key and by an object reference.
 * Each public setter compares with the stored value and calls OnPropertyChanged only on a real
 * change, so listeners see one notification per effective edit.
 */
using JaldaTo.Reflection;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Inventarios
{
    public class InventarioItemModel : NotifyPropertyChanged<InventarioItemModel>
    {
        #region Private Variables

        private string _id;
        private string _id_Inventario;
        private string _codigoBarras = "";
        private string _produtoDescricao = "";
        /// <summary>
        /// A new item starts with quantity 1 and with barcode and description as empty strings,
        /// while Id, Id_Inventario and Observacoes start as null.
        /// </summary>
        private double _quantidade = 1;
        private string _observacoes;
        private DateTime? _ultimaContagem;
        private InventarioModel _id_InventarioNavigation;

        #endregion

        #region Properties

        public string Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Plain key of the owning inventory, set apart from Id_InventarioNavigation; assigning one
        /// does not update the other.
        /// </summary>
        public string Id_Inventario
        {
            get => _id_Inventario;
            set
            {
                if (_id_Inventario == value)
                {
                    return;
                }

                _id_Inventario = value;
                OnPropertyChanged();
            }
        }
        public string CodigoBarras
        {
            get => _codigoBarras;
            set
            {
                if (_codigoBarras == value)
                {
                    return;
                }

                _codigoBarras = value;
                OnPropertyChanged();
            }
        }
        public string ProdutoDescricao
        {
            get => _produtoDescricao;
            set
            {
                if (_produtoDescricao == value)
                {
                    return;
                }

                _produtoDescricao = value;
                OnPropertyChanged();
            }
        }
        public double Quantidade
        {
            get => _quantidade;
            set
            {
                // Exact double comparison: going from 1 to 1.0 returns early, but going from 1 to
                // 1.0000001 notifies.
                if (_quantidade == value)
                {
                    return;
                }

                _quantidade = value;
                OnPropertyChanged();
            }
        }
        public string Observacoes
        {
            get => _observacoes;
            set
            {
                if (_observacoes == value)
                {
                    return;
                }

                _observacoes = value;
                OnPropertyChanged();
            }
        }
        public DateTime? UltimaContagem
        {
            get => _ultimaContagem;
            set
            {
                if (_ultimaContagem == value)
                {
                    return;
                }

                _ultimaContagem = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// JsonIgnore keeps the parent inventory out of System.Text.Json output and input, so only
        /// Id_Inventario travels in JSON. The protected setter lets only this class or a subclass
        /// attach the parent, and the comparison is by reference.
        /// </summary>
        [JsonIgnore]
        public virtual InventarioModel Id_InventarioNavigation
        {
            get => _id_InventarioNavigation;
            protected set
            {
                if (_id_InventarioNavigation == value)
                {
                    return;
                }

                _id_InventarioNavigation = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
