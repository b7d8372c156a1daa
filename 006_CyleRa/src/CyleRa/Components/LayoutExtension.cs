/*
 * Drives a Layout<View> through BindableLayout. BindChildren binds the layout's ItemsSource to an
 * ObservableCollection on a context and, when a loader is given, installs a template through
 * SetItemTemplate. Each templated item is a StackLayout whose single child is rebuilt by the
 * loader whenever its binding context changes. AddFloatingButton instead rewrites a layout's
 * Content property by name, wrapping the old content and the button in one grid.
 */
using JaldaTo;
using CyleRa.Util;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class LayoutExtension
    {
        public static T BindChildren<T, TContext, TItem>(this T pLayout, TContext pContext, Expression<Func<TContext, ObservableCollection<TItem>>> itemSourceExpression, Func<TItem, View> loadTemplate = null)
            where T : Layout<View>
            where TContext : INotifyPropertyChanged
        {
            pLayout.Bind(pContext, itemSourceExpression, BindingMode.Default, BindableLayout.ItemsSourceProperty);

            // Without a loader, only ItemsSource is bound and the layout's item template is left
            // untouched.
            if (loadTemplate != null)
                pLayout.SetItemTemplate<T, TItem>(loadTemplate);

            return pLayout;
        }

        public static T SetItemTemplate<T, TItem>(this T pLayout, Func<TItem, View> loadTemplate)
            where T : Layout<View>
        {
            DataTemplate template = new DataTemplate(() =>
            {
                var newStack = new StackLayout();

                newStack.BindBindingContextChangedEvent(async e =>
                {
                    DeviceUtil.BeginInvokeOnMainThread(() =>
                    {
                        // Clearing first keeps one child per item even when the context changes
                        // more than once. The cast throws InvalidCastException for a context that
                        // is not a TItem.
                        newStack.Children.Clear();
                        newStack.Children.Add(loadTemplate((TItem) newStack.BindingContext));
                    });
                });

                return newStack;
            });


            BindableLayout.SetItemTemplate(pLayout, template);

            return pLayout;
        }

        public static T AddFloatingButton<T>(this T pLayout, FloatingButton pFloatButton)
            where T: class, ILayout
        {

            // The swap is queued, not done inline, so the layout returned below still holds its
            // old Content until the queued action runs.
            DeviceUtil.BeginInvokeOnMainThread(() =>
            {
                // The old content is read before Content is set to null, and only then does the
                // new grid take that view as its first child.
                var list = pLayout.GetPropertyValue<T, View>(nameof(ContentView.Content));

                pLayout.SetPropertyValue(nameof(ContentView.Content), null);

                pLayout.SetPropertyValue(nameof(ContentView.Content), new Grid { Padding = 0, Margin = 0, RowSpacing = 0, }
                    .RowDefinitions(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) })
                    .ColumnDefinitions(new ColumnDefinition { })
                    .Children(list.Row(0))
                    .Children(pFloatButton.Row(0))
                );
            });
            
            return pLayout;
        }
    }
}
