/*
 * Fluent helpers that give a MenuItem a font-based icon, either fixed or bound to a property of an
 * INotifyPropertyChanged object. Each one returns the item so calls can be chained, and every icon
 * is built by NewIconImageSource.
 */
using JaldaTo.Reflection;
using System;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class MenuItemExtension
    {
        public static TToolbarItem Icon<TToolbarItem>(this TToolbarItem pToolBarItem, string pIcon) where TToolbarItem : MenuItem
        {
            pToolBarItem.IconImageSource = NewIconImageSource(pIcon);
            return pToolBarItem;
        }

        public static TToolbarItem BindIcon<TToolbarItem, TContext>(this TToolbarItem pToolBarItem, TContext pBindableObject, 
            Expression<Func<TContext, string>> keySelector)
            where TToolbarItem : MenuItem
            where TContext : class, System.ComponentModel.INotifyPropertyChanged
        {
            // The icon string read by keySelector goes through NewIconImageSource, so each change
            // on the source yields a new image source for IconImageSourceProperty.
            pToolBarItem.Bind(pBindableObject, keySelector, pValor => NewIconImageSource(pValor), null, MenuItem.IconImageSourceProperty);

            return pToolBarItem;
        }

        public static TToolbarItem BindIcon<TToolbarItem, TContext, TProperty>(this TToolbarItem pToolBarItem, TContext pContext, 
                                    Expression<Func<TContext, TProperty>> keySelector, Func<TProperty, string> converter)
            where TToolbarItem : MenuItem
            where TContext : class, System.ComponentModel.INotifyPropertyChanged
        {
            // Each property value first passes through converter, for example a bool mapped to one
            // of two icon strings, and the result is then wrapped the same way as in the string
            // overload.
            pToolBarItem.Bind(pContext, keySelector, pValor => NewIconImageSource(converter(pValor)), null, MenuItem.IconImageSourceProperty);

            return pToolBarItem;
        }

        private static FontImageSource NewIconImageSource(string pIcon = null)
        {
            // Passes ColorProperty and the NavigationBarTextColor key to BindSetDynamicResource;
            // StyleTheme uses that same key for navigation and tab bar text.
            var ret = new IconImageSource(pIcon)
                        .BindSetDynamicResource(FontImageSource.ColorProperty, "NavigationBarTextColor");

            return ret;
        }

        
    }
}
