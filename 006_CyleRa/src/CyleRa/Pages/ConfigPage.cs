/*
 * Builds a tabbed settings page with a "Geral" tab (API address, device name and e-mail, backup,
 * logoff), a "Limpeza" tab (cleanup toggles and button) and any extra tabs a subclass supplies
 * through GetNovasAbas. The views bind to the page's own properties, which OnInitAsync fills from
 * ConfigService. Tapping a read-only field opens another page, waits for it to close and then
 * re-reads the stored value, so the field shows what that page saved. The cleanup and backup
 * actions read the four toggle properties at the moment the button is pressed, so they always act
 * on the switches' current state.
 */
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using JaldaTo.Exceptions;
using TaldaNo.Configuracoes;
using CyleRa.Applications;
using CyleRa.Components;
using CyleRa.Configuration;
using CyleRa.Services;
using CyleRa.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Markup;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;
using static Xamarin.Forms.Button;
using Valmelor_Authentication_Interfaces;

namespace CyleRa.Pages
{
    public class ConfigPage : BaseTabbedPage
    {
        /// <summary>
        /// Resolved once in the constructor and used for the backup, database removal, migration
        /// and restart operations.
        /// </summary>
        protected readonly ApplicationService ApplicationService;
        protected readonly FileService FileService;

        /// <summary>
        /// Each setter compares with the current value first and raises OnPropertyChanged only on a
        /// real change, so re-reading an unchanged setting causes no binding update; strings use
        /// ordinal, case-sensitive comparison.
        /// </summary>
        public string UrlApi { get => urlApi; set { if (string.Equals(urlApi, value, StringComparison.Ordinal)) return; urlApi = value; OnPropertyChanged(); } }
        private string urlApi = "";

        public string NomeAparelho { get => nomeAparelho; set { if (string.Equals(nomeAparelho, value, StringComparison.Ordinal)) return; nomeAparelho = value; OnPropertyChanged(); } }
        private string nomeAparelho = "";

        public string EmailResponsavel { get => emailResponsavel; set { if (string.Equals(emailResponsavel, value, StringComparison.Ordinal)) return; emailResponsavel = value; OnPropertyChanged(); } }
        private string emailResponsavel = "";

        /// <summary>
        /// Toggle bound to the "Limpar Dados da Área" switch; ExecutaLimpeza acts on it only when a
        /// user is logged in.
        /// </summary>
        public bool bArea { get => limparArea; set { if (limparArea == value) return; limparArea = value; OnPropertyChanged(); } }
        private bool limparArea = false;

        public bool bApp { get => limparApp; set { if (limparApp == value) return; limparApp = value; OnPropertyChanged(); } }
        private bool limparApp = false;

        public bool bImagem { get => limparImagem; set { if (limparImagem == value) return; limparImagem = value; OnPropertyChanged(); } }
        private bool limparImagem = false;

        /// <summary>
        /// Defaults to true, matching the initial state of its switch, so a cleanup backs up the
        /// databases unless the user turns this off.
        /// </summary>
        public bool bBackup { get => fazerBackup; set { if (fazerBackup == value) return; fazerBackup = value; OnPropertyChanged(); } }
        private bool fazerBackup = true;

        /// <summary>
        /// Extra tabs keyed by title; InitializeComponent appends one ContentPage per entry after
        /// the two fixed tabs.
        /// </summary>
        protected Dictionary<string, View> NovasAbas = new Dictionary<string, View>();

        public ConfigPage(
            IServiceProvider pServiceProvider
        ) : base(pServiceProvider)
        {
            // GetRequiredService throws if the service is not registered, so the page cannot be
            // built without both services.
            ApplicationService = pServiceProvider.GetRequiredService<ApplicationService>();
            FileService = pServiceProvider.GetRequiredService<FileService>();
        }

        #region Métodos Privados
        protected async override Task OnInitAsync()
        {
            // Lets a subclass replace the extra-tab dictionary before the settings are loaded.
            NovasAbas = GetNovasAbas();
            // Reads the stored API address so the read-only entry on the general tab shows it.
            UrlApi = await ConfigService.Get<string>(Config.GERAL_URL_API);
            await GetDeviceInformation();
        }

        private async Task GetDeviceInformation()
        {
            // A missing record leaves both fields at their previous values, which start as empty
            // strings.
            DeviceInformationModel? deviceInformation = await ConfigService.Get<DeviceInformationModel>(Config.DEVICE_INFORMATION);
            if (deviceInformation != null)
            {
                NomeAparelho = deviceInformation.NomeAparelho;
                EmailResponsavel = deviceInformation.EmailResponsavel;
            }
        }

        /// <summary>
        /// The base version returns the dictionary unchanged, so the page has only the two fixed
        /// tabs unless a subclass overrides this.
        /// </summary>
        protected virtual Dictionary<string, View> GetNovasAbas() => NovasAbas;

        public async Task GoUrlApi()
        {
            UrlApiPage pageUrl = PageFactory.GetPage<UrlApiPage>();
            await pageUrl.Show();
            // The stored address is read only after the page closes, so any change made there is
            // picked up.
            await pageUrl.WaitClose();

            UrlApi = await ConfigService.Get<string>(Config.GERAL_URL_API);
        }

        public async Task GoDeviceInfoPage()
        {
            DeviceInfoPage deviceUrl = PageFactory.GetPage<DeviceInfoPage>();
            await deviceUrl.Show();
            await deviceUrl.WaitClose();

            // Reloads name and e-mail from the configuration, where DeviceInfoPage saves them on
            // confirm.
            await GetDeviceInformation();
        }

        public async Task Logoff()
        {
            await LoginService.Logoff();
            // After logging off, the whole application is restarted rather than only this page
            // being updated.
            await ApplicationService.RestartApplication();
        }

        public async Task ExecutaLimpeza()
        {
            // Nothing runs unless the user answers "Sim"; each selected part is then handled
            // independently, in the order images, area data, app data.
            if (await Alert.DisplayAlert("Atenção", "Todas as informações selecionadas serão removidas incluindo registros não enviados.\r\nDeseja continuar?", "Sim", "Não"))
            {
                // Image removal does not depend on login or on the backup toggle.
                if (this.bImagem)
                    await FileService.RemoveTodosArquivos();

                // When nobody is logged in the area data is skipped silently, though the app is
                // still closed at the end.
                if (this.bArea && await LoginService.IsLogged()) 
                {
                    // The backup is taken before the database is removed, so it holds the data
                    // being deleted.
                    if (this.bBackup)
                        await ApplicationService.BackupBancoArea();

                    await ApplicationService.RemoveDBArea();
                }

                if (this.bApp)
                {
                    if (this.bBackup)
                        await ApplicationService.BackupBancoApp();

                    // The configuration cache is cleared before the app database is dropped and
                    // recreated by MigrateDBApp, then refilled from the new database, so settings
                    // from the old database do not linger in memory.
                    ConfigService.ClearCache();

                    await ApplicationService.RemoveDBApp();
                    await ApplicationService.MigrateDBApp();

                    // Recarregar configurações
                    await ConfigService.CarregaPropriedadesCache();
                }

                await Alert.DisplayAlert("Atenção", "Limpeza concluida. Por favor reabra o aplicativo.", "OK");

                // Only area or app cleanup closes the app; an images-only cleanup leaves it
                // running.
                if (this.bApp || this.bArea)
                    FecharApp();
            }
        }

        public async Task SohBackup()
        {
            // With no stored login the operation stops with an exception before any prompt is
            // shown.
            if (await ConfigService.Get<LoginApiModel>(Config.AUTHENTICACAO_LOGIN) is null)
                throw new ValmelorException("Nenhum usuário logado!");

            if (await Alert.DisplayAlert("Atenção", "Deseja continuar com a operação de Backup?", "Sim", "Não"))
            {
                // Backs up both the area and the app database, with no per-database toggle.
                await ApplicationService.BackupBancoArea();
                await ApplicationService.BackupBancoApp();

                await Alert.DisplayAlert("Atenção", "Backup Concluido!", "OK");
            }
        }

        private void FecharApp()
        {
            // The shutdown is queued on the main thread: on Android the process is killed, on iOS
            // the current thread is aborted, and other platforms do nothing.
            DeviceUtil.BeginInvokeOnMainThread(async () =>
            {
                if (Device.RuntimePlatform == "Android")
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                else if (Device.RuntimePlatform == "iOS")
                    System.Threading.Thread.CurrentThread.Abort();
            });
        }
        #endregion

        #region View
        /// <summary>
        /// Clearing Children first means a repeat call rebuilds the tabs instead of adding
        /// duplicates.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = "Configurações";
            Children.Clear();
            Children.Add(new ContentPage() { Title = "Geral", IconImageSource = new IconImageSource(MaterialIconsEnum.settings), Content = TabItemGeral });
            Children.Add(new ContentPage() { Title = "Limpeza", IconImageSource = new IconImageSource(MaterialIconsEnum.cleaning_services), Content = TabItemLimpeza });
            NovasAbas.ForEach(aba => Children.Add(new ContentPage() { Title = aba.Key, Content = aba.Value }));
        }

        /// <summary>
        /// Expression-bodied, so every access builds a new view tree; InitializeComponent reads it
        /// once per call.
        /// </summary>
        private View TabItemGeral => new Frame
        {
            Content = new StackLayout()
            {
                Children =
                {
                    new ContentView
                    {
                        // Read-only and input-transparent, so taps pass through the entry to the
                        // surrounding ContentView, whose tap command opens the editing page.
                        Content = new Entry()
                        {
                            Placeholder = "Endereço da API:",
                            IsReadOnly = true,
                            InputTransparent = true
                        }
                        .Bind(this, c => c.UrlApi)
                    }.SetTapCommand(GoUrlApi),

                    new Button()
                    {
                        Text = "Enviar backup do Banco de Dados",
                    }.SetTapCommand(SohBackup),

                    new ReloadView().Bind(this, c => c.NomeAparelho, BindingMode.Default, ReloadView.ReloadProperty)
                        .SetContent(() =>
                        new ContentView
                        {
                            Content = new Entry()
                            {
                                Placeholder = "Nome do aparelho:",
                                IsReadOnly = true,
                                InputTransparent = true
                            }
                            .Bind(this, c => c.NomeAparelho)
                        }.SetTapCommand(GoDeviceInfoPage)
                        ),

                    new ReloadView().Bind(this, c => c.EmailResponsavel, BindingMode.Default, ReloadView.ReloadProperty)
                        .SetContent(() =>
                        new ContentView
                        {
                            Content = new Entry()
                            {
                                Placeholder = "E-mail responsável:",
                                IsReadOnly = true,
                                InputTransparent = true
                            }
                            .Bind(this, c => c.EmailResponsavel)
                        }.SetTapCommand(GoDeviceInfoPage)
                        ),

                    new Button()
                    {
                        Text = "Sair",
                        ImageSource = new IconImageSource(MaterialIconsEnum.logout),
                    }.SetTapCommand(Logoff)
                }
            }
        };

        /// <summary>
        /// Also rebuilt on each access; the switches bind two-way through each property's default
        /// binding mode.
        /// </summary>
        private View TabItemLimpeza => new Frame
        {
            Content = new StackLayout()
            {
                Children =
                {
                    new Grid
                    {
                        // The star column lets the labels take the remaining width and the Auto
                        // column sizes to the switches.
                        ColumnDefinitions = Columns.Define(new GridLength(100, GridUnitType.Star), Auto),
                        Children =
                        {
                            new Label()
                            {
                                // Initial IsToggled values match the field defaults (false, false,
                                // false, true), so the switches and properties agree before any
                                // binding update.
                                Text = "Limpar Dados da Área",
                                VerticalTextAlignment = TextAlignment.Center
                            }.Column(0).Row(0)
                            .SetFontSize(17),
                            new Switch()
                            {
                                IsToggled = false,
                            }.Column(1).Row(0)
                            .Bind(this, c => c.bArea, BindingMode.Default, Switch.IsToggledProperty),

                            new Label()
                            {
                                Text = "Limpar Configurações",
                                VerticalTextAlignment = TextAlignment.Center
                            }.Column(0).Row(1)
                            .SetFontSize(17),
                            new Switch()
                            {
                                IsToggled = false,
                            }.Column(1).Row(1)
                            .Bind(this, c => c.bApp, BindingMode.Default, Switch.IsToggledProperty),

                            new Label()
                            {
                                Text = "Limpar Imagens",
                                VerticalTextAlignment = TextAlignment.Center
                            }.Column(0).Row(2)
                            .SetFontSize(17),
                            new Switch()
                            {
                                IsToggled = false,
                            }.Column(1).Row(2)
                            .Bind(this, c => c.bImagem, BindingMode.Default, Switch.IsToggledProperty),

                            new Button()
                            {
                                Text = "Remover as informações",
                                Margin = new Thickness(10, 5, 10, 10)
                            }.SetTapCommand(ExecutaLimpeza, true).Row(3)
                            .ColumnSpan(2),

                            new Label()
                            {
                                Text = "Fazer backup das bases",
                                VerticalTextAlignment = TextAlignment.Center
                            }.Column(0).Row(4)
                            .SetFontSize(17),
                            new Switch()
                            {
                                IsToggled = true,
                            }.Column(1).Row(4)
                            .Bind(this, c => c.bBackup, BindingMode.Default, Switch.IsToggledProperty)
                        }
                    }
                }
            }
        };
        #endregion
    }
}
