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

        /// <summary>
        /// A class style is keyed by its bare Class name. The indexer overwrites any entry with the
        /// same key. Xamarin.Forms instead keeps class styles under a prefixed key, and it throws
        /// when an implicit style's key is already present.
        /// </summary>
        public void Add(Style style) => this[style.Class ?? style.TargetType.FullName] = style;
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
    }

    /// <summary>A style as data: the text screen shows no colours or fonts, so styles are kept but not applied.</summary>
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public abstract class Behavior : BindableObject
    {
        internal Behavior(Type associatedType) { AssociatedType = associatedType; }
        protected Behavior() : this(typeof(BindableObject)) { }
        protected Type AssociatedType { get; }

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

        /// <summary>
        /// Nothing here stops a second attach, so OnAttached runs on every call. Xamarin.Forms
        /// returns early when the effect is already attached.
        /// </summary>
        internal void SendAttached(Element element)
        {
            Element = element;
            IsAttached = true;
            OnAttached();
        }

        /// <summary>
        /// Nothing here checks that the effect is attached, so OnDetached runs even if it never
        /// was. Xamarin.Forms returns early when the effect is not attached.
        /// </summary>
        internal void SendDetached()
        {
            OnDetached();
            IsAttached = false;
            Element = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetached() { }
    }

    public class RoutingEffect : Effect
    {
        /// <summary>
        /// The stub only records the id. No platform effect is looked up or wrapped, unlike
        /// Xamarin.Forms, whose RoutingEffect resolves its inner effect from the registered effects
        /// by this id.
        /// </summary>
        protected internal RoutingEffect(string effectId) { ResolveId = effectId; }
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
