/*
 * Wraps a Xamarin.Forms CollectionView with item-typed fluent helpers that each return the
 * instance so calls can be chained. Items come either from a binding to an ObservableCollection on
 * a context object or from a copied list. Each item's view is built asynchronously: the template
 * first shows a fixed-height placeholder, then swaps in the view from the caller's loader once the
 * cell's binding context is an item of the expected type. AddFloatingButton returns a new Grid
 * that holds both the list and a button, so the caller places that grid instead of the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JaldaTo;
using JaldaTo.Tasks;
using CyleRa.Applications;
using CyleRa.Services;
using CyleRa.Util;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public class CollectionViewTyped<TItem> : CollectionView 
    {
        public CollectionViewTyped()
        {
            // Item selection is disabled from construction, so callers that need it must set
            // SelectionMode again.
            SelectionMode = SelectionMode.None;
        }

        public CollectionViewTyped<TItem> BindItemsSource<TContext>(
            TContext  pContext,
            Expression<Func<TContext, ObservableCollection<TItem>>> keySelector )
            where TContext : INotifyPropertyChanged
        {
            return this.Bind(pContext, keySelector, BindingMode.Default, ItemsSourceProperty);
        }

        public CollectionViewTyped<TItem> SetItemsSource(ICollection<TItem> itemsSource)
        {
            // ToList copies the collection into a new list, so later adds or removes on the source
            // are not shown. Use BindItemsSource for a live collection.
            ItemsSource = itemsSource.ToList();

            return this;
        }

        public CollectionViewTyped<TItem> SetItemTemplate(Func<TItem, Task<View>> loadTemplate)
        {
            this.ItemTemplate = new DataTemplate(() =>
            { 
                // The 500-unit BoxView only reserves space until the loaded view replaces it.
                var contentView = new ContentView()
                {
                    Content = new BoxView
                    {
                        HeightRequest = 500,
                    },
                };

                contentView.BindingContextChanged += (sender, e) =>
                {
                    JaldaTo.Tasks.TaskUtil.RunNoWait(async () =>
                    {
                        // A cleared context or an item of another type leaves the placeholder in
                        // place.
                        if (contentView.BindingContext != null && contentView.BindingContext is TItem context)
                        {
                            await ApplicationService.ConfigureThreadEvents();

                            // The loader is awaited and its view assigned inside the
                            // DeviceUtil.InvokeOnMainThreadAsync callback, not on the task started
                            // by RunNoWait.
                            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
                            {
                                View templateView = await loadTemplate(context);

                                contentView.Content = templateView;
                            });
                        }
                    });
                };

                return contentView;
            });

            return this;
        }

        public Grid AddFloatingButton(FloatingButton pFloatButton)
        {
            // This leaves 80 units of empty space after the last item, which the overlaid button
            // can cover instead of an item.
            this.Footer = new BoxView { HeightRequest = 80 };

            // Both children share row 0 of a single star-sized row, so the button is drawn over
            // the list, which fills the grid.
            var grid = new Grid { Padding = 0, Margin = 0, RowSpacing = 0, }
                .RowDefinitions(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) })
                .ColumnDefinitions(new ColumnDefinition {})
                .Children(this.Row(0))
                .Children(pFloatButton.Row(0));
            

            return grid;
        }
    }
}
