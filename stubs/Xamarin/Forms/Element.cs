// Stand-in for Xamarin.Forms on this machine: the element tree (Element, VisualElement, View) with
// BindingContext inheritance, resources, styles, behaviours and effects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject, IElementController
    {

        Element _parent;
        readonly List<Element> _logicalChildren = new List<Element>();
        ObservableCollection<Effect> _effects;


        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                OnPropertyChanging(nameof(Parent));
                _parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                RefreshDynamicResources();
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public Element RealParent => _parent;

        public IList<Effect> Effects
        {
            get
            {
                if (_effects == null)
                {
                    _effects = new ObservableCollection<Effect>();
                    _effects.CollectionChanged += (s, e) =>
                    {
                        if (e.OldItems != null) foreach (Effect fx in e.OldItems) fx.SendDetached();
                        if (e.NewItems != null) foreach (Effect fx in e.NewItems) fx.SendAttached(this);
                    };
                }
                return _effects;
            }
        }

        /// <summary>The children this element holds, in order; the text screen walks them.</summary>
        public IReadOnlyList<Element> LogicalChildren => _logicalChildren;

        protected virtual void OnParentSet() { }

        /// <summary>
        /// Only sets the child's Parent here; Xamarin.Forms also raises ChildAdded and
        /// DescendantAdded, and this stub's Element declares neither event.
        /// </summary>
        protected virtual void OnChildAdded(Element child) => child.Parent = this;

        /// <summary>
        /// Parent is cleared only while it still points at this element, and none of the
        /// ChildRemoved or DescendantRemoved events that Xamarin.Forms raises are raised here.
        /// </summary>
        protected virtual void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            if (child.Parent == this) child.Parent = null;
        }

        /// <summary>Adds a logical child: parent set, binding context inherited.</summary>
        internal void AddLogical(Element child, int index = -1)
        {
            if (child == null) return;
            if (_logicalChildren.Contains(child)) return;
            if (index < 0 || index > _logicalChildren.Count) _logicalChildren.Add(child);
            else _logicalChildren.Insert(index, child);
            OnChildAdded(child);
        }

        internal void RemoveLogical(Element child)
        {
            if (child == null) return;
            int i = _logicalChildren.IndexOf(child);
            if (i < 0) return;
            _logicalChildren.RemoveAt(i);
            OnChildRemoved(child, i);
        }

        internal void MoveLogical(Element child, int newIndex)
        {
            if (!_logicalChildren.Remove(child)) return;
            _logicalChildren.Insert(Math.Min(newIndex, _logicalChildren.Count), child);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var c in _logicalChildren.ToArray()) SetInheritedBindingContext(c, BindingContext);
            foreach (var o in InheritingObjects()) SetInheritedBindingContext(o, BindingContext);
            base.OnBindingContextChanged();
        }

        /// <summary>Objects that are not children but take the element's binding context (toolbar items, context actions).</summary>
        internal virtual IEnumerable<BindableObject> InheritingObjects() => Array.Empty<BindableObject>();

        /// <summary>
        /// The walk is depth-first, with each child followed by its whole subtree. With children A
        /// (holding A1) and B, the order is A, A1, B. Xamarin.Forms walks breadth-first and would
        /// give A, B, A1.
        /// </summary>
        public IEnumerable<Element> Descendants()
        {
            foreach (var c in _logicalChildren)
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            SetDynamicResourceKey(property, key);
            DynamicResourceRegistry.Track(this);
            if (TryFindResource(key, out var v)) SetValueInternal(property, v, ValueSource.Resource);
        }

        internal void RefreshDynamicResources()
        {
            foreach (var kv in DynamicResourceKeys().ToList())
                if (TryFindResource(kv.Value, out var v)) SetValueInternal(kv.Key, v, ValueSource.Resource);
        }

        internal virtual ResourceDictionary OwnResources => null;

        public bool TryFindResource(string key, out object value)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var r = e.OwnResources;
                if (r != null && r.TryGetValue(key, out value)) return true;
            }
            var app = Application.Current;
            if (app != null && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public override string ToString() => GetType().Name;
    }

    public interface IElementController { }



    /// <summary>Keeps the elements that use dynamic resources so a resource change reaches them.</summary>
    static class DynamicResourceRegistry
    {
        static readonly List<WeakReference<Element>> Elements = new List<WeakReference<Element>>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Element, object> Tracked = new System.Runtime.CompilerServices.ConditionalWeakTable<Element, object>();
        static int _pruneAt = 1024;

        public static void Track(Element e)
        {
            lock (Elements)
            {
                if (Tracked.TryGetValue(e, out _)) return;
                Tracked.Add(e, null);
                if (Elements.Count >= _pruneAt)
                {
                    Elements.RemoveAll(w => !w.TryGetTarget(out _));
                    _pruneAt = Math.Max(1024, Elements.Count * 2);
                }
                Elements.Add(new WeakReference<Element>(e));
            }
        }

        public static void Refresh()
        {
            List<Element> live = new List<Element>();
            lock (Elements)
                foreach (var w in Elements) if (w.TryGetTarget(out var x)) live.Add(x);
            foreach (var e in live) e.RefreshDynamicResources();
        }
    }

    public abstract class NavigableElement : Element
    {
        public INavigation Navigation => NavigationProxy.For(this);
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public interface IVisual { }

    public static class VisualMarker
    {
        sealed class Marker : IVisual { public string Name; public override string ToString() => Name; }
        public static IVisual MatchParent { get; } = new Marker { Name = "MatchParent" };
        public static IVisual Default { get; } = new Marker { Name = "Default" };
        public static IVisual Material { get; } = new Marker { Name = "Material" };
    }

    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty VisualProperty = BindableProperty.Create(nameof(Visual), typeof(IVisual), typeof(VisualElement), VisualMarker.MatchParent);
        public static readonly BindableProperty ClipProperty = BindableProperty.Create(nameof(Clip), typeof(Geometry), typeof(VisualElement), null);
        static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

        ObservableCollection<Behavior> _behaviors;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public IVisual Visual { get => (IVisual)GetValue(VisualProperty); set => SetValue(VisualProperty, value); }
        public Geometry Clip { get => (Geometry)GetValue(ClipProperty); set => SetValue(ClipProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        /// <summary>No layout runs: the size is unknown (-1), as before a first layout pass.</summary>
        public double Height => -1;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public IList<Behavior> Behaviors
        {
            get
            {
                if (_behaviors == null)
                {
                    _behaviors = new ObservableCollection<Behavior>();
                    _behaviors.CollectionChanged += (s, e) =>
                    {
                        if (e.OldItems != null) foreach (Behavior b in e.OldItems) b.DetachFrom(this);
                        if (e.NewItems != null) foreach (Behavior b in e.NewItems) b.AttachTo(this);
                    };
                }
                return _behaviors;
            }
        }

        /// <summary>
        /// Focus is settled in process, with no renderer involved. A disabled or hidden element is
        /// refused, the one element held in FocusTracker is unfocused first, and IsFocused and
        /// Focused change at once. Xamarin.Forms instead raises a focus-change request and returns
        /// what the platform reports.
        /// </summary>
        public bool Focus()
        {
            if (!IsEnabled || !IsVisible) return false;
            var current = FocusTracker.Current;
            if (current == this) return true;
            current?.Unfocus();
            FocusTracker.Current = this;
            SetValue(IsFocusedPropertyKey, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// IsFocused is set to false and Unfocused is raised directly. Xamarin.Forms only asks the
        /// platform to drop focus.
        /// </summary>
        public void Unfocus()
        {
            if (!IsFocused) return;
            if (FocusTracker.Current == this) FocusTracker.Current = null;
            SetValue(IsFocusedPropertyKey, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    static class FocusTracker
    {
        static VisualElement _current;
        public static VisualElement Current { get => _current; set => _current = value; }
    }

    public class View : VisualElement, IViewController
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }

    public interface IViewController { }


}
