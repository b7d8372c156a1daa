/*
 * Shows a product's internal code and description in two label rows. Each label is bound to a path
 * under the Produto property. OnInitAsync loads nothing, so the labels show whatever Produto
 * holds.
 */
using TaldaNo.Produtos;
using CyleRa.Components;
using CyleRa.Entidades;
using CyleRa.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObsaRio.Views.Produto
{
    public class ProdutoDetailPage : BaseContentPage
    {
        private readonly ProdutoService ProdutoService;

        /// <summary>
        /// It starts as an empty model so the bound paths such as Produto.Descricao have an object
        /// to read before any product is assigned.
        /// </summary>
        private ProdutoModel _produto = new ProdutoModel();
        public ProdutoModel Produto
        {
            get => _produto;
            set
            {
                // Assigning the same object again raises no notification, so the labels are not
                // refreshed.
                if (Equals(_produto, value))
                    return;

                _produto = value;
                OnPropertyChanged();
            }
        }

        public ProdutoDetailPage(ProdutoService pProdutoService, IServiceProvider pServiceProvider
            ) : base(pServiceProvider)
        {
            ProdutoService = pProdutoService;
        }

        protected override async Task OnInitAsync()
        {
        }

        protected override void InitializeComponent()
        {
            Title = "Produto";
            var stack = new StackLayout();
            stack.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "Id"
                    },
                    new Label()
                        .Bind(this, (c)=>c.Produto.CodigoInterno)
                }
            });
            stack.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "Decrição"
                    },
                    new Label()
                        .Bind(this, (c)=>c.Produto.Descricao)
                }
            });
            Content = stack;
        }
    }
}
