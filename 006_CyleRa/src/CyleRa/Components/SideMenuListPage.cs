/*
 * Builds the side menu page: a header with the logged-in user's background image, round photo,
 * company name and editable name, then the menu item list, then the app update controls and
 * version label. OnInitAsync loads the user and subscribes to its PropertyChanged, so every change
 * made from the header is saved in the background. It also reads the version data, starts the
 * version check and applies the theme colours. Tapping a menu item moves the highlight to it and
 * opens its page as root, or finishes the app. Image file names kept on the user are turned into
 * streams from "Fotos/usuario", with bundled images used when there is no file.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Collections.ObjectModel;
using CyleRa.Pages;
using TaldaNo.Pessoas;
using CyleRa.Applications;
using CyleRa.Entidades;
using System.ComponentModel;
using CyleRa.Services;
using CyleRa.Util;
using Xamarin.CommunityToolkit.Markup;
using System.IO;
using CyleRa.Services.Sincronizacao;
using Xamarin.CommunityToolkit.Extensions;
using JaldaTo;


using Xamarin.CommunityToolkit.Markup;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace CyleRa.Components
{
    public class SideMenuListPage : BaseContentPage
    {
        private readonly ApplicationService ApplicationService;
        private readonly UsuarioService UsuarioService;
        private ImagemService ImagemService;
        private FileService FileService;
        private UsuarioModel _Usuario = new UsuarioModel();
        /// <summary>
        /// The equality check skips both the assignment and the change notification when the same
        /// user object is set again.
        /// </summary>
        public UsuarioModel Usuario { get => _Usuario; set { if (object.Equals(_Usuario, value)) return; _Usuario = value; OnPropertyChanged(); } }
        public AtualizadorService AtualizadorService => ApplicationService.AtualizadorService;

        private ObservableCollection<SideMenuItem> _MenuItens;

        public ObservableCollection<SideMenuItem> MenuItens
        {
            get => _MenuItens;
            set
            {
                if (object.Equals(_MenuItens, value)) return;
                _MenuItens = value; OnPropertyChanged();
            }
        }

        /// <summary>
        /// The item that is currently highlighted. It is null until the first tap. ItemSelecionado
        /// restores this item's colours before it highlights the next one.
        /// </summary>
        private SideMenuItem ItemSelected;

        /// <summary>O menu fica aberto o tempo todo: salvar e carregar o usuario nao mostram o carregando.</summary>
        private bool SemLoadSalvar;
        private bool SemLoadCarregar;

        /// <summary>
        /// These hold placeholder colours until AplicaTema copies the real ones from TemaStyle.
        /// </summary>
        private Color corPrimaria = Color.Black;
        private Color corSecundaria = Color.Black;
        private Color corItemSelecionado = Color.Transparent;

        private string _VersaoAtual = "";

        public string VersaoAtual
        {
            get => _VersaoAtual;
            set
            {
                if (string.Equals(_VersaoAtual, value)) return;
                _VersaoAtual = value; OnPropertyChanged();
            }
        }
        private string _VersionCode = "";

        public string VersionCode
        {
            get => _VersionCode;
            set
            {
                if (string.Equals(_VersionCode, value)) return;
                _VersionCode = value; OnPropertyChanged();
            }
        }

        public SideMenuListPage(ApplicationService pApplicationService,
                                ISideMenuList pSideMenuList,
                                UsuarioService pUsuarioService,
                                FileService pFileService,
                                ImagemService pImagemService,
                                IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
            ApplicationService = pApplicationService;
            UsuarioService = pUsuarioService;
            FileService = pFileService;
            ImagemService = pImagemService;
            Title = "Side Menu";
            IconImageSource = new IconImageSource(MaterialIconsEnum.menu);
            SemLoadInicializacao = true;
            // The ObservableCollection is filled with a copy of the list when the page is built.
            // Later changes to the source list do not reach the menu.
            MenuItens = new ObservableCollection<SideMenuItem>(pSideMenuList.GetListMenus());
        }

        protected override async Task OnInitAsync()
        {
            // The no-loading flags are set before the first await, so loading the user and version
            // data runs without the loading indicator.
            SemLoadInicializacao = true;
            SemLoadSalvar = true;
            SemLoadCarregar = true;
            Usuario = await UsuarioService.GetUsuarioLogado();
            // The handler goes on the user object just returned. OnPopRequestedAsync removes it,
            // so after that the object no longer triggers saves.
            Usuario.PropertyChanged += RegistraAlteracaoUsuarioEvent;
            VersaoAtual = await AtualizadorService.VersaoApkAtual();
            VersionCode = (await AtualizadorService.BuildVersionAtual()).ToString();
            // This is called without await. The update buttons become visible through their
            // bindings to NovaVersaoDisponivel and DownloadPendente.
            ApplicationService.AtualizadorService.VerificarVersao();
            // The theme is applied again only when the notification names TemaStyle itself, not on
            // changes to any other property.
            TemaStyle.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TemaStyle)) this.AplicaTema(); };
            this.AplicaTema();
        }


        /// <summary>
        /// Every item is reset to the unselected colours, including ItemSelected. After a theme
        /// change nothing looks selected until the next tap.
        /// </summary>
        private void AplicaTema()
        {
            this.corPrimaria = TemaStyle.SideMenuTextColor;
            this.corSecundaria = TemaStyle.SideMenuSelectedTextColor;
            this.corItemSelecionado = TemaStyle.SideMenuBackgroundSelectedColor;
            foreach (var item in MenuItens)
            {
                item.TextColor = corPrimaria;
                item.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Returning true lets the pop continue once the save handler has been removed.
        /// </summary>
        protected override async Task<bool> OnPopRequestedAsync()
        {
            Usuario.PropertyChanged -= RegistraAlteracaoUsuarioEvent;
            return true;
        }

        /// <summary>
        /// Any property change saves the whole user without waiting for the result. Editing the
        /// name, photo or background image each leads to one InsertOrUpdate call.
        /// </summary>
        private void RegistraAlteracaoUsuarioEvent(object sender, PropertyChangedEventArgs e)
        {
            TaskUtil.RunNoWait(async () =>
            {
                await UsuarioService.InsertOrUpdate(Usuario);
            }
            );
        }

        private async Task EditarNome()
        {
            // The prompt starts with the current name, or the login when the name is null. A
            // cancelled prompt (null) or an empty answer leaves the name unchanged.
            var novoValor = await Alert.DisplayPromptAsync("Seu nome", "Informe o nome desejado:", "Confirmar", "Cancelar", "Nome do usuário", -1, null, Usuario.Nome ?? Usuario.Login);
            if (!string.IsNullOrEmpty(novoValor))
                Usuario.Nome = novoValor;
        }

        private async Task AlteraImagemFundoUsuario()
        {
            try
            {
                var streamImagem = await ImagemService.SelectImage();
                if (streamImagem != null)
                {
                    // The crop uses a 100:50 ratio, which is 2:1 and fits the wide header image
                    // that spans both columns.
                    var streamRetorno = await ImagemService.CropImage(streamImagem, CropShapeType.Rectangle,
                                                                        "Imagem de Fundo",
                                                                        aspectRatioX: 100,
                                                                        aspectRatioY: 50);
                    // The cropped image is saved under a new GUID name. Setting ImagemPlanoFundo
                    // triggers the save handler and refreshes the bound header image.
                    Usuario.ImagemPlanoFundo = await FileService.SalvarArquivo(streamRetorno, Guid.NewGuid().ToString(), "Fotos/usuario", false);
                }
            }
            catch (ImagemService.DropSelectedException)
            {
                // Clearing the name to "" makes GetImagemFundo return the bundled default
                // background.
                Usuario.ImagemPlanoFundo = "";
            }
            catch (Exception e)
            {
                await Error.HandleException(e);
            }
        }



        private async Task AlteraFotoUsuario()
        {
            try
            {
                var streamImagem = await ImagemService.SelectImage();
                if (streamImagem != null)
                {
                    // The crop is 1:1 so the photo fills the 100x100 image, which is clipped to a
                    // circle of radius 50.
                    streamImagem = await ImagemService.CropImage(streamImagem, CropShapeType.Rectangle,
                                                                        "Foto do usuário",
                                                                        aspectRatioX: 1,
                                                                        aspectRatioY: 1);
                    Usuario.FotoUsuario = await FileService.SalvarArquivo(streamImagem, Guid.NewGuid().ToString(), "Fotos/usuario", false);
                }
            }
            catch (ImagemService.DropSelectedException)
            {
                // An empty name makes GetFotoUsuario return the bundled square default photo.
                Usuario.FotoUsuario = "";
            }
            catch (Exception e)
            {
                await Error.HandleException(e);
            }
        }


        public Stream GetFotoUsuario(string pFotoUsuario)
        {
            // The default resource is used both when the name is empty and when GetFile returns
            // null, for example when the file is missing.
            var stream = !string.IsNullOrEmpty(pFotoUsuario) ? FileService.GetFile(pFotoUsuario, "Fotos/usuario") : null;
            return stream ?? FileService.GetResourceFile("CyleRa.Assets.Images.usuario_quadrado.jpg");
        }

        public Stream GetImagemFundo(string pImagemFundo)
        {
            var stream = !string.IsNullOrEmpty(pImagemFundo) ? FileService.GetFile(pImagemFundo, "Fotos/usuario") : null;
            return stream ?? FileService.GetResourceFile("CyleRa.Assets.Images.fundo_azul.jpg");
        }

        /// <summary>
        /// An item marked FinalizarApp ends the app without being highlighted. An item with no Page
        /// is only highlighted.
        /// </summary>
        async Task ItemSelecionado(SideMenuItem pItem)
        {
            if (pItem.FinalizarApp)
                Sair();
            else
            {
                if (this.ItemSelected != null)
                {
                    ItemSelected.TextColor = corPrimaria;
                    ItemSelected.BackgroundColor = Color.Transparent;
                }
                ItemSelected = pItem;
                pItem.TextColor = corSecundaria;
                pItem.BackgroundColor = this.corItemSelecionado;
                if (pItem.Page != null)
                {
                    var page = this.PageFactory.GetPage(pItem.Page);
                    // Parameter is used only by WebViewPage, where it becomes the URI. The item's
                    // title is shown as the page title.
                    if (!string.IsNullOrEmpty(pItem.Parameter))
                        if (page is WebViewPage webPage)
                        {
                            webPage.URI = pItem.Parameter;
                            webPage.Title = pItem.Title;
                        }

                    await page.Show(TipoAberturaEnum.Root);
                }
            }
        }

        protected void Sair()
        {
            DeviceUtil.FinalizarAplicativo();
        }

        private async Task AtualizarClick()
        {
            await ApplicationService.AtualizadorService.Atualizar();
        }

        private async Task BaixarAtualizacaoClick()
        {
            await ApplicationService.AtualizadorService.VerificarAtualizacao();
        }

        /// <summary>
        /// The photo and the name sit over the background image in the same row. The name label
        /// shows the login when Nome is empty. The footer label is bound to VersaoAtual, but its
        /// text is built from both VersaoAtual and VersionCode as they are at that moment, for
        /// example "v1.2 - 34".
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Content = new StackLayout
            {
                Children =
                {
                    new Grid
                    {
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star ) },
                            new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star ) }
                        },
                        Children =
                        {
                            new Image
                            {
                                Aspect = Aspect.AspectFill,
                                HeightRequest = 150
                            }
                            .BindImageSource(this, (c) => c.Usuario.ImagemPlanoFundo, (pFoto) => GetImagemFundo(pFoto))
                            .Row(0).Column(0).ColumnSpan(2)
                            .SetTapCommand(async () => await AlteraImagemFundoUsuario()),


                            new  Image
                            {
                                WidthRequest = 100,
                                HeightRequest = 100,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Clip = new EllipseGeometry
                                {
                                    RadiusX = 50,
                                    RadiusY = 50,
                                    Center = new Point(50, 50)
                                }
                            }
                            .BindImageSource(this, (c) => c.Usuario.FotoUsuario, (pFoto) => GetFotoUsuario(pFoto))
                            .Row(0).Column(0)
                            .SetTapCommand(async () => await this.AlteraFotoUsuario()),

                            new  Label
                            {
                                HorizontalOptions = LayoutOptions.End,
                                TextColor = Color.White,
                                FontAttributes = FontAttributes.Bold,
                                Padding = 10
                            }
                            .Bind(this, (c) => c.Usuario.LoginModel.Empresa.Nome)
                            .Row(0).Column(1),


                            new  Label
                            {
                                Padding = 10,
                                TextColor = Color.White,
                                FontSize = 20,
                                FontFamily = "Verdana",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            }
                            .SetShadowEffect(Color.Black, CornerRadius: 10)
                            .Bind(this, (c) => c.Usuario.Nome, (pNome) => pNome.OrValue(Usuario.Login))
                            .SetTapCommand(async () => { await EditarNome(); })
                            .Row(0).Column(1)
                        }
                    },

                    new StackLayout
                    {
                        Padding = new Thickness(10, 5, 10, 5),
                        Children =
                        {

                            new ListTyped<SideMenuItem>(ListViewCachingStrategy.RetainElement)
                            .BindItemsSource(this, (c) => c.MenuItens)
                            .SetItemTemplate(async (pItem) =>
                            {
                                FlexLayout item = new FlexLayout
                                {
                                    JustifyContent = FlexJustify.Start,
                                    BackgroundColor = Color.Violet,
                                    Padding = 10
                                };

                                if (pItem.Icon != null)
                                    item.Children.Add(new Label { }.Icon(pItem.Icon)
                                                                  .Bind(pItem, (c) => c.TextColor, BindingMode.Default, Label.TextColorProperty)
                                                                  .SetFontSize(22)
                                                                  .FlexSize(.15, true));

                                item.Children.Add(new Label
                                {
                                    LineBreakMode = LineBreakMode.WordWrap,
                                    MaxLines = 2
                                }
                                .Bind(pItem, (c) => c.Text)
                                .Bind(pItem, (c) => c.TextColor, BindingMode.Default, Label.TextColorProperty)
                                .SetFontSize(17)
                                .FlexSize(.75, true));


                                item.Bind(pItem, (c) => c.BackgroundColor, BindingMode.Default, FlexLayout.BackgroundColorProperty);

                                item.SetTapCommand(() => this.ItemSelecionado(pItem));
                                return item;
                            })


                        }
                    },


                    new StackLayout
                    {
                        Padding = new Thickness(10, 5, 10, 5),
                        Children =
                        {
                            new Grid
                            {
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = GridLength.Auto }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star ) },
                                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star ) }
                                },
                                Children =
                                {
                                    new Label().Bind(AtualizadorService.ProgressoDownload, (StatusProgresso s) => s.MensagemProgresso).SetFontSize(14).Row(0).Column(0),
                                    new ProgressBar { ProgressColor = Color.LightGreen, Progress = AtualizadorService.ProgressoDownload.Percentual}.
                                            BindProgress(AtualizadorService.ProgressoDownload, (StatusProgresso s) => s.Percentual).
                                            Bind(AtualizadorService, (AtualizadorService c) => c.BaixandoApk, BindingMode.Default, VisualElement.IsVisibleProperty).
                                            Row(0).Column(1)
                                }
                            },

                            new Button
                            {
                                Text = "Atualizar Aplicativo"
                            }.SetTapCommand(AtualizarClick).Bind(AtualizadorService, (AtualizadorService c) => c.NovaVersaoDisponivel, BindingMode.Default, VisualElement.IsVisibleProperty) ,

                            new Button
                            {
                                Text = "Baixar Atualização"
                            }.SetTapCommand(BaixarAtualizacaoClick).Bind(AtualizadorService, (AtualizadorService c) => c.DownloadPendente, BindingMode.Default, VisualElement.IsVisibleProperty) ,

                            new  Label
                          {
                              HorizontalTextAlignment = TextAlignment.Start,
                              HorizontalOptions = LayoutOptions.Start,
                              FontAttributes = FontAttributes.Bold
                          }.Bind(this, (t) => t.VersaoAtual, (v) => $"v{VersaoAtual} - {VersionCode}").SetFontSize(10)

                        }
                    }

                }
            }.BindSetDynamicResource(StackLayout.BackgroundColorProperty, "SideMenuBackgroundColor");
        }
    }




}
