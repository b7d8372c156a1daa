// Stand-in for Xamarin.Forms on this machine: templates, cells and the item views (ListView, CollectionView,
// CarouselView, BindableLayout) that build one row per item from their template and follow collection changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        readonly Func<object> _loadTemplate;
        internal ElementTemplate() { }
        internal ElementTemplate(Type type) : this(() => Activator.CreateInstance(type)) { if (type == null) throw new ArgumentNullException(nameof(type)); }
        internal ElementTemplate(Func<object> loadTemplate) { _loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        internal Func<object> LoadTemplate => _loadTemplate;

        public object CreateContent()
        {
            if (this is DataTemplateSelector) throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            // A template made with the parameterless constructor has no loader and yields null
            // here; Xamarin.Forms throws InvalidOperationException instead.
            return _loadTemplate?.Invoke();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            if (t is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return t;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    static class DataTemplateExtensions
    {
        public static DataTemplate SelectDataTemplate(this DataTemplate self, object item, BindableObject container)
            => self is DataTemplateSelector s ? s.SelectTemplate(item, container) : self;
    }

    public abstract class Cell : Element
    {
        public event EventHandler Appearing;
        public event EventHandler Tapped;
        /// <summary>
        /// Does nothing here; in Xamarin.Forms it asks the owning ListView to measure the cell
        /// again when rows are uneven.
        /// </summary>
        public void ForceUpdateSize() { }
        protected internal virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        internal void SendAppearing() => OnAppearing();
    }

    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set
            {
                if (_view == value) return;
                OnPropertyChanging();
                RemoveLogical(_view);
                _view = value;
                AddLogical(value);
                OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), default(string));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), default(string));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    }

    /// <summary>
    /// Keeps one row element per item of a source list, created from a template, in step with the list's
    /// INotifyCollectionChanged events; the owner decides where the rows live.
    /// </summary>
    internal sealed class ItemRows
    {
        readonly Func<object, Element> _create;
        readonly Action<int, Element> _insert;
        readonly Action<Element> _remove;
        readonly Action _changed;
        IEnumerable _source;
        readonly List<(object Item, Element Row)> _rows = new List<(object, Element)>();

        public ItemRows(Func<object, Element> create, Action<int, Element> insert, Action<Element> remove, Action changed = null)
        {
            _create = create; _insert = insert; _remove = remove; _changed = changed;
        }

        public IReadOnlyList<(object Item, Element Row)> Rows => _rows;
        public IEnumerable Source => _source;

        public void SetSource(IEnumerable source)
        {
            if (_source is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            _source = source;
            if (_source is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            Reset();
        }

        public void Reset()
        {
            foreach (var r in _rows) _remove(r.Row);
            _rows.Clear();
            if (_source != null)
                foreach (var item in _source.Cast<object>().ToList()) AddAt(_rows.Count, item);
            _changed?.Invoke();
        }

        void AddAt(int index, object item)
        {
            var row = _create(item);
            _rows.Insert(index, (item, row));
            _insert(index, row);
        }

        void RemoveAt(int index)
        {
            var row = _rows[index].Row;
            _rows.RemoveAt(index);
            _remove(row);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!UiLoop.IsUiThreadOrNone) { UiLoop.Post(Reset); return; }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 && e.NewStartingIndex <= _rows.Count:
                    for (int i = 0; i < e.NewItems.Count; i++) AddAt(e.NewStartingIndex + i, e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _rows.Count:
                    for (int i = 0; i < e.OldItems.Count; i++) RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0 && e.NewStartingIndex + e.NewItems.Count <= _rows.Count:
                    for (int i = 0; i < e.NewItems.Count; i++) { RemoveAt(e.NewStartingIndex + i); AddAt(e.NewStartingIndex + i, e.NewItems[i]); }
                    break;
                default:
                    Reset();
                    return;
            }
            _changed?.Invoke();
        }

        public int IndexOfRow(Element row) => _rows.FindIndex(r => r.Row == row);
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public ItemTappedEventArgs(object group, object item) : this(group, item, -1) { }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public SelectedItemChangedEventArgs(object selectedItem) : this(selectedItem, -1) { }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }


    public abstract class ItemsView<TVisual> : View where TVisual : Element
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Rows.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Rows.Reset());

        internal ItemRows Rows { get; }

        internal ItemsView()
        {
            Rows = new ItemRows(item => CreateRow(item), (i, row) => AddLogical(row, i), row => RemoveLogical(row), RowsChanged);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal virtual void RowsChanged() { }

        TVisual CreateRow(object item)
        {
            TVisual row;
            var template = ItemTemplate?.SelectDataTemplate(item, this);
            var content = template?.CreateContent();
            row = content as TVisual;
            if (row == null && content is View v && typeof(TVisual) == typeof(Cell)) row = (TVisual)(object)new ViewCell { View = v };
            row ??= CreateDefault(item);
            row.BindingContext = item;
            return row;
        }

        protected abstract TVisual CreateDefault(object item);
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).SwapFooter(n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);

        Element _footer;
        readonly HashSet<Cell> _appeared = new HashSet<Cell>();

        public ListView() : this(ListViewCachingStrategy.RetainElement) { }
        public ListView(ListViewCachingStrategy cachingStrategy)
        {
            // The caching strategy is only stored. Every item gets its own cell whatever the
            // value, whereas Xamarin.Forms with RecycleElement reuses cells and rebinds them to
            // other items.
            CachingStrategy = cachingStrategy;
            TemplatedItems = new TemplatedItemsList<ItemsView<Cell>, Cell>(this);
        }

        public ListViewCachingStrategy CachingStrategy { get; }
        public TemplatedItemsList<ItemsView<Cell>, Cell> TemplatedItems { get; }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        void SwapFooter(object now)
        {
            RemoveLogical(_footer);
            _footer = now as Element ?? (now == null ? null : new Label { Text = now.ToString() });
            AddLogical(_footer);
        }

        /// <summary>Every row is on the screen (the text screen has no scrolling): a new cell appears once.</summary>
        internal override void RowsChanged()
        {
            var live = new HashSet<Cell>(Rows.Rows.Select(r => r.Row).OfType<Cell>());
            // A cell dropped from the list is only forgotten here. No Disappearing event is
            // raised, since this stub's Cell does not declare the one Xamarin.Forms has.
            _appeared.RemoveWhere(c => !live.Contains(c));
            foreach (var (_, row) in Rows.Rows.ToList())
                if (row is Cell c && _appeared.Add(c)) c.SendAppearing();
        }

        protected override Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        void OnSelectedItemChanged(object item)
        {
            int index = Rows.Rows.ToList().FindIndex(r => Equals(r.Item, item));
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }

        /// <summary>The person tapped a row: selection first, then ItemTapped, as on the device.</summary>
        internal void NotifyRowTapped(int index)
        {
            if (index < 0 || index >= Rows.Rows.Count) return;
            var (item, row) = Rows.Rows[index];
            if (SelectionMode != ListViewSelectionMode.None)
            {
                if (Equals(SelectedItem, item)) OnSelectedItemChanged(item);
                else SelectedItem = item;
            }
            (row as Cell)?.OnTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(ItemsSource, item, index));
        }
    }

    public enum ListViewSelectionMode { None, Single }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Rows.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Rows.Reset());

        internal ItemRows Rows { get; }

        protected ItemsView()
        {
            Rows = new ItemRows(CreateRow, (i, row) => AddLogical(row, i), row => RemoveLogical(row), RowsChanged);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        /// <summary>
        /// This is a plain property here, so bindings and styles cannot set it, and nothing in this
        /// stub reads it. In Xamarin.Forms it is backed by a bindable property.
        /// </summary>
        public ItemsUpdatingScrollMode ItemsUpdatingScrollMode { get; set; }

        internal virtual void RowsChanged() { }

        Element CreateRow(object item)
        {
            var template = ItemTemplate?.SelectDataTemplate(item, this);
            var row = template?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
            row.BindingContext = item;
            return row;
        }

        /// <summary>The person tapped a row.</summary>
        internal virtual void NotifyRowTapped(int index) { }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection; CurrentSelection = currentSelection;
        }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(StructuredItemsView), null,
            propertyChanged: (b, o, n) => ((StructuredItemsView)b).SwapFooter(n));

        Element _footer;

        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }

        void SwapFooter(object now)
        {
            RemoveLogical(_footer);
            _footer = now as Element ?? (now == null ? null : new Label { Text = now.ToString() });
            AddLogical(_footer);
        }
    }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).OnSelectedItemChanged(o, n));

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnSelectedItemChanged(object old, object now)
            => SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, now == null ? new object[0] : new[] { now }));

        internal override void NotifyRowTapped(int index)
        {
            if (SelectionMode != SelectionMode.None && index >= 0 && index < Rows.Rows.Count) SelectedItem = Rows.Rows[index].Item;
        }
    }

    public class CollectionView : SelectableItemsView { }

    public class CurrentItemChangedEventArgs : EventArgs
    {
        public CurrentItemChangedEventArgs(object previousItem, object currentItem) { PreviousItem = previousItem; CurrentItem = currentItem; }
        public object PreviousItem { get; }
        public object CurrentItem { get; }
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnCurrentItemChanged(o, n));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnPositionChanged((int)n));

        bool _syncing;

        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;

        internal override void RowsChanged()
        {
            if (Rows.Rows.Count == 0) return;
            int p = Math.Max(0, Math.Min(Position, Rows.Rows.Count - 1));
            if (Equals(CurrentItem, Rows.Rows[p].Item)) return;
            _syncing = true;
            try { CurrentItem = Rows.Rows[p].Item; Position = p; } finally { _syncing = false; }
        }

        void OnCurrentItemChanged(object old, object now)
        {
            if (!_syncing)
            {
                int i = Rows.Rows.ToList().FindIndex(r => Equals(r.Item, now));
                if (i >= 0) { _syncing = true; try { Position = i; } finally { _syncing = false; } }
            }
            CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(old, now));
        }

        void OnPositionChanged(int now)
        {
            if (_syncing || now < 0 || now >= Rows.Rows.Count) return;
            _syncing = true;
            try { CurrentItem = Rows.Rows[now].Item; } finally { _syncing = false; }
        }

        /// <summary>A tap on a carousel row shows that item.</summary>
        internal override void NotifyRowTapped(int index) => Position = index;
    }

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), default(IEnumerable),
            propertyChanged: (b, o, n) => GetController(b).SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), default(DataTemplate),
            propertyChanged: (b, o, n) => GetController(b).Reset());
        static readonly BindableProperty ControllerProperty = BindableProperty.CreateAttached("BindableLayoutController", typeof(ItemRows), typeof(Layout<View>), null);

        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

        /// <summary>The layout's children are the rows: one per item, built from the template.</summary>
        static ItemRows GetController(BindableObject b)
        {
            if (b.GetValue(ControllerProperty) is ItemRows r) return r;
            var layout = b as Layout<View> ?? throw new InvalidOperationException("BindableLayout works on a Layout<View>");
            r = new ItemRows(
                item =>
                {
                    var view = GetItemTemplate(layout)?.SelectDataTemplate(item, layout)?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    return view;
                },
                (i, row) => layout.Children.Insert(Math.Min(i, layout.Children.Count), (View)row),
                row => layout.Children.Remove((View)row));
            b.SetValue(ControllerProperty, r);
            return r;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>ListView.TemplatedItems: the cells built for the items, in order.</summary>
    public sealed class TemplatedItemsList<TView, TItem> : IReadOnlyList<TItem> where TView : BindableObject where TItem : BindableObject
    {
        readonly ListView _owner;
        internal TemplatedItemsList(ListView owner) { _owner = owner; }
        public TItem this[int index] => (TItem)(object)_owner.Rows.Rows[index].Row;
        public int Count => _owner.Rows.Rows.Count;
        public IEnumerator<TItem> GetEnumerator() => _owner.Rows.Rows.Select(r => (TItem)(object)r.Row).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
