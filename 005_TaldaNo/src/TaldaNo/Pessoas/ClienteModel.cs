/*
 * Adds customer fields to PessoaModel: contributor, fiscal and size enums, address and contact
 * collections, default price table and payment condition keys, payment and credit flags, and a
 * maximum discount. Each property has a private backing field, and its setter returns early when
 * the new value equals the stored one, so OnPropertyChanged is called only on a real change.
 * Id_TabelaPrecoPadrao stores the price table key and Id_TabelaPrecoPadraoNavigation holds the
 * related TabelaPrecoModel object, but nothing in this class keeps the two in step.
 */
using TaldaNo.Enderecos;
using TaldaNo.Produtos;
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace TaldaNo.Pessoas
{
	public class ClienteModel : PessoaModel
	{
		private bool _NaoContribuinte;
		public bool NaoContribuinte
		{
			get => _NaoContribuinte;
			set
			{
				if (_NaoContribuinte == value) return;

				_NaoContribuinte = value;

				OnPropertyChanged(nameof(NaoContribuinte));
			}
		}

		/// <summary>
		/// Starts as Revendedor instead of the enum's default value, so a newly built customer
		/// already has a contributor type; TipoEnquadramentoFiscal below likewise starts as Normal.
		/// </summary>
		private TipoContribuinteEnum _TipoContribuinte = TipoContribuinteEnum.Revendedor;
		public TipoContribuinteEnum TipoContribuinte
		{
			get => _TipoContribuinte;
			set
			{
				if (_TipoContribuinte == value) return;

				_TipoContribuinte = value;

				OnPropertyChanged(nameof(TipoContribuinte));
			}
		}

		private TipoEnquadramentoFiscalEnum _TipoEnquadramentoFiscal = TipoEnquadramentoFiscalEnum.Normal;
		public TipoEnquadramentoFiscalEnum TipoEnquadramentoFiscal
		{
			get => _TipoEnquadramentoFiscal;
			set
			{
				if (_TipoEnquadramentoFiscal == value) return;

				_TipoEnquadramentoFiscal = value;

				OnPropertyChanged(nameof(TipoEnquadramentoFiscal));
			}
		}

		/// <summary>
		/// No initializer, so TipoPorte starts at the zero value of TipoPorteEnum.
		/// </summary>
		private TipoPorteEnum _TipoPorte;

		public TipoPorteEnum TipoPorte
		{
			get => _TipoPorte;
			set
			{
				if (_TipoPorte == value) return;

				_TipoPorte = value;

				OnPropertyChanged(nameof(TipoPorte));
			}
		}

		/// <summary>
		/// Starts as an empty collection and is null only if a caller assigns null. The setter
		/// compares by reference through Equals, so adding or removing addresses does not pass
		/// through it; only swapping in another collection instance calls OnPropertyChanged for
		/// Enderecos. Contatos below works the same way.
		/// </summary>
		private ObservableCollection<ClienteEnderecoModel> _Enderecos = new ObservableCollection<ClienteEnderecoModel>();
		public virtual ObservableCollection<ClienteEnderecoModel> Enderecos
		{
			get => _Enderecos;
			set
			{
				if (Equals(_Enderecos, value)) return;

				_Enderecos = value;

				OnPropertyChanged(nameof(Enderecos));
			}
		}

		private ObservableCollection<ClienteContatoModel> _Contatos = new ObservableCollection<ClienteContatoModel>();
		public virtual ObservableCollection<ClienteContatoModel> Contatos
		{
			get => _Contatos;
			set
			{
				if (Equals(_Contatos, value)) return;
				_Contatos = value;
				OnPropertyChanged(nameof(Contatos));
			}
		}

		private string _Contato = "";
		public string Contato
		{ 
			get => _Contato; 
			set
			{
				// Ordinal comparison is case-sensitive: changing "ana" to "Ana" counts as a change
				// and notifies, and the same holds for the other string properties here.
				if (string.Equals(_Contato, value, StringComparison.Ordinal)) return;
				_Contato = value;
				OnPropertyChanged(nameof(Contato));
			}
		}

		private string _Id_TabelaPrecoPadrao = "";
		public string Id_TabelaPrecoPadrao
		{
			get => _Id_TabelaPrecoPadrao;
			set
			{
				if (string.Equals(_Id_TabelaPrecoPadrao, value, StringComparison.Ordinal)) return;

				_Id_TabelaPrecoPadrao = value;

				OnPropertyChanged(nameof(Id_TabelaPrecoPadrao));
			}
		}

		private string _Id_CondicaoPagamentoPadrao = "";
		public string Id_CondicaoPagamentoPadrao
		{
			get => _Id_CondicaoPagamentoPadrao;
			set
			{
				if (string.Equals(_Id_CondicaoPagamentoPadrao, value, StringComparison.Ordinal)) return;

				_Id_CondicaoPagamentoPadrao = value;

				OnPropertyChanged(nameof(Id_CondicaoPagamentoPadrao));
			}
		}

		private bool _BloquearCondicaoPagamento;
		public bool BloquearCondicaoPagamento
		{
			get => _BloquearCondicaoPagamento;
			set
			{
				if (_BloquearCondicaoPagamento == value) return;

				_BloquearCondicaoPagamento = value;

				OnPropertyChanged(nameof(BloquearCondicaoPagamento));
			}
		}

		private bool _SomentePagamentoAvista;
		public bool SomentePagamentoAvista
		{
			get => _SomentePagamentoAvista;
			set
			{
				if (_SomentePagamentoAvista == value) return;

				_SomentePagamentoAvista = value;

				OnPropertyChanged(nameof(SomentePagamentoAvista));
			}
		}

		private bool _CreditoBloqueado;
		public bool CreditoBloqueado
		{
			get => _CreditoBloqueado;
			set
			{
				if (_CreditoBloqueado == value) return;

				_CreditoBloqueado = value;

				OnPropertyChanged(nameof(CreditoBloqueado));
			}
		}

		private string _ObservacoesCredito = "";
		public string ObservacoesCredito
		{
			get => _ObservacoesCredito;
			set
			{
				if (string.Equals(_ObservacoesCredito, value, StringComparison.Ordinal)) return;
				_ObservacoesCredito = value;
				OnPropertyChanged(nameof(ObservacoesCredito));
			}
		}

		private decimal _DescontoMaximo;
		public decimal DescontoMaximo
		{
			get => _DescontoMaximo;
			set
			{
				// Decimal.Equals compares numeric value and ignores scale, so assigning 10.00m
				// over a stored 10.0m returns here, keeps 10.0m and calls nothing.
				if (Decimal.Equals(_DescontoMaximo, value)) return;

				_DescontoMaximo = value;
				OnPropertyChanged(nameof(DescontoMaximo));
			}
		}

		private bool _RegistroPendente;
		/// <summary>
		/// Excluded from System.Text.Json serialization, so RegistroPendente is neither written to
		/// nor read from JSON and stays false after deserializing.
		/// </summary>
		[JsonIgnore]
		public bool RegistroPendente
		{
			get => _RegistroPendente;
			set
			{
				if (_RegistroPendente == value) return;

				_RegistroPendente = value;

				OnPropertyChanged(nameof(RegistroPendente));
			}
		}

		private TabelaPrecoModel _Id_TabelaPrecoPadraoNavigation;
		[JsonIgnore]
		public virtual TabelaPrecoModel Id_TabelaPrecoPadraoNavigation
		{
			get => _Id_TabelaPrecoPadraoNavigation;
			// Protected setter: outside code can read the related price table, but only this class
			// or a subclass can assign it, and JsonIgnore keeps it out of JSON.
			protected set
			{
				if (Equals(_Id_TabelaPrecoPadraoNavigation, value)) return;

				_Id_TabelaPrecoPadraoNavigation = value;

				OnPropertyChanged(nameof(Id_TabelaPrecoPadraoNavigation));
			}
		}
	}
}
