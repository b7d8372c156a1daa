/*
 * Lets the user set a device name and the e-mail of the person responsible for the device. On open
 * it loads the saved record from ConfigService. If either field is empty, it asks the API for the
 * record stored for this device's unique ID. Confirmar requires both fields, sends them to
 * DeviceInfoService, saves them to the configuration, registers the API access and closes the
 * page. ConfigPage reads the saved record after this page closes.
 */
using Microsoft.Extensions.DependencyInjection;
using Valmelor_Authentication_Interfaces;
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.HttpClients;
using JaldaTo.Utils.LibHttps.Overrides;
using TaldaNo.Configuracoes;
using CyleRa.Components;
using CyleRa.Configuration;
using CyleRa.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Pages
{
    public class DeviceInfoPage : BaseContentPage
    {
        #region Private Attributes
        private readonly DeviceInfoService DeviceInfoService;
        private DeviceInformationModel _deviceInformationModel;
        #endregion

        #region Accesors
        public DeviceInformationModel deviceInformationModel
        {
            get => _deviceInformationModel;
            set
            {
                // Uses object.Equals, so assigning the same instance raises no notification.
                if (Equals(_deviceInformationModel, value))
                    return;
                _deviceInformationModel = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Constructors


        public DeviceInfoPage(
            DeviceInfoService DeviceInfoService,
            IServiceProvider ServiceProvider) : base(ServiceProvider)
        {
            this.DeviceInfoService = DeviceInfoService;
            // Starts with an empty model so the bindings and the checks in OnInitAsync have an
            // object before anything is loaded.
            this._deviceInformationModel = new DeviceInformationModel();
        }
        #endregion

        #region Private Voids
        protected override async Task OnInitAsync()
        {
            // A missing stored record is replaced by a new empty model, so the property is never
            // null here.
            this.deviceInformationModel = (await ConfigService.Get<DeviceInformationModel>(Config.DEVICE_INFORMATION))
                ?? new DeviceInformationModel();

            if (deviceInformationModel.EmailResponsavel.IsEmpty() 
                    || deviceInformationModel.NomeAparelho.IsEmpty())
            {
                // The API is queried only when a saved field is empty; a complete saved record is
                // used as is.
                await BuscarRegistroTabela();
            }
        }

        private async Task Confirmar()
        {
            if (deviceInformationModel.NomeAparelho.IsEmpty()
                   || deviceInformationModel.EmailResponsavel.IsEmpty())
            {
                // Nothing is sent or saved unless both fields are filled.
                throw new ValmelorException("Necessário preencher todos os campos para prosseguir.");
            }

            // Steps run in order and any exception stops the rest, so a failed update leaves the
            // configuration unchanged and the page open.
            await DeviceInfoService.AtualizaDadosAparelho(deviceInformationModel);
            await ConfigService.Set(Config.DEVICE_INFORMATION, deviceInformationModel);
            await DeviceInfoService.AtualizarRegistroAcessoApi(deviceInformationModel);
            await Close();
        }

        private async Task BuscarRegistroTabela()
        {
            LibHttpClient httpApi = await LibHttpApi.NewClient();
            var specificPlatform = ServiceProvider.GetRequiredService<ISpecificPlatform>();

            // The query sends this device's unique ID and the module value from ModulosApiEnum.
            var buscarApi = await httpApi.GetAsync<DeviceInformationModel>(
                $"login/BuscarAparelhoPeloID?pIdAparelho={specificPlatform.GetUniqueID()}" +
                $"&pModulo={ModulosApiEnum.valmelorAdministrativo}");

            // Values are copied into the existing model rather than replacing it; an empty
            // response leaves the fields as they were.
            if(!buscarApi.IsEmpty())
            {
                deviceInformationModel.NomeAparelho = buscarApi.NomeAparelho;
                deviceInformationModel.EmailResponsavel = buscarApi.EmailResponsavel;
            }
        }
        #endregion

        #region View
        /// <summary>
        /// Entries bind to nested paths on deviceInformationModel, so typing writes straight into
        /// the model that Confirmar checks and saves.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = "Informações do Dispositivo";
            ToolbarItems.Clear();
            Content = new Frame
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 20,
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Children = {
                            new Label()
                            {
                                Text = "Informe os dados abaixo para ajudar a identificar este dispositivo:"
                            },
                            new Entry()
                            {
                                Placeholder = "Informe seu nome completo",
                            }
                            .Bind(this, c => c.deviceInformationModel.NomeAparelho),

                            new Entry()
                            {
                                Placeholder = "E-mail do responsável por este dispositivo",
                            }
                            .Bind(this, c => c.deviceInformationModel.EmailResponsavel),

                            new Button
                            {
                                Text = "Confirmar"
                            }.SetTapCommand(Confirmar, true)
                        }
                    }
                }
            };
        }
        #endregion
    }
}
