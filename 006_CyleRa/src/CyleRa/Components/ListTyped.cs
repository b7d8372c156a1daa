/*
 * Provides a ListView for items of one type, with fluent helpers to bind or copy the items, load
 * each cell's view asynchronously, handle taps and overlay a button. The constructor turns off
 * selection mode, allows uneven row heights and registers a handler that records the cell at the
 * selected index in CellSelected and the previous one in LastCellSelected. Cells start as a
 * placeholder of DefaultHeightCell height. The first time a cell appears, the caller's loader
 * builds the real view and the cell is asked to remeasure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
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
    public class ListTyped<TItem> : ListView
    {
        /// <summary>
        /// Raises PropertyChanged only when the cell actually changes, and is set only from the
        /// ItemSelected handler.
        /// </summary>
        public Cell CellSelected
        {
            get { return _cellSelected; }
            private set
            {
                if (Equals(_cellSelected, value))
                    return;
                _cellSelected = value;
                OnPropertyChanged();
            }
        }

        public Cell LastCellSelected
        {
            get { return _lastCellSelected; }
            private set
            {
                if (Equals(_lastCellSelected, value))
                    return;
                _lastCellSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets the height of the placeholder shown before a cell's view loads. It is read when
        /// each cell is created, so changing it affects only cells built afterwards.
        /// </summary>
        public int DefaultHeightCell
        {
            get { return _defaultHeightCell; }
            set
            {
                if (_defaultHeightCell == value)
                    return;
                _defaultHeightCell = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// RetainElement is the default here, which creates a cell for each item.
        /// </summary>
        public ListTyped(ListViewCachingStrategy CachingStrategy = ListViewCachingStrategy.RetainElement)
            : base(CachingStrategy)
        {
            _defaultHeightCell = 100;
            SelectionMode = ListViewSelectionMode.None;
            HasUnevenRows = true;
            this.SeparatorVisibility = SeparatorVisibility.None;
            BackgroundColor = Color.Transparent;   
            // Because this is called from the constructor, every instance tracks selection.
            // Calling it again adds a second handler.
            RegistraItemSelecionado();
        }

        public void RegistraItemSelecionado()
        {
            this.ItemSelected += async (sender, evento) =>
            {
                try
                {
                    await ApplicationService.ConfigureThreadEvents();
                    // The old cell moves to LastCellSelected before the index is checked. For
                    // example, selections at index 2 then 5 leave LastCellSelected as cell 2 and
                    // CellSelected as cell 5, and a later index of -1 makes both cell 5.
                    this.LastCellSelected = this.CellSelected;
                    if (evento.SelectedItemIndex >= 0 && evento.SelectedItemIndex < this.TemplatedItems.Count)
                        this.CellSelected = this.TemplatedItems[evento.SelectedItemIndex];
                }
                catch (Exception exception)
                {
                    await Error.HandleException(exception, false, false);
                }
            };
        }

        public ListTyped<TItem> BindItemsSource<TContext>(
            TContext pContext,
            Expression<Func<TContext, ObservableCollection<TItem>>> keySelector)
            where TContext : INotifyPropertyChanged
        {
            return this.Bind(pContext, keySelector, BindingMode.Default, ItemsSourceProperty);
        }

        public ListTyped<TItem> SetItemsSource(ICollection<TItem> itemsSource)
        {
            // Copies into a new list, so later changes to the source collection are not shown.
            ItemsSource = itemsSource.ToList();

            return this;
        }

        public ListTyped<TItem> SetItemTemplate(Func<TItem, Task<View>> loadTemplate)
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var contentView = new ContentView()
                {
                    Content = new BoxView()
                    {
                        HeightRequest = DefaultHeightCell,
                    },
                };

                var viewCell = new ViewCell
                {
                    View = contentView
                };
                // The view is loaded on the first Appearing rather than when the template runs, so
                // items never scrolled into view never call the loader.
                viewCell.Appearing += OnItemAppearing;
                
                void OnItemAppearing(object sender, EventArgs e)
                {
                    // Unsubscribing first limits the load to one attempt per cell. If the context
                    // is not yet a TItem at that moment, the cell keeps its placeholder for good.
                    viewCell.Appearing -= OnItemAppearing;
                    if (contentView.BindingContext != null && contentView.BindingContext is TItem context)
                    {
                        JaldaTo.Tasks.TaskUtil.RunNoWait(async () =>
                        {
                            var templateView = await loadTemplate(context);
                            contentView.Content = templateView;
                            // With HasUnevenRows each row sizes to its content, so the cell must
                            // remeasure once the loaded view replaces the DefaultHeightCell
                            // placeholder.
                            viewCell.ForceUpdateSize();
                        });
                    }
                }

                return viewCell;
            });

            return this;
        }

        public ListTyped<TItem> SetItemTappedEvent(Func<TItem, Task> pFunc)
        {
            ListEventsExtension.SetItemTappedEvent<ListTyped<TItem>, TItem>(this, pFunc);

            return this;
        }

        public Grid AddFloatingButton(FloatingButton pFloatButton)
        {
            // This leaves 80 units of empty space after the last item, which the overlaid button
            // can cover. The grid puts the list and the button in the same row.
            this.Footer = new BoxView { HeightRequest = 80 };

            var grid = new Grid { Padding = 0, Margin = 0, RowSpacing = 0, }
                .RowDefinitions(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) })
                .ColumnDefinitions(new ColumnDefinition { })
                .Children(this.Row(0))
                .Children(pFloatButton.Row(0));
            

            return grid;
        }

        private Cell _cellSelected;

        private Cell _lastCellSelected;

        private int _defaultHeightCell;
    }
}
