/*
 * Links a customer to a representative by their keys, with Ativo and ClienteFavorito flags and an
 * update timestamp, and implements IModelo. Setters skip equal values before calling
 * OnPropertyChanged, and the two navigation properties carry the linked ClienteModel and
 * RepresentanteModel objects, excluded from JSON and assignable only from this class or a
 * subclass.
 */
using JaldaTo.Reflection;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Pessoas
{
	public class ClienteRepresentanteModel : NotifyPropertyChanged<ClienteRepresentanteModel>, IModelo
	{
		/// <summary>
		/// Explicit IModelo implementation over the public Id: reads turn a null Id into an empty
		/// string, so IModelo callers never see null here; writes go through the public Id setter,
		/// which notifies, and then also notify under the name "TaldaNo.IModelo.Id".
		/// </summary>
		string IModelo.Id
		{
			get => Id ?? "";
			set
			{
				if (string.Equals(Id, value, StringComparison.Ordinal)) return;

				Id = value;

				OnPropertyChanged("TaldaNo.IModelo.Id");
			}
		}

		/// <summary>
		/// Unlike Id_Cliente and Id_Representante, the Id field has no initializer and starts null.
		/// </summary>
		private string _Id;

		public string Id
		{
			get => _Id;
			set
			{
				if (string.Equals(_Id, value, StringComparison.Ordinal)) return;

				_Id = value;

				OnPropertyChanged(nameof(IModelo.Id));
				OnPropertyChanged(nameof(Id));
			}
		}

		private string _Id_Cliente = "";
		public string Id_Cliente
		{
			get => _Id_Cliente; set
			{
				if (string.Equals(_Id_Cliente, value, StringComparison.Ordinal)) return;

				_Id_Cliente = value;

				OnPropertyChanged(nameof(Id_Cliente));
			}
		}

		private string _Id_Representante = "";
		public string Id_Representante
		{
			get => _Id_Representante;
			set
			{
				if (string.Equals(_Id_Representante, value, StringComparison.Ordinal)) return;

				_Id_Representante = value;

				OnPropertyChanged(nameof(Id_Representante));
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

		/// <summary>
		/// Ativo starts true, so a new link is active until set otherwise.
		/// </summary>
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

		private bool _ClienteFavorito;
		public bool ClienteFavorito
		{
			get => _ClienteFavorito;
			set
			{
				if (_ClienteFavorito == value) return;

				_ClienteFavorito = value;

				OnPropertyChanged(nameof(ClienteFavorito));
			}
		}

		private ClienteModel _Id_ClienteNavigation;
		[JsonIgnore]
		public virtual ClienteModel Id_ClienteNavigation
		{
			get => _Id_ClienteNavigation;
			protected set
			{

				if (Equals(_Id_ClienteNavigation, value)) return;

				_Id_ClienteNavigation = value;

				OnPropertyChanged(nameof(Id_ClienteNavigation));
			}
		}

		private RepresentanteModel _Id_RepresentanteNavigation;
		[JsonIgnore]
		public virtual RepresentanteModel Id_RepresentanteNavigation
		{
			get => _Id_RepresentanteNavigation;
			protected set
			{

				if (Equals(_Id_RepresentanteNavigation, value)) return;

				_Id_RepresentanteNavigation = value;

				OnPropertyChanged(nameof(Id_RepresentanteNavigation));
			}
		}
	}
}
