using JaldaTo.Reflection;

// The company's authentication DTOs (their own library): what the app sends and receives at login.
namespace Valmelor_Authentication_Interfaces
{
    /// <summary>Login request (user, password, area) and, from the server, the logged session (token, user, company).</summary>
    public class LoginApiModel : NotifyPropertyChanged<LoginApiModel>
    {
        /// <summary>
        /// Login, Senha and Area start empty. Id_Usuario and Token start null until the server
        /// fills them.
        /// </summary>
        private string _Login = "", _Senha = "", _Area = "", _Id_Usuario, _Token;
        private bool _PermanecerConectado;
        /// <summary>
        /// Nullable, so a request may name no module at all.
        /// </summary>
        private ModulosApiEnum? _Modulo;
        /// <summary>
        /// Empresa and DeviceInformation start null, so check them before reading their members.
        /// </summary>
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
}
