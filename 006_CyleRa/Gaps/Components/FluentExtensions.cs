using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JaldaTo.UI;
using CyleRa.Applications;
using CyleRa.Services;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class EntryExtension
    {
        /// <summary>
        /// Corpo comum dos callbacks de texto (Completed, Unfocused, TextChanged de Entry e Editor):
        /// cultura da thread, tela travada quando pedido e tratamento de erros.
        /// </summary>
        public static async Task InternalLostFocus(string pTexto, Func<string, Task> pFunc, bool pTravarTela)
        {
            try
            {
                await ApplicationService.ConfigureThreadEvents();

                if (pTravarTela)
                {
                    await using (await AppUi.TravarTela())
                    {
                        await pFunc(pTexto ?? "");
                    }
                }
                else
                {
                    await pFunc(pTexto ?? "");
                }
            }
            catch (Exception ex)
            {
                await Error.HandleException(ex);
            }
        }
    }

    public static class LayoutFluentExtension
    {
        /// <summary>Adiciona um filho ao layout e devolve o layout.</summary>
        public static TLayout AddChild<TLayout>(this TLayout pLayout, View pChild) where TLayout : Layout<View>
        {
            pLayout.Children.Add(pChild);
            return pLayout;
        }

        public static TGrid RowDefinitions<TGrid>(this TGrid pGrid, params RowDefinition[] pRows) where TGrid : Grid
        {
            foreach (RowDefinition row in pRows)
                pGrid.RowDefinitions.Add(row);
            return pGrid;
        }

        public static TGrid ColumnDefinitions<TGrid>(this TGrid pGrid, params ColumnDefinition[] pColumns) where TGrid : Grid
        {
            foreach (ColumnDefinition column in pColumns)
                pGrid.ColumnDefinitions.Add(column);
            return pGrid;
        }

        public static TGrid Children<TGrid>(this TGrid pGrid, params View[] pChildren) where TGrid : Grid
        {
            foreach (View child in pChildren)
                pGrid.Children.Add(child);
            return pGrid;
        }
    }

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

    /// <summary>
    /// Efeitos visuais pedidos pelas paginas (sombra, cor do icone), guardados como propriedades anexadas
    /// para o renderer da plataforma.
    /// </summary>
    public static class VisualEffectExtension
    {
        public static readonly BindableProperty ShadowColorProperty =
            BindableProperty.CreateAttached("ShadowColor", typeof(Color), typeof(VisualEffectExtension), Color.Default);

        public static readonly BindableProperty ShadowCornerRadiusProperty =
            BindableProperty.CreateAttached("ShadowCornerRadius", typeof(double), typeof(VisualEffectExtension), 0d);

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.CreateAttached("TintColor", typeof(Color?), typeof(VisualEffectExtension), null);

        public static TView SetShadowEffect<TView>(this TView pView, Color pColor, double CornerRadius = 0) where TView : VisualElement
        {
            pView.SetValue(ShadowColorProperty, pColor);
            pView.SetValue(ShadowCornerRadiusProperty, CornerRadius);
            return pView;
        }

        public static TButton SetTintColor<TButton>(this TButton pButton, Color? pColor) where TButton : Button
        {
            pButton.SetValue(TintColorProperty, pColor);
            return pButton;
        }

        public static Color? GetTintColor(BindableObject pView) => (Color?)pView.GetValue(TintColorProperty);

        public static Color GetShadowColor(BindableObject pView) => (Color)pView.GetValue(ShadowColorProperty);
    }
}
