/*
 * Lists the user accounts returned by LoginService for the current Login data and closes with the
 * Id_Usuario of the tapped entry as its string result. LoginPage assigns Login before showing the
 * page and reads the chosen id from the returned value.
 */
using Valmelor_Authentication_Interfaces;
using JaldaTo;
using CyleRa.Components;
using CyleRa.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using CyleRa.Util;

namespace CyleRa.Pages
{
    public class LoginAdminPage : BaseContentPage<string>
    {
        readonly LoginService LoginService;

        LoginApiModel login = new LoginApiModel();
        /// <summary>
        /// Passed to LoginService.GetListaLogins. It must be set before the first initialisation,
        /// as LoginPage does, or the query receives an empty LoginApiModel.
        /// </summary>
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

        ObservableCollection<LoginApiModel> listaUsuariosRepresentantes = new ObservableCollection<LoginApiModel>();
        public ObservableCollection<LoginApiModel> ListaUsuariosRepresentantes
        {
            get => listaUsuariosRepresentantes;
            set
            {
                if (Equals(listaUsuariosRepresentantes, value))
                {
                    return;
                }

                listaUsuariosRepresentantes = value;
                OnPropertyChanged(nameof(ListaUsuariosRepresentantes));
            }
        }

        public LoginAdminPage(LoginService pLoginService, IServiceProvider pServiceProvider)
            : base(pServiceProvider)
        {
            LoginService = pLoginService;
        }

        protected override async Task OnInitAsync()
        {
            await BuscarListagemRepresentantes();
        }

        async Task BuscarListagemRepresentantes()
        {
            // Replaces the whole collection. The property setter raises the change that the
            // ListTyped binding picks up.
            ListaUsuariosRepresentantes = await LoginService.GetListaLogins(Login);
        }

        /// <summary>
        /// The id given to Close becomes the page's result. LoginPage turns a null result into an
        /// empty string and treats that as no selection.
        /// </summary>
        public async Task OnItemListTapped(string pIdUsuario)
        {
            await Close(pIdUsuario);
        }

        protected override void InitializeComponent()
        {
            Title = "Login";
            ToolbarItems.Clear();

            Content = new StackLayout()
                .AddChild(new Label() { Text = "Selecione um representante:", FontSize = 17, Padding = new Thickness(10, 10, 10, 0), })

                .AddChild(
                    new ListTyped<LoginApiModel>()
                        .BindItemsSource(this, c => c.ListaUsuariosRepresentantes)
                        .SetItemTemplate(async (LoginApiModel pRepresentante)
                            => new Frame()
                            {
                                Margin = 5,
                                Content = new Grid() { Children = { new Label() { Text = pRepresentante.Login, } } }
                                .SetTapCommand(() => OnItemListTapped(pRepresentante.Id_Usuario)),
                            })
                )
                ;
        }
    }
}
