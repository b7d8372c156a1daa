/*
 * Associates one product variation with one attribute by storing both keys, with a title and the
 * two related objects as protected-set navigation properties excluded from JSON. Unlike
 * ProdutoVariacaoModel and ProdutoAtributoModel it does not implement IModelo. Each setter returns
 * early on an equal value and otherwise calls OnPropertyChanged.
 */
using JaldaTo.Reflection;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Produtos
{
	public class ProdutoVariacaoAtributoModel : NotifyPropertyChanged<ProdutoVariacaoAtributoModel>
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
		/// Id_Variacao and Id_Atributo have no initializer and start null, while Id and Titulo
		/// start as empty strings.
		/// </summary>
		private string _Id_Variacao;
		public string Id_Variacao
		{ 
			get => _Id_Variacao; 
			set
			{
				if (string.Equals(_Id_Variacao, value, StringComparison.Ordinal)) return;

				_Id_Variacao = value;

				OnPropertyChanged(nameof(Id_Variacao));
			}
		}

		private string _Titulo = "";
		public string Titulo
		{
			get => _Titulo;
			set
			{
				if (string.Equals(_Titulo, value, StringComparison.Ordinal)) return;

				_Titulo = value;

				OnPropertyChanged(nameof(Titulo));
			}
		}

		private string _Id_Atributo;
		public string Id_Atributo
		{
			get => _Id_Atributo;
			set
			{
				if (string.Equals(_Id_Atributo, value, StringComparison.Ordinal)) return;

				_Id_Atributo = value;

				OnPropertyChanged(nameof(Id_Atributo));
			}
		}

		private ProdutoVariacaoModel _Id_VariacaoNavigation;
		[JsonIgnore]
		public virtual ProdutoVariacaoModel Id_VariacaoNavigation
		{
			get => _Id_VariacaoNavigation; 
			// Only this class or a subclass can assign the related variation; setting Id_Variacao
			// does not update it here.
			protected set
			{

				if (Equals(_Id_VariacaoNavigation, value)) return;

				_Id_VariacaoNavigation = value;

				OnPropertyChanged(nameof(Id_VariacaoNavigation));
			}
		}


		private ProdutoAtributoModel _Id_AtributoNavigation;
		[JsonIgnore]
		public virtual ProdutoAtributoModel Id_AtributoNavigation
		{
			get => _Id_AtributoNavigation;
			protected set
			{

				if (Equals(_Id_AtributoNavigation, value)) return;

				_Id_AtributoNavigation = value;

				OnPropertyChanged(nameof(Id_AtributoNavigation));
			}
		}
    }
}
