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
            var content = _loadTemplate?.Invoke();
            if (content is BindableObject b && this is DataTemplate dt) dt.ApplyTo(b);
            return content;
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }

        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

        public void SetBinding(BindableProperty property, BindingBase binding) { Values.Remove(property); Bindings[property] = binding; }
        public void SetValue(BindableProperty property, object value) { Bindings.Remove(property); Values[property] = value; }

        internal void ApplyTo(BindableObject b)
        {
            foreach (var kv in Values) b.SetValue(kv.Key, kv.Value);
            foreach (var kv in Bindings) b.SetBinding(kv.Key, kv.Value is Binding bb ? bb.Clone() : kv.Value);
        }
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

    public static class DataTemplateExtensions
    {
        public static DataTemplate SelectDataTemplate(this DataTemplate self, object item, BindableObject container)
            => self is DataTemplateSelector s ? s.SelectTemplate(item, container) : self;

        public static object CreateContent(this DataTemplate self, object item, BindableObject container)
            => self.SelectDataTemplate(item, container)?.CreateContent();
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public const int DefaultCellHeight = 40;

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        public double RenderHeight => Height;
        public bool HasContextActions => ContextActions.Count > 0;
        public IList<MenuItem> ContextActions { get; } = new ObservableCollection<MenuItem>();

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler Tapped;
        public event EventHandler ForceUpdateSizeRequested;

        public void ForceUpdateSize() => ForceUpdateSizeRequested?.Invoke(this, EventArgs.Empty);
        protected internal virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();

        internal override IEnumerable<BindableObject> InheritingObjects() => ContextActions;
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
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        protected internal override void OnTapped()
        {
            base.OnTapped();
            var c = Command;
            if (c != null && c.CanExecute(CommandParameter)) c.Execute(CommandParameter);
        }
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

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; }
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
            Rows = new ItemRows(item => CreateRow(item), (i, row) => AddLogical(row, RowOffset + i), row => RemoveLogical(row), RowsChanged);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal virtual int RowOffset => 0;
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
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).SwapDecoration(o, n, true));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).SwapDecoration(o, n, false));
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

        Element _header, _footer;

        public ListView() : this(ListViewCachingStrategy.RetainElement) { }
        public ListView(ListViewCachingStrategy cachingStrategy)
        {
            CachingStrategy = cachingStrategy;
            TemplatedItems = new TemplatedItemsList<ItemsView<Cell>, Cell>(this);
        }

        public ListViewCachingStrategy CachingStrategy { get; }
        public TemplatedItemsList<ItemsView<Cell>, Cell> TemplatedItems { get; }

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;
        public event EventHandler<ScrolledEventArgs> Scrolled;

        internal Element HeaderElement => _header;
        internal Element FooterElement => _footer;
        internal override int RowOffset => _header != null ? 1 : 0;

        void SwapDecoration(object old, object now, bool header)
        {
            var oldEl = header ? _header : _footer;
            RemoveLogical(oldEl);
            Element el = now as Element;
            if (el == null && now != null)
            {
                var t = header ? HeaderTemplate : FooterTemplate;
                el = t?.CreateContent() as Element ?? new Label { Text = now.ToString() };
                el.BindingContext = now;
            }
            if (header) { _header = el; AddLogical(el, 0); }
            else { _footer = el; AddLogical(el); }
        }

        readonly HashSet<Cell> _appeared = new HashSet<Cell>();

        /// <summary>Every row is on the screen (the text screen has no scrolling): new cells appear once.</summary>
        internal override void RowsChanged()
        {
            var live = new HashSet<Cell>(Rows.Rows.Select(r => r.Row).OfType<Cell>());
            foreach (var gone in _appeared.Where(c => !live.Contains(c)).ToList()) { _appeared.Remove(gone); gone.SendDisappearing(); }
            foreach (var (item, row) in Rows.Rows.ToList())
                if (row is Cell c && _appeared.Add(c))
                {
                    c.SendAppearing();
                    ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, Rows.IndexOfRow(c)));
                }
        }

        protected override Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        void OnSelectedItemChanged(object item)
        {
            int index = Rows.Rows.ToList().FindIndex(r => Equals(r.Item, item));
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }

        /// <summary>The person tapped a row: selection first, then ItemTapped, as on the device.</summary>
        public void NotifyRowTapped(int index, Cell cell = null)
        {
            if (index < 0 || index >= Rows.Rows.Count) return;
            var (item, row) = Rows.Rows[index];
            cell ??= row as Cell;
            if (SelectionMode != ListViewSelectionMode.None)
            {
                if (Equals(SelectedItem, item)) OnSelectedItemChanged(item);
                else SelectedItem = item;
            }
            cell?.OnTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(ItemsSource, item, index));
        }

        public void BeginRefresh() { IsRefreshing = true; SendRefreshing(); }
        public void EndRefresh() => IsRefreshing = false;

        public void SendRefreshing()
        {
            var c = RefreshCommand;
            if (c != null && c.CanExecute(null)) c.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) { }
    }

    public enum ListViewSelectionMode { None, Single }

    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
        public SnapPointsType SnapPointsType { get; set; }
        public SnapPointsAlignment SnapPointsAlignment { get; set; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public static readonly IItemsLayout CarouselVertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout CarouselDefault = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public double ItemSpacing { get; set; }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        public int Span { get; set; } = 1;
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }
    }

    public interface IItemsLayout { }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Rows.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Rows.Reset());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).UpdateEmptyView());
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.Create(nameof(EmptyViewTemplate), typeof(DataTemplate), typeof(ItemsView), null);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BindableProperty.Create(nameof(RemainingItemsThresholdReachedCommand), typeof(ICommand), typeof(ItemsView), null);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandParameterProperty = BindableProperty.Create(nameof(RemainingItemsThresholdReachedCommandParameter), typeof(object), typeof(ItemsView), null);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);

        Element _emptyElement;

        internal ItemRows Rows { get; }

        protected ItemsView()
        {
            Rows = new ItemRows(CreateRow, (i, row) => AddLogical(row, RowOffset + i), row => RemoveLogical(row), () => { UpdateEmptyView(); RowsChanged(); });
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty); set => SetValue(RemainingItemsThresholdReachedCommandProperty, value); }
        public object RemainingItemsThresholdReachedCommandParameter { get => GetValue(RemainingItemsThresholdReachedCommandParameterProperty); set => SetValue(RemainingItemsThresholdReachedCommandParameterProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ItemsUpdatingScrollMode ItemsUpdatingScrollMode { get; set; }

        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;
        public event EventHandler RemainingItemsThresholdReached;
        public event EventHandler<ScrollToRequestEventArgs> ScrollToRequested;

        internal virtual int RowOffset => 0;
        internal virtual void RowsChanged() { }
        internal Element EmptyElement => _emptyElement;

        Element CreateRow(object item)
        {
            var template = ItemTemplate?.SelectDataTemplate(item, this);
            var row = template?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
            row.BindingContext = item;
            return row;
        }

        void UpdateEmptyView()
        {
            bool empty = Rows.Rows.Count == 0;
            if (_emptyElement != null && (!empty || !ReferenceEquals(_emptyElement.BindingContext, EmptyView) && !ReferenceEquals(_emptyElement, EmptyView)))
            {
                RemoveLogical(_emptyElement);
                _emptyElement = null;
            }
            if (empty && _emptyElement == null && EmptyView != null)
            {
                _emptyElement = EmptyView as Element ?? EmptyViewTemplate?.CreateContent() as Element ?? new Label { Text = EmptyView.ToString() };
                if (!(EmptyView is Element)) _emptyElement.BindingContext = EmptyView;
                AddLogical(_emptyElement);
            }
        }

        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(index, groupIndex, position, animate));
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(item, group, position, animate));

        public void SendRemainingItemsThresholdReached()
        {
            RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);
            var c = RemainingItemsThresholdReachedCommand;
            if (c != null && c.CanExecute(RemainingItemsThresholdReachedCommandParameter)) c.Execute(RemainingItemsThresholdReachedCommandParameter);
        }

        protected virtual void OnScrolled(ItemsViewScrolledEventArgs e) => Scrolled?.Invoke(this, e);

        /// <summary>The person tapped a row.</summary>
        internal virtual void NotifyRowTapped(int index) { }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public double HorizontalDelta { get; set; }
        public double VerticalDelta { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public int FirstVisibleItemIndex { get; set; }
        public int CenterItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public class ScrollToRequestEventArgs : EventArgs
    {
        public ScrollToRequestEventArgs(int index, int groupIndex, ScrollToPosition scrollToPosition, bool isAnimated) { Index = index; GroupIndex = groupIndex; ScrollToPosition = scrollToPosition; IsAnimated = isAnimated; }
        public ScrollToRequestEventArgs(object item, object group, ScrollToPosition scrollToPosition, bool isAnimated) { Item = item; Group = group; ScrollToPosition = scrollToPosition; IsAnimated = isAnimated; }
        public int Index { get; }
        public int GroupIndex { get; }
        public object Item { get; }
        public object Group { get; }
        public ScrollToPosition ScrollToPosition { get; }
        public bool IsAnimated { get; }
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
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(StructuredItemsView), null,
            propertyChanged: (b, o, n) => ((StructuredItemsView)b).SwapDecoration(n, true));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(StructuredItemsView), null,
            propertyChanged: (b, o, n) => ((StructuredItemsView)b).SwapDecoration(n, false));
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(StructuredItemsView), null);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(StructuredItemsView), null);
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView), LinearItemsLayout.Vertical);
        public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Create(nameof(ItemSizingStrategy), typeof(ItemSizingStrategy), typeof(StructuredItemsView), ItemSizingStrategy.MeasureAllItems);

        Element _header, _footer;

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty); set => SetValue(ItemSizingStrategyProperty, value); }

        internal override int RowOffset => _header != null ? 1 : 0;

        void SwapDecoration(object now, bool header)
        {
            RemoveLogical(header ? _header : _footer);
            Element el = now as Element;
            if (el == null && now != null)
            {
                el = (header ? HeaderTemplate : FooterTemplate)?.CreateContent() as Element ?? new Label { Text = now.ToString() };
                el.BindingContext = now;
            }
            if (header) { _header = el; AddLogical(el, 0); }
            else { _footer = el; AddLogical(el); }
        }
    }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).OnSelectedItemChanged(o, n));
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(SelectableItemsView), null, BindingMode.OneWay,
            defaultValueCreator: b => new ObservableCollection<object>());
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView), null);
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView), null);

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnSelectedItemChanged(object old, object now)
        {
            RaiseSelectionChanged(old == null ? new object[0] : new[] { old }, now == null ? new object[0] : new[] { now });
        }

        void RaiseSelectionChanged(IReadOnlyList<object> previous, IReadOnlyList<object> current)
        {
            OnSelectionChanged(new SelectionChangedEventArgs(previous, current));
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(previous, current));
            var c = SelectionChangedCommand;
            if (c != null && c.CanExecute(SelectionChangedCommandParameter)) c.Execute(SelectionChangedCommandParameter);
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs args) { }

        internal override void NotifyRowTapped(int index)
        {
            if (index < 0 || index >= Rows.Rows.Count) return;
            var item = Rows.Rows[index].Item;
            switch (SelectionMode)
            {
                case SelectionMode.Single:
                    SelectedItem = item;
                    break;
                case SelectionMode.Multiple:
                    var previous = SelectedItems.ToList();
                    if (!SelectedItems.Remove(item)) SelectedItems.Add(item);
                    RaiseSelectionChanged(previous, SelectedItems.ToList());
                    break;
            }
        }
    }

    public class GroupableItemsView : SelectableItemsView
    {
        public DataTemplate GroupHeaderTemplate { get; set; }
        public DataTemplate GroupFooterTemplate { get; set; }
    }

    public class ReorderableItemsView : GroupableItemsView
    {
        public bool CanReorderItems { get; set; }
        public bool CanMixGroups { get; set; }
        public event EventHandler ReorderCompleted;
    }

    public class CollectionView : ReorderableItemsView { }

    public class CurrentItemChangedEventArgs : EventArgs
    {
        public CurrentItemChangedEventArgs(object previousItem, object currentItem) { PreviousItem = previousItem; CurrentItem = currentItem; }
        public object PreviousItem { get; }
        public object CurrentItem { get; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int previousPosition, int currentPosition) { PreviousPosition = previousPosition; CurrentPosition = currentPosition; }
        public int PreviousPosition { get; }
        public int CurrentPosition { get; }
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnCurrentItemChanged(o, n));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnPositionChanged((int)o, (int)n));
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(LinearItemsLayout), typeof(CarouselView), (LinearItemsLayout)LinearItemsLayout.CarouselDefault);

        bool _syncing;

        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public LinearItemsLayout ItemsLayout { get => (LinearItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public IndicatorView IndicatorView { get; set; }

        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        internal override void RowsChanged()
        {
            if (Rows.Rows.Count == 0) return;
            int p = Math.Max(0, Math.Min(Position, Rows.Rows.Count - 1));
            if (!Equals(CurrentItem, Rows.Rows[p].Item)) { _syncing = true; try { CurrentItem = Rows.Rows[p].Item; Position = p; } finally { _syncing = false; } }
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

        void OnPositionChanged(int old, int now)
        {
            if (!_syncing && now >= 0 && now < Rows.Rows.Count) { _syncing = true; try { CurrentItem = Rows.Rows[now].Item; } finally { _syncing = false; } }
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(old, now));
        }

        public void ScrollTo(int index, bool animate) => Position = index;

        /// <summary>A tap on a carousel row shows that item.</summary>
        internal override void NotifyRowTapped(int index) => Position = index;
    }

    public class IndicatorView : View
    {
        public int Count { get; set; }
        public int Position { get; set; }
        public Color IndicatorColor { get; set; }
        public Color SelectedIndicatorColor { get; set; }
    }

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), default(IEnumerable),
            propertyChanged: (b, o, n) => GetController(b).SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), default(DataTemplate),
            propertyChanged: (b, o, n) => GetController(b).Reset());
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Layout<View>), default(DataTemplateSelector),
            propertyChanged: (b, o, n) => GetController(b).Reset());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => GetController(b).Reset());
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.CreateAttached("EmptyViewTemplate", typeof(DataTemplate), typeof(Layout<View>), null);
        static readonly BindableProperty ControllerProperty = BindableProperty.CreateAttached("BindableLayoutController", typeof(ItemRows), typeof(Layout<View>), null);

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);
        public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);
        public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);
        public static DataTemplate GetEmptyViewTemplate(BindableObject b) => (DataTemplate)b.GetValue(EmptyViewTemplateProperty);
        public static void SetEmptyViewTemplate(BindableObject b, DataTemplate value) => b.SetValue(EmptyViewTemplateProperty, value);

        static ItemRows GetController(BindableObject b)
        {
            if (b.GetValue(ControllerProperty) is ItemRows r) return r;
            var layout = b as Layout<View> ?? throw new InvalidOperationException("BindableLayout works on a Layout<View>");
            View empty = null;
            r = new ItemRows(
                item =>
                {
                    var template = (GetItemTemplate(layout) ?? GetItemTemplateSelector(layout))?.SelectDataTemplate(item, layout);
                    var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    return view;
                },
                (i, row) => layout.Children.Insert(Math.Min(i, layout.Children.Count), (View)row),
                row => layout.Children.Remove((View)row),
                () =>
                {
                    var rows = (ItemRows)layout.GetValue(ControllerProperty);
                    if (empty != null) { layout.Children.Remove(empty); empty = null; }
                    var ev = GetEmptyView(layout);
                    if (rows != null && rows.Rows.Count == 0 && ev != null)
                    {
                        empty = ev as View ?? GetEmptyViewTemplate(layout)?.CreateContent() as View ?? new Label { Text = ev.ToString() };
                        layout.Children.Add(empty);
                    }
                });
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
        public int GetGlobalIndexOfItem(object item) => _owner.Rows.Rows.ToList().FindIndex(r => Equals(r.Item, item));
        public TItem GetOrCreateContent(int index, object item) => this[index];
    }
}
