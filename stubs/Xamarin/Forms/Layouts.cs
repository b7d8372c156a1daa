// Stand-in for Xamarin.Forms on this machine: layouts that hold their children (no measuring, no pixels).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>A list whose items become logical children of its owner.</summary>
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element _owner;
        internal ElementCollection(Element owner) { _owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _owner.AddLogical(item, index);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.RemoveLogical(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            _owner.RemoveLogical(old);
            _owner.AddLogical(item, index);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            var item = this[oldIndex];
            base.MoveItem(oldIndex, newIndex);
            _owner.MoveLogical(item, newIndex);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var o in old) _owner.RemoveLogical(o);
        }
    }

    public abstract class Layout : View, ILayout
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }


        /// <summary>Children in reading order, for the text screen.</summary>
        internal virtual IEnumerable<Element> VisibleOrder => LogicalChildren;
    }

    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> _children;

        protected Layout()
        {
            _children = new ElementCollection<T>(this);
            _children.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (T v in e.NewItems) OnAdded(v);
                if (e.OldItems != null) foreach (T v in e.OldItems) OnRemoved(v);
            };
        }

        public IList<T> Children => _children;

        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }
    }

    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((ContentView)b).SwapChild((View)o, (View)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        void SwapChild(View old, View now)
        {
            RemoveLogical(old);
            AddLogical(now);
        }
    }



    public class Frame : ContentView
    {
        public Frame() { Padding = new Thickness(20); }
    }

    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => { var s = (ScrollView)b; s.RemoveLogical((View)o); s.AddLogical((View)n); });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public abstract class DefinitionCollection<T> : IList<T> where T : IDefinition
    {
        readonly List<T> _list = new List<T>();
        protected DefinitionCollection() { }
        public T this[int index] { get => _list[index]; set { _list[index] = value; Changed(); } }
        public int Count => _list.Count;
        public bool IsReadOnly => false;
        public void Add(T item) { _list.Add(item); Changed(); }
        public void Clear() { _list.Clear(); Changed(); }
        public bool Contains(T item) => _list.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _list.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public int IndexOf(T item) => _list.IndexOf(item);
        public void Insert(int index, T item) { _list.Insert(index, item); Changed(); }
        public bool Remove(T item) { var r = _list.Remove(item); Changed(); return r; }
        public void RemoveAt(int index) { _list.RemoveAt(index); Changed(); }
        /// <summary>
        /// Changed does nothing in this stub, so adding, removing or replacing a row or column
        /// definition raises no event; in Xamarin.Forms a change to the collection raises
        /// ItemSizeChanged, which makes the owning Grid lay itself out again.
        /// </summary>
        void Changed() { }
    }

    public interface IDefinition { }

    public sealed class RowDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public RowDefinition() { }
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public ColumnDefinition() { }
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
        public RowDefinitionCollection() { }
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
        public ColumnDefinitionCollection() { }
    }

    public partial class Grid : Layout<View>, IGridController
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());

        readonly GridElementCollection _gridChildren;

        public Grid() { _gridChildren = new GridElementCollection(this, base.Children); }

        public new IGridList<View> Children => _gridChildren;
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        internal override IEnumerable<Element> VisibleOrder
            => LogicalChildren.Select((c, i) => (c, i)).OrderBy(x => GetRow(x.c)).ThenBy(x => GetColumn(x.c)).ThenBy(x => x.i).Select(x => x.c);

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
        }

        sealed class GridElementCollection : IGridList<View>
        {
            readonly Grid _grid;
            readonly IList<View> _inner;
            public GridElementCollection(Grid grid, IList<View> inner) { _grid = grid; _inner = inner; }

            public View this[int index] { get => _inner[index]; set => _inner[index] = value; }
            public int Count => _inner.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => _inner.Add(item);
            /// <summary>
            /// Negative left or top values are stored as given here, while Xamarin.Forms throws
            /// ArgumentOutOfRangeException for them; Xamarin.Forms also sets RowSpan and ColumnSpan
            /// to 1 on this call, whereas this stub leaves any spans already set on the view
            /// unchanged.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetRow(view, top); SetColumn(view, left);
                _inner.Add(view);
            }
            public void Clear() => _inner.Clear();
            public bool Contains(View item) => _inner.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => _inner.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => _inner.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            public int IndexOf(View item) => _inner.IndexOf(item);
            public void Insert(int index, View item) => _inner.Insert(index, item);
            public bool Remove(View item) => _inner.Remove(item);
            public void RemoveAt(int index) => _inner.RemoveAt(index);
        }
    }

    public interface IGridController { }

    public enum FlexJustify { Start = 1, Center = 2, End = 3, SpaceBetween = 4, SpaceAround = 5, SpaceEvenly = 6 }
    public enum FlexAlignContent { Stretch, Center, Start, End, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum FlexAlignSelf { Auto, Stretch, Center, Start, End }

    public struct FlexBasis : IEquatable<FlexBasis>
    {
        public FlexBasis(float length, bool isRelative = false) { Length = length; IsRelative = isRelative; IsAuto = false; }
        public static FlexBasis Auto => new FlexBasis { IsAuto = true };
        public float Length { get; private set; }
        public bool IsRelative { get; private set; }
        internal bool IsAuto { get; private set; }
        public bool Equals(FlexBasis o) => Length == o.Length && IsRelative == o.IsRelative && IsAuto == o.IsAuto;
        public override bool Equals(object obj) => obj is FlexBasis b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(Length, IsRelative, IsAuto);
    }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty JustifyContentProperty = BindableProperty.Create(nameof(JustifyContent), typeof(FlexJustify), typeof(FlexLayout), FlexJustify.Start);
        public static readonly BindableProperty AlignContentProperty = BindableProperty.Create(nameof(AlignContent), typeof(FlexAlignContent), typeof(FlexLayout), FlexAlignContent.Stretch);
        public static readonly BindableProperty AlignSelfProperty = BindableProperty.CreateAttached("AlignSelf", typeof(FlexAlignSelf), typeof(FlexLayout), FlexAlignSelf.Auto);
        public static readonly BindableProperty BasisProperty = BindableProperty.CreateAttached("Basis", typeof(FlexBasis), typeof(FlexLayout), FlexBasis.Auto);

        public FlexJustify JustifyContent { get => (FlexJustify)GetValue(JustifyContentProperty); set => SetValue(JustifyContentProperty, value); }
        public FlexAlignContent AlignContent { get => (FlexAlignContent)GetValue(AlignContentProperty); set => SetValue(AlignContentProperty, value); }

        public static void SetAlignSelf(BindableObject bindable, FlexAlignSelf value) => bindable.SetValue(AlignSelfProperty, value);
        public static void SetBasis(BindableObject bindable, FlexBasis value) => bindable.SetValue(BasisProperty, value);
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }
}
