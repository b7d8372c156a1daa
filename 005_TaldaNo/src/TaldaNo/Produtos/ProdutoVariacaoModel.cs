/*
 * Represents one variation of a product: its own key, the owning product's key and navigation
 * object, an Ativo flag, an update timestamp and the collection of attribute links for the
 * variation. Setters return early on equal values before calling OnPropertyChanged.
 */
using JaldaTo.Reflection;
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace TaldaNo.Produtos
{
	public class ProdutoVariacaoModel : NotifyPropertyChanged<ProdutoVariacaoModel>, IModelo
	{
		private string _Id = "";
		public string Id
		{
			get => _Id;
			set
			{
				if (string.Equals(_Id, value, StringComparison.Ordinal)) return;

				_Id = value;

				OnPropertyChanged(nameof(Id));
			}
		}

		/// <summary>
		/// Starts null, unlike Id, which starts as an empty string.
		/// </summary>
		private string _Id_Produto;
		public string Id_Produto
		{
			get => _Id_Produto;
			set
			{
				if (string.Equals(_Id_Produto, value, StringComparison.Ordinal)) return;
				_Id_Produto = value;
				OnPropertyChanged(nameof(Id_Produto));
			}
		}

		/// <summary>
		/// Starts empty; the setter compares instances, so adding or removing
		/// ProdutoVariacaoAtributoModel items does not call OnPropertyChanged for Atributos, only
		/// replacing the collection does.
		/// </summary>
		private ObservableCollection<ProdutoVariacaoAtributoModel> _Atributos = new ObservableCollection<ProdutoVariacaoAtributoModel>();
		public virtual ObservableCollection<ProdutoVariacaoAtributoModel> Atributos
		{
			get => _Atributos;
			set
			{

				if (Equals(_Atributos, value)) return;

				_Atributos = value;

				OnPropertyChanged(nameof(Atributos));
			}
		}

		private ProdutoModel _Id_ProdutoNavigation;
		[JsonIgnore]
		public virtual ProdutoModel Id_ProdutoNavigation
		{
			get => _Id_ProdutoNavigation;
			protected set
			{
				if (Equals(_Id_ProdutoNavigation, value)) return;

				_Id_ProdutoNavigation = value;

				OnPropertyChanged(nameof(Id_ProdutoNavigation));
			}
		}

		private bool _Ativo = true;
		public bool Ativo
		{
			get => _Ativo;
			set
			{
				if (_Ativo == value) return;

				_Ativo = value;

				OnPropertyChanged(nameof(Ativo));
			}
		}

		private DateTime? _DateUpdated;
		public DateTime? DateUpdated
		{
			get => _DateUpdated;
			set
			{
				if (Nullable.Equals(_DateUpdated, value)) return;

				_DateUpdated = value;

				OnPropertyChanged(nameof(DateUpdated));
			}
		}
	}
}
