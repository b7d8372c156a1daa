/*
 * Shows a list of image streams in a 500 by 500 carousel popup. The popup closes on a background
 * tap or the back button. SelectedImage follows the carousel's current item. Carrega supplies the
 * list and rejects an empty one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using JaldaTo;
using JaldaTo.Exceptions;
using CyleRa.Components;

namespace CyleRa.Pages
{
    public class ZoomPopup : BasePopupPage
    {
        List<Stream> imagens = new List<Stream>();
        public List<Stream> Imagens
        {
            get => imagens;
            private set
            {
                if (Equals(imagens, value))
                {
                    return;
                }

                imagens = value;
                OnPropertyChanged(nameof(Imagens));
            }
        }

        /// <summary>
        /// Starts as Stream.Null rather than null, so readers get a stream even before the carousel
        /// reports a current item.
        /// </summary>
        Stream selectedImage = Stream.Null;

        public Stream SelectedImage
        {
            get => selectedImage;
            set
            {
                if (Equals(selectedImage, value))
                {
                    return;
                }

                selectedImage = value;
                OnPropertyChanged(nameof(SelectedImage));
            }
        }

        public ZoomPopup(IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
        }

        public async Task Carrega(List<Stream> pFuncImagens)
        {
            // The list is assigned before the check, so an empty list is still stored on the page
            // when the exception is thrown.
            Imagens = pFuncImagens;

            if (Imagens.Count() == 0)
                throw new ValmelorException("Nenhuma imagem encontrada!");
        }

        protected override void InitializeComponent()
        {
            CloseWhenBackgroundIsClicked = true;
            CloseWhenBackButtonPressed = true;

            Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                }
                .AddChild(new CarouselView()
                {
                    WidthRequest = 500,
                    HeightRequest = 500,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var imagem = new Image();
                        return imagem.BindBindingContextChangedEvent(async e => imagem.SetImageSource(imagem.BindingContext as Stream));
                    }),
                }.Bind(this, c => c.Imagens)
                .OnCurrentItemChanged(async (Xamarin.Forms.CurrentItemChangedEventArgs e) =>
                {
                    SelectedImage = (Stream)e.CurrentItem;
                })
                );
        }
    }
}
