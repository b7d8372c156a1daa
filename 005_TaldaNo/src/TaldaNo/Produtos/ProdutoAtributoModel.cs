/*
 * Models a product attribute with type, title, description, a string value and an image, plus
 * state kept out of JSON: a derived color, a list of available attributes and image download
 * details. Cor has no field of its own; it is read from and written to Valor as a hex string
 * through ColorHexConverter, so the two are kept in step. Other setters skip equal values before
 * calling OnPropertyChanged.
 */
using JaldaTo.Reflection;
using System;
using System.Drawing;
using JaldaTo.Converter.Colors;
using System.Text.Json.Serialization;
using System.Collections.ObjectModel;

namespace TaldaNo.Produtos
{
	public class ProdutoAtributoModel : NotifyPropertyChanged<ProdutoAtributoModel>, IModelo
	{
		private string _Id = "";
		public virtual string Id
		{
			get => _Id;
			set
			{
				if (string.Equals(_Id, value, StringComparison.Ordinal)) return;
				_Id = value;
				OnPropertyChanged(nameof(Id));
			}
		}


		private TipoAtributoEnum _Tipo;
		public virtual TipoAtributoEnum Tipo
		{
			get => _Tipo; 
			set
			{
				if (_Tipo == value) return;

				_Tipo = value;

				OnPropertyChanged("Tipo");
			}
		}

		private string _Titulo = "";
		public virtual string Titulo
		{
			get => _Titulo;
			set
			{
				if (string.Equals(_Titulo, value, StringComparison.Ordinal)) return;
				_Titulo = value;
				OnPropertyChanged(nameof(Titulo));
			}
		}

		private string _Descricao = "";
		public virtual string Descricao
		{ 
			get => _Descricao;
			set
			{
				if (string.Equals(_Descricao, value, StringComparison.Ordinal)) return;
				_Descricao = value;
				OnPropertyChanged(nameof(Descricao));
			}
		}

		private string _Valor = "";
		public virtual string Valor
		{
			get => _Valor;
			set
			{
				if (string.Equals(_Valor, value, StringComparison.Ordinal)) return;
				_Valor = value;

				// Valor backs Cor, so a change here also notifies Cor, before Valor itself.
				OnPropertyChanged(nameof(Cor));
				OnPropertyChanged(nameof(Valor));
			}
		}

		private string _Imagem = "";
		public virtual string Imagem
		{
			get => _Imagem;
			set
			{
				if (string.Equals(_Imagem, value, StringComparison.Ordinal)) return;
				_Imagem = value;
				OnPropertyChanged(nameof(Imagem));
			}
		}
		
		private DateTime? _DateUpdated = null;
		public virtual DateTime? DateUpdated
		{
			get => _DateUpdated; 
			set
			{
				if (Nullable.Equals(_DateUpdated, value)) return;

				_DateUpdated = value;

				OnPropertyChanged(nameof(DateUpdated));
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

		[JsonIgnore]
		public Color Cor
		{
			get
			{
				// When HexToColor returns null for the stored Valor, the getter falls back to
				// Color.Empty instead of failing.
				return ColorHexConverter.HexToColor(Valor) ?? System.Drawing.Color.Empty;
			}
			set
			{
				// Compares against the color computed from the current Valor; if they match
				// nothing is written. Otherwise the color is converted to hex and stored through
				// the Valor setter, with an empty string used when ColorToHex returns null, and
				// that setter itself notifies Cor and Valor.
				if (Cor == value) return;

				Valor = ColorHexConverter.ColorToHex(value) ?? "";

				OnPropertyChanged(nameof(Cor));
			}
		}

		private ObservableCollection<ProdutoAtributoModel> _AtributosDisponiveis = new ObservableCollection<ProdutoAtributoModel>();
		[JsonIgnore]
		public virtual ObservableCollection<ProdutoAtributoModel> AtributosDisponiveis
		{
			get => _AtributosDisponiveis;
			set
			{
				if (Equals(_AtributosDisponiveis, value)) return;

				_AtributosDisponiveis = value;

				OnPropertyChanged(nameof(AtributosDisponiveis));
			}
		}


		/// <summary>
		/// DataDownloadImagem and ErroDownloadImagem are JsonIgnore as well; ErroDownloadImagem has
		/// no initializer and starts null.
		/// </summary>
		private DateTime? _DataDownloadImagem = null;
		[JsonIgnore]
		public DateTime? DataDownloadImagem
		{
			get => _DataDownloadImagem;
			set
			{
				if (Nullable.Equals(_DataDownloadImagem, value)) return;

				_DataDownloadImagem = value;

				OnPropertyChanged(nameof(DataDownloadImagem));
			}
		}

		private string _ErroDownloadImagem;
		[JsonIgnore]
		public string ErroDownloadImagem
		{
			get => _ErroDownloadImagem;
			set
			{
				if (string.Equals(_ErroDownloadImagem, value, StringComparison.Ordinal)) return;

				_ErroDownloadImagem = value;

				OnPropertyChanged(nameof(ErroDownloadImagem));
			}
		}
	}
}
