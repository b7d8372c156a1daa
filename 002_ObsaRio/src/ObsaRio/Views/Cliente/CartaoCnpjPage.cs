/*
 * Shows the registration card for the CNPJ set on the page. OnInitAsync reduces Cnpj to digits,
 * fetches the card from the API, fills in a missing cnpj and looks up the app's city for
 * municipio/uf. InitializeComponent lays out one labelled row per card field and hides the empty
 * ones. Its button closes the page and returns Cartao to the caller. Cnpj is read in OnInitAsync,
 * so it has to be set before initialisation.
 */
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Valmelor_Api;
using TaldaNo.Enderecos;
using CyleRa.Components;
using CyleRa.Pages;
using CyleRa.DataBase;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Svg;

namespace ObsaRio.Views.Cliente
{
    /// <summary>
    /// The company's registration card ("Cartão CNPJ") as the Receita Federal gives it, fetched through the API
    /// (GET mobile/cliente/cartao-cnpj/{cnpj}). "Utilizar estes dados" returns it to the client entry,
    /// which copies it into the client (UpdateCliente) and keeps its CEP.
    /// </summary>
    public class CartaoCnpjPage : BaseContentPage<CartaoCnpjModel>
    {
        /// <summary>
        /// The digits-only CNPJ is appended directly to this path.
        /// </summary>
        public const string Endpoint = "mobile/cliente/cartao-cnpj/";

        private string _Cnpj = "";
        public string Cnpj
        {
            get => _Cnpj;
            set
            {
                // Change notification is raised only when the text actually differs, compared
                // ordinally.
                if (string.Equals(_Cnpj, value, StringComparison.Ordinal)) return;
                _Cnpj = value;
                OnPropertyChanged(nameof(Cnpj));
            }
        }

        private CartaoCnpjModel _Cartao = new CartaoCnpjModel();
        public CartaoCnpjModel Cartao
        {
            get => _Cartao;
            set
            {
                // CartaoCnpjModel defines no Equals of its own, so this is a reference comparison;
                // assigning a different card object always notifies.
                if (Equals(_Cartao, value)) return;
                _Cartao = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }

        public CartaoCnpjPage(IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
        }

        protected override async Task OnInitAsync()
        {
            string cnpj = CartaoCnpjModel.Digitos(Cnpj);
            var httpClient = await LibHttpApi.NewClient();
            // A null answer throws, and the message shows the CNPJ as the user typed it, not the
            // digits.
            Cartao = await httpClient.GetAsync<CartaoCnpjModel>(Endpoint + cnpj)
                ?? throw new ValmelorException("Nenhum cartão foi localizado para o CNPJ " + Cnpj + ".");

            // When the answer carries no cnpj, the queried digits are used, so UpdateCliente still
            // sets the client's Documento.
            if (string.IsNullOrEmpty(Cartao.cnpj))
                Cartao.cnpj = cnpj;

            Cartao.Id_Cidade = await BuscaCidade(Cartao.municipio, Cartao.uf);
        }

        private async Task<string> BuscaCidade(string pMunicipio, string pUf)
        {
            EstadoEnum? estado = CartaoCnpjModel.Estado(pUf);
            // A blank municipio or an unknown uf gives null, and UpdateCliente then leaves the
            // address's city as it was.
            if (string.IsNullOrWhiteSpace(pMunicipio) || estado == null)
                return null;

            string nome = CartaoCnpjModel.Normaliza(pMunicipio);
            // Every city of the state is loaded and matched in memory with Normaliza, so accents
            // and case do not matter. When names collide, the first one loaded wins.
            var cidades = await DBContextFactory.NewDBContext().Cidade
                .Where(c => c.Estado == estado.Value)
                .ToListAsync();

            return cidades.FirstOrDefault(c => CartaoCnpjModel.Normaliza(c.Nome) == nome)?.Id;
        }

        private async Task UtilizarDados()
        {
            await Close(Cartao);
        }

        /// <summary>
        /// A row whose value is blank is hidden, title included.
        /// </summary>
        private View Linha(string pTitulo, string pValor)
        {
            return new StackLayout
            {
                Spacing = 0,
                IsVisible = !string.IsNullOrWhiteSpace(pValor),
                Children =
                {
                    new Label { Text = pTitulo, TextColor = TemaStyle.PlaceholderColor }.SetFontSize(12),
                    new Label { Text = pValor }.SetFontSize(15),
                }
            };
        }

        /// <summary>
        /// The CNPJ and CEP are shown through display masks, while the other fields appear as the
        /// API sent them.
        /// </summary>
        protected override void InitializeComponent()
        {
            Title = "Cartão CNPJ";

            Content = new ScrollView
            {
                Content = new Frame
                {
                    Margin = 5,
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new Image
                            {
                                HeightRequest = 60,
                                Source = SvgImageSource.FromSvgResource("CyleRa.Assets.Images.receita_federal.svg", 200, 60, Color.Default)
                            },
                            new Label { Text = "Comprovante de Inscrição e de Situação Cadastral", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center }.SetFontSize(15),
                            Linha("CNPJ", Cartao.cnpj.ApplyMask("##.###.###/####-##")),
                            Linha("Data de abertura", Cartao.abertura),
                            Linha("Nome empresarial", Cartao.nome),
                            Linha("Título do estabelecimento (nome de fantasia)", Cartao.fantasia),
                            Linha("Porte", Cartao.porte),
                            Linha("Atividade econômica principal", string.Join(Environment.NewLine, (Cartao.atividade_principal ?? new List<CartaoCnpjAtividade>()).Select(a => $"{a.code} - {a.text}"))),
                            Linha("Natureza jurídica", Cartao.natureza_juridica),
                            Linha("Logradouro", Cartao.logradouro),
                            Linha("Número", Cartao.numero),
                            Linha("Complemento", Cartao.complemento),
                            Linha("CEP", Cartao.cep.ApplyMask("##.###-###")),
                            Linha("Bairro/Distrito", Cartao.bairro),
                            Linha("Município", Cartao.municipio),
                            Linha("UF", Cartao.uf),
                            Linha("Endereço eletrônico", Cartao.email),
                            Linha("Telefone", Cartao.telefone),
                            Linha("Situação cadastral", Cartao.situacao),
                            new Button { Text = "Utilizar estes dados", Margin = new Thickness(0, 10, 0, 0) }.SetTapCommand(UtilizarDados),
                        }
                    }
                }
            };
        }
    }
}
