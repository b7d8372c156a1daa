using JaldaTo.Reflection;

// The company's authentication DTOs (their own library, absent from the first commit): what the app sends and receives at login.
namespace Valmelor_Authentication_Interfaces
{
    /// <summary>Which app or module is logging in / asking whether the device is released.</summary>
    public enum ModulosApiEnum { Mobile, Representante, AppSincronizacao, valmelorAdministrativo }

    /// <summary>Login request (user, password, area) and, from the server, the logged session (token, user, company).</summary>
    public class LoginApiModel : NotifyPropertyChanged<LoginApiModel>
    {
        private string _Login = "", _Senha = "", _Area = "", _Id_Usuario, _Token;
        private bool _PermanecerConectado;
        private ModulosApiEnum? _Modulo;
        private EmpresaApiModel _Empresa;
        private DeviceInformationModel _DeviceInformation;

        public string Login { get => _Login; set => SetProperty(ref _Login, value); }
        public string Senha { get => _Senha; set => SetProperty(ref _Senha, value); }
        /// <summary>The work area (branch) whose database the session opens.</summary>
        public string Area { get => _Area; set => SetProperty(ref _Area, value); }
        public string Id_Usuario { get => _Id_Usuario; set => SetProperty(ref _Id_Usuario, value); }
        public string Token { get => _Token; set => SetProperty(ref _Token, value); }
        public bool PermanecerConectado { get => _PermanecerConectado; set => SetProperty(ref _PermanecerConectado, value); }
        public ModulosApiEnum? Modulo { get => _Modulo; set => SetProperty(ref _Modulo, value); }
        public EmpresaApiModel Empresa { get => _Empresa; set => SetProperty(ref _Empresa, value); }
        public DeviceInformationModel DeviceInformation { get => _DeviceInformation; set => SetProperty(ref _DeviceInformation, value); }
    }

    /// <summary>The company the login belongs to.</summary>
    public class EmpresaApiModel
    {
        public string Id { get; set; }
        public string Nome { get; set; }
        public string Cnpj { get; set; }
    }

    /// <summary>A work area offered at login.</summary>
    public class AreaApiModel
    {
        public string Area { get; set; }
        public string Descricao { get; set; }
    }

    /// <summary>A permission of the logged user.</summary>
    public class PermissaoApiModel
    {
        public string Id { get; set; }
        public string Descricao { get; set; }
        public bool Permitido { get; set; }
    }

    /// <summary>The device's registration: id, name, responsible person's e-mail, module and free-form info (JSON).</summary>
    public class DeviceInformationModel : NotifyPropertyChanged<DeviceInformationModel>
    {
        private string _IdAparelho, _NomeAparelho = "", _EmailResponsavel = "", _InfosDiversas;
        private ModulosApiEnum _Modulo = ModulosApiEnum.Mobile;

        public string IdAparelho { get => _IdAparelho; set => SetProperty(ref _IdAparelho, value); }
        public string NomeAparelho { get => _NomeAparelho; set => SetProperty(ref _NomeAparelho, value); }
        public string EmailResponsavel { get => _EmailResponsavel; set => SetProperty(ref _EmailResponsavel, value); }
        public string InfosDiversas { get => _InfosDiversas; set => SetProperty(ref _InfosDiversas, value); }
        public ModulosApiEnum Modulo { get => _Modulo; set => SetProperty(ref _Modulo, value); }
    }
}
