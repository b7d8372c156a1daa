/*
 * Maps Xamarin.Forms control types to the bindable property a binding uses when none is named. A
 * control is resolved by walking from its runtime type up through its base types until a mapped
 * type is found.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>
    /// Propriedade ligada por padrao quando o Bind nao informa uma (copia publica do DefaultBindableProperties,
    /// interno no Xamarin.CommunityToolkit.Markup). Procura pelo tipo do componente e pelos tipos base.
    /// </summary>
    public static class CustomDefaultBindableProperties
    {
        /// <summary>
        /// Keys are matched exactly; a subclass, such as a custom Entry, resolves through the
        /// BaseType walk in GetFor.
        /// </summary>
        private static readonly Dictionary<Type, BindableProperty> Propriedades = new Dictionary<Type, BindableProperty>
        {
            { typeof(ActivityIndicator), ActivityIndicator.IsRunningProperty },
            { typeof(BoxView), BoxView.ColorProperty },
            { typeof(Button), Button.CommandProperty },
            { typeof(CheckBox), CheckBox.IsCheckedProperty },
            { typeof(DatePicker), DatePicker.DateProperty },
            { typeof(Editor), Editor.TextProperty },
            { typeof(Entry), Entry.TextProperty },
            { typeof(FontImageSource), FontImageSource.GlyphProperty },
            { typeof(Image), Image.SourceProperty },
            { typeof(ItemsView), ItemsView.ItemsSourceProperty },
            { typeof(Label), Label.TextProperty },
            { typeof(ListView), ListView.ItemsSourceProperty },
            { typeof(MenuItem), MenuItem.CommandProperty },
            { typeof(Page), Page.TitleProperty },
            { typeof(Picker), Picker.SelectedIndexProperty },
            { typeof(ProgressBar), ProgressBar.ProgressProperty },
            { typeof(Switch), Switch.IsToggledProperty },
            { typeof(WebView), WebView.SourceProperty },
        };

        public static BindableProperty GetFor(BindableObject pBindableObject)
        {
            if (pBindableObject == null) throw new ArgumentNullException(nameof(pBindableObject));

            // Example: a Button subclass misses on its own type, then matches Button and returns
            // CommandProperty; the loop ends when object's BaseType is null.
            for (Type tipo = pBindableObject.GetType(); tipo != null; tipo = tipo.BaseType)
            {
                if (Propriedades.TryGetValue(tipo, out BindableProperty propriedade))
                    return propriedade;

                // Lets a key holding an open generic definition match any closed form of it.
                if (tipo.IsGenericType && Propriedades.TryGetValue(tipo.GetGenericTypeDefinition(), out propriedade))
                    return propriedade;
            }

            // Reached when no type in the chain is mapped, for example a plain StackLayout.
            throw new ArgumentException(
                $"Nenhuma propriedade padrão de binding para {pBindableObject.GetType().Name}: informe a propriedade no Bind.");
        }
    }
}
