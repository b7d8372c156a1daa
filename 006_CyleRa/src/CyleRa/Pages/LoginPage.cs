/*
 * Builds a login form whose fields bind to the Login model: user name, a password entry with a
 * show/hide toggle, and a work area picker filled from LoginService. Acessar calls Logar. For the
 * user name ADMIN, Logar first opens LoginAdminPage to choose the account id. It then calls
 * LoginService.Logar behind a loading screen and closes the page with false. The toolbar opens
 * ConfigPage, and the form is rebuilt once that page closes.
 */
using Valmelor_Authentication_Interfaces;
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.UI;
using CyleRa.Components;
using CyleRa.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Pages
{
    public class LoginPage : BaseContentPage
    {
        readonly LoginService LoginService;

        LoginApiModel login = new LoginApiModel();
        public LoginApiModel Login
        {
            get => login;
            set
            {
                if (Equals(login, value))
                {
                    return;
                }

                login = value;
                OnPropertyChanged(nameof(Login));
            }
        }

        bool passwordVisivel;

        public bool PasswordVisivel
        {
            get => passwordVisivel;

            set
            {
                if (passwordVisivel == value)
                {
                    return;
                }

                passwordVisivel = value;
                OnPropertyChanged(nameof(PasswordVisivel));
            }
        }

        public LoginPage(LoginService pLoginService, IServiceProvider pServiceProvider)
            : base(pServiceProvider)
        {
            LoginService = pLoginService;
        }

        protected async Task<ObservableCollection<AreaApiModel>> BuscarAreas()
        {
            ObservableCollection<AreaApiModel> ret = await LoginService.BuscarAreasApi();

            // With exactly one area returned, it is selected for the user. For example, a single
            // area A sets Login.Area to A, while two or more areas leave the choice to the picker.
            if (ret.Count == 1)
            {
                Login.Area = ret[0].Area;
            }

            return ret;
        }


        Entry GetComponenteSenha()
        {
            return new Entry() { Placeholder = "Senha" }
                .Bind(this, c => c.Login.Senha)
                .Bind(this, c => c.PasswordVisivel, p => !p, null, Entry.IsPasswordProperty)
                ;
        }

        View GetComponenteVerSenha()
        {
            return new IconButton(MaterialIconsEnum.visibility)
                .Bind(this, c => c.PasswordVisivel, p => p ? MaterialIconsEnum.visibility_off : MaterialIconsEnum.visibility, null, Button.TextProperty)
                .SetTapCommand(async () => PasswordVisivel = !PasswordVisivel);
        }

        protected async Task Logar()
        {
            string loginUsuario = "";
            // The comparison is case-insensitive, so "admin" or "Admin" also opens the account
            // selection.
            if (Login.Login.ToUpper() == "ADMIN")
            {
                loginUsuario = await GoLoginAdminPage();
                if (!loginUsuario.IsEmpty())
                {
                    Login.Id_Usuario = loginUsuario;
                }
                else
                {
                    // Thrown before the loading screen is taken, so cancelling the selection never
                    // calls LoginService.Logar.
                    throw new ValmelorException("Nenhum usuário selecionado!");
                }
            }

            // await using disposes the loading screen when the method ends, including when
            // LoginService.Logar throws.
            await using ILoadingScreen loadingScreen = await AppUi.TravarTela();

            await LoginService.Logar(Login);
            await Close(false);
        }

        public async Task GoConfigPage()
        {
            ConfigPage popup = PageFactory.GetPage<ConfigPage>();

            await popup.Show(TipoAberturaEnum.Normal);
            await popup.WaitClose();

            // Rebuilds the UI because settings changed in ConfigPage may alter what the form shows
            // or loads.
            ReloadComponents();
        }

        public async Task<string> GoLoginAdminPage()
        {
            LoginAdminPage popup = PageFactory.GetPage<LoginAdminPage>();
            popup.Login = Login;
            await popup.Show(TipoAberturaEnum.Normal);

            // A null result from the popup becomes an empty string, which Logar treats as no user
            // selected.
            return await popup.WaitReturn() ?? "";
        }

        protected override void InitializeComponent()
        {
            Title = "Login";
            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem().Icon(MaterialIconsEnum.settings).SetTapCommand(GoConfigPage));

            Frame editarLogin = new Frame()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 20,
                Content = new StackLayout()
                .AddChild(
                    new Entry() { Placeholder = "Usuário" }
                    .Bind(this, c => c.Login.Login))
                .AddChild(
                    new InputGroup(
                        () => GetComponenteSenha(),
                        GetComponenteVerSenha
                    )
                )
                .AddChild(new PickerTyped<AreaApiModel>() { Title = "Área de Trabalho / Filial" }
                    .SetItemsSource(BuscarAreas)
                    .SetItemDysplay((AreaApiModel i) => i.Descricao)
                    .BindItemKey(i => i.Area, this, c => c.Login.Area, BindingMode.TwoWay)
                )
                .AddChild(new Button() { Text = "Acessar" }.SetTapCommand(Logar))
            };

            Content = editarLogin;
        }
    }
}
