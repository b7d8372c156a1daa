/*
 * Holds a device's registration data, with every setter going through SetProperty. The device name
 * and the responsible person's e-mail start empty. The device id and the free-form info start
 * null, so code that reads IdAparelho or InfosDiversas must allow for null. The module starts as
 * Mobile.
 */
using JaldaTo.Reflection;

namespace Valmelor_Authentication_Interfaces
{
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
