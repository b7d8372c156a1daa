// Stand-in for Xamarin.Forms on this machine: resources, styles, setters, triggers, behaviours and effects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();

        public ResourceDictionary()
        {
            _merged.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (ResourceDictionary d in e.NewItems) d.ValuesChanged += OnChanged;
                if (e.OldItems != null) foreach (ResourceDictionary d in e.OldItems) d.ValuesChanged -= OnChanged;
                OnChanged(this, EventArgs.Empty);
            };
        }

        internal event EventHandler ValuesChanged;
        void OnChanged(object s, EventArgs e) => ValuesChanged?.Invoke(this, EventArgs.Empty);

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;
        public Type MergedWith { get; set; }
        public Uri Source { get; set; }

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set { _inner[key] = value; OnChanged(this, EventArgs.Empty); }
        }

        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public int Count => _inner.Count;
        public bool IsReadOnly => false;

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
            OnChanged(this, EventArgs.Empty);
        }

        public void Add(Style style) => this[style.Class ?? style.TargetType.FullName] = style;
        public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);
        public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        public void Clear() { _inner.Clear(); OnChanged(this, EventArgs.Empty); }
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        public bool ContainsKey(string key) => _inner.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        public bool Remove(string key) { var r = _inner.Remove(key); OnChanged(this, EventArgs.Empty); return r; }
        public bool Remove(KeyValuePair<string, object> item) => Remove(item.Key);

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value)) return true;
            foreach (var m in _merged.Reverse())
                if (m.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }

        internal object Apply(BindableObject target, bool fromTrigger = false)
        {
            var old = target.GetValue(Property);
            if (Value is DynamicResource dr && target is Element e) e.SetDynamicResource(Property, dr.Key);
            else if (Value is BindingBase b) target.SetBinding(Property, b is Binding bb ? bb.Clone() : b);
            else target.SetValueInternal(Property, Value, fromTrigger ? BindableObject.ValueSource.Trigger : BindableObject.ValueSource.Style);
            return old;
        }
    }

    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();

        internal void Apply(VisualElement target)
        {
            BasedOn?.Apply(target);
            foreach (var s in Setters) s.Apply(target);
            foreach (var b in Behaviors) target.Behaviors.Add(b);
            foreach (var t in Triggers) target.Triggers.Add(t);
        }

        internal void UnApply(VisualElement target)
        {
            foreach (var b in Behaviors) target.Behaviors.Remove(b);
            foreach (var t in Triggers) target.Triggers.Remove(t);
            BasedOn?.UnApply(target);
        }
    }

    public abstract class TriggerBase : BindableObject
    {
        protected TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerAction> EnterActions { get; } = new List<TriggerAction>();
        public IList<TriggerAction> ExitActions { get; } = new List<TriggerAction>();
        public bool IsSealed { get; set; }

        sealed class State { public bool Active; public Dictionary<Setter, object> Saved = new Dictionary<Setter, object>(); public Action Detach; }
        readonly Dictionary<VisualElement, State> _states = new Dictionary<VisualElement, State>();

        internal void AttachTo(VisualElement target)
        {
            var st = new State();
            _states[target] = st;
            st.Detach = Watch(target, () => Evaluate(target));
            Evaluate(target);
        }

        internal void DetachFrom(VisualElement target)
        {
            if (!_states.TryGetValue(target, out var st)) return;
            st.Detach?.Invoke();
            if (st.Active) Deactivate(target, st);
            _states.Remove(target);
        }

        void Evaluate(VisualElement target)
        {
            if (!_states.TryGetValue(target, out var st)) return;
            bool now = IsTrue(target);
            if (now == st.Active) return;
            if (now)
            {
                st.Active = true;
                foreach (var s in Setters) st.Saved[s] = s.Apply(target, fromTrigger: true);
                foreach (var a in EnterActions) a.Invoke(target);
            }
            else Deactivate(target, st);
        }

        void Deactivate(VisualElement target, State st)
        {
            st.Active = false;
            foreach (var s in Setters)
                if (st.Saved.TryGetValue(s, out var old)) target.SetValueInternal(s.Property, old, BindableObject.ValueSource.Trigger);
            st.Saved.Clear();
            foreach (var a in ExitActions) a.Invoke(target);
        }

        internal abstract bool IsTrue(VisualElement target);
        internal abstract Action Watch(VisualElement target, Action changed);

        internal static bool ValueMatches(object current, object expected)
        {
            if (Equals(current, expected)) return true;
            if (current == null || expected == null) return false;
            return Equals(TypeConversion.Convert(expected, current.GetType()), current);
        }
    }

    public abstract class TriggerAction
    {
        protected TriggerAction(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        protected abstract void Invoke(object sender);
        internal void Invoke(VisualElement sender) => Invoke((object)sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected TriggerAction() : base(typeof(T)) { }
        protected override void Invoke(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    public sealed class Trigger : TriggerBase
    {
        public Trigger(Type targetType) : base(targetType) { }
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override bool IsTrue(VisualElement target) => Property != null && ValueMatches(target.GetValue(Property), Value);

        internal override Action Watch(VisualElement target, Action changed)
        {
            System.ComponentModel.PropertyChangedEventHandler h = (s, e) => { if (e.PropertyName == Property?.PropertyName) changed(); };
            target.PropertyChanged += h;
            return () => target.PropertyChanged -= h;
        }
    }

    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) : base(targetType) { }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        static readonly BindableProperty ProbeProperty = BindableProperty.CreateAttached("DataTriggerProbe", typeof(object), typeof(DataTrigger), null);

        sealed class Probe : BindableObject { }
        readonly Dictionary<VisualElement, Probe> _probes = new Dictionary<VisualElement, Probe>();

        internal override bool IsTrue(VisualElement target)
            => _probes.TryGetValue(target, out var p) && ValueMatches(p.GetValue(ProbeProperty), Value);

        internal override Action Watch(VisualElement target, Action changed)
        {
            var probe = new Probe();
            _probes[target] = probe;
            var binding = Binding is Binding b ? b.Clone() : Binding;
            probe.PropertyChanged += (s, e) => { if (e.PropertyName == ProbeProperty.PropertyName) changed(); };
            EventHandler ctx = (s, e) => SetInheritedBindingContext(probe, target.BindingContext);
            target.BindingContextChanged += ctx;
            SetInheritedBindingContext(probe, target.BindingContext);
            if (binding != null) probe.SetBinding(ProbeProperty, binding);
            return () => { target.BindingContextChanged -= ctx; _probes.Remove(target); };
        }
    }

    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    public abstract class Behavior : BindableObject, IAttachedObject
    {
        internal Behavior(Type associatedType) { AssociatedType = associatedType; }
        protected Behavior() : this(typeof(BindableObject)) { }
        protected Type AssociatedType { get; }

        void IAttachedObject.AttachTo(BindableObject bindable) => AttachTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => DetachFrom(bindable);

        internal void AttachTo(BindableObject bindable)
        {
            if (bindable == null) throw new ArgumentNullException(nameof(bindable));
            if (!AssociatedType.IsInstanceOfType(bindable)) throw new InvalidOperationException("bindable not an instance of AssociatedType");
            OnAttachedTo(bindable);
        }

        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public abstract class Effect
    {
        internal Effect() { }
        public Element Element { get; private set; }
        public bool IsAttached { get; private set; }
        public string ResolveId { get; internal set; }

        internal void SendAttached(Element element)
        {
            Element = element;
            IsAttached = true;
            OnAttached();
        }

        internal void SendDetached()
        {
            OnDetached();
            IsAttached = false;
            Element = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetached() { }

        public static Effect Resolve(string name) => new RoutingEffect(name);
    }

    public class RoutingEffect : Effect
    {
        protected internal RoutingEffect(string effectId) { ResolveId = effectId; }
    }

    public class ExportEffectAttribute : Attribute
    {
        public ExportEffectAttribute(Type effectType, string uniqueName) { Type = effectType; Id = uniqueName; }
        internal Type Type { get; }
        internal string Id { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResolutionGroupNameAttribute : Attribute
    {
        public ResolutionGroupNameAttribute(string name) { ShortName = name; }
        internal string ShortName { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>A setter value that reads a resource by key and follows its changes.</summary>
    public class DynamicResource
    {
        public DynamicResource(string key) { Key = key; }
        public string Key { get; }
    }
}
