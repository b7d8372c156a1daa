/*
 * Stores shadow color, shadow corner radius and tint color on views as attached bindable
 * properties, set through chainable extension methods. None of them are read back here.
 */
using Xamarin.Forms;

namespace CyleRa.Components
{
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

        /// <summary>
        /// The type is Color?, so null, the default, is distinct from every color, including
        /// Color.Default.
        /// </summary>
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.CreateAttached("TintColor", typeof(Color?), typeof(VisualEffectExtension), null);

        /// <summary>
        /// Both values are written on every call, so omitting CornerRadius resets an earlier radius
        /// to 0.
        /// </summary>
        public static TView SetShadowEffect<TView>(this TView pView, Color pColor, double CornerRadius = 0) where TView : VisualElement
        {
            pView.SetValue(ShadowColorProperty, pColor);
            pView.SetValue(ShadowCornerRadiusProperty, CornerRadius);
            return pView;
        }

        /// <summary>
        /// Passing null stores null, the same as the default.
        /// </summary>
        public static TButton SetTintColor<TButton>(this TButton pButton, Color? pColor) where TButton : Button
        {
            pButton.SetValue(TintColorProperty, pColor);
            return pButton;
        }
    }
}
