/*
 * Describes a price table with Id, Descricao, EstadoDestino, Ativo and an update timestamp; each
 * setter skips equal values and otherwise calls OnPropertyChanged.
 */
using JaldaTo.Reflection;
using System;

namespace TaldaNo.Produtos
{
	public class TabelaPrecoModel : NotifyPropertyChanged<TabelaPrecoModel>, IModelo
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

		private string _Descricao = "";
		public string Descricao
		{
			get => _Descricao;
			set
			{
				if (string.Equals(_Descricao, value, StringComparison.Ordinal)) return;

				_Descricao = value;

				OnPropertyChanged(nameof(Descricao));
			}
		}

		/// <summary>
		/// EstadoDestino starts null, not as an empty string.
		/// </summary>
		private string _EstadoDestino;
		public string EstadoDestino
		{
			get => _EstadoDestino;
			set
			{
				if (string.Equals(_EstadoDestino, value, StringComparison.Ordinal)) return;

				_EstadoDestino = value;

				OnPropertyChanged(nameof(EstadoDestino));
			}
		}

		/// <summary>
		/// No initializer, so a new price table starts with Ativo false, unlike
		/// ProdutoVariacaoModel and TabelaPrecoProdutoModel, whose Ativo starts true.
		/// </summary>
		private bool _Ativo;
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
