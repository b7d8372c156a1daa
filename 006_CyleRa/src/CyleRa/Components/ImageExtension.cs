using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class ImageExtension
    {
        /// <summary>Mostra a imagem do stream (Stream.Null ou null deixam a imagem vazia).</summary>
        public static TImage SetImageSource<TImage>(this TImage pImage, Stream pStream) where TImage : Image
        {
            pImage.Source = CriaImageSource(pStream);
            return pImage;
        }

        /// <summary>Liga a imagem a uma propriedade Stream do contexto.</summary>
        public static TImage BindImageSource<TImage, TContext>(this TImage pImage, TContext pContext,
            Expression<Func<TContext, Stream>> pKeySelector)
            where TImage : Image
            where TContext : INotifyPropertyChanged
        {
            return pImage.BindImageSource(pContext, pKeySelector, stream => stream);
        }

        /// <summary>
        /// Liga a imagem a uma propriedade do contexto; o conversor abre o stream da imagem a cada carga
        /// (ex.: nome do arquivo da foto -> FileStream).
        /// </summary>
        public static TImage BindImageSource<TImage, TContext, TProperty>(this TImage pImage, TContext pContext,
            Expression<Func<TContext, TProperty>> pKeySelector, Func<TProperty, Stream> pConverter)
            where TImage : Image
            where TContext : INotifyPropertyChanged
        {
            return pImage.Bind<TImage, TContext, ImageSource, TProperty>(pContext, pKeySelector,
                valor => ImageSource.FromStream(() => Rebobina(pConverter(valor))),
                null, Image.SourceProperty);
        }

        private static ImageSource CriaImageSource(Stream pStream)
        {
            if (pStream == null || pStream == Stream.Null) return null;
            return ImageSource.FromStream(() => Rebobina(pStream));
        }

        private static Stream Rebobina(Stream pStream)
        {
            if (pStream != null && pStream.CanSeek) pStream.Position = 0;
            return pStream;
        }
    }
}
