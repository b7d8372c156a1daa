// Stand-in for Xamarin.Forms on this machine: bindable properties, the value store and bindings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public static readonly object UnsetValue = new object();

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal bool IsAttached { get; }
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal ValidateValueDelegate ValidateValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode,
            ValidateValueDelegate validate, BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing,
            CoerceValueDelegate coerce, CreateDefaultValueDelegate creator, bool readOnly, bool attached)
        {
            // The arguments go unchecked here. A null name, returnType or declaringType is
            // accepted, and so is a defaultValue that is not of returnType; Xamarin.Forms throws
            // ArgumentNullException for the nulls and ArgumentException for the mismatched
            // default. A null returnType with a null default fails a few lines down with
            // NullReferenceException.
            PropertyName = name;
            ReturnType = returnType;
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
            ValidateValue = validate;
            PropertyChanged = changed;
            PropertyChanging = changing;
            CoerceValue = coerce;
            DefaultValueCreator = creator;
            IsReadOnly = readOnly;
            IsAttached = attached;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode,
                validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        internal object ConvertIn(object value)
        {
            // A null passes through unchanged even for a non-nullable value type, so SetValue
            // stores null there and a later cast of GetValue fails. Xamarin.Forms refuses such a
            // value with a logged warning and keeps the old one.
            if (value == null || ReturnType.IsInstanceOfType(value)) return value;
            return TypeConversion.Convert(value, ReturnType);
        }

        public override string ToString() => PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { BindableProperty = property; }
        public BindableProperty BindableProperty { get; }
    }

    /// <summary>Converts values between the types the bindings meet (numbers, strings, enums, nullables).</summary>
    static class TypeConversion
    {
        public static object Convert(object value, Type target)
        {
            if (value == null) return target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
            if (target.IsInstanceOfType(value)) return value;
            var t = Nullable.GetUnderlyingType(target) ?? target;
            try
            {
                if (t == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
                if (t.IsEnum) return value is string s ? Enum.Parse(t, s) : Enum.ToObject(t, value);
                if (value is string str)
                {
                    if (str.Length == 0 && t.IsValueType) return Nullable.GetUnderlyingType(target) != null ? null : Activator.CreateInstance(t);
                    if (t == typeof(Color)) return Color.FromHex(str);
                    if (t == typeof(ImageSource)) return ImageSource.FromFile(str);
                    if (t == typeof(Thickness)) return Thickness.Parse(str);
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                    return System.Convert.ChangeType(value, t, CultureInfo.CurrentCulture);
                var op = FindImplicit(value.GetType(), t);
                if (op != null) return op.Invoke(null, new[] { value });
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
            }
            return value;
        }

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var owner in new[] { to, from })
                foreach (var m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextPropertyChanged());

        sealed class Slot
        {
            public object Value;
            public bool IsSet;
            public bool FromInheritance;
            public BindingBase Binding;
            public string DynamicResourceKey;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _inheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty p, bool create)
        {
            if (_slots.TryGetValue(p, out var s) || !create) return s;
            s = new Slot { Value = p.DefaultValueCreator != null ? p.DefaultValueCreator(this) : p.DefaultValue };
            _slots[p] = s;
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var s = GetSlot(property, property.DefaultValueCreator != null);
            return s != null ? s.Value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueInternal(property, value, ValueSource.Local);
        }

        /// <summary>
        /// There is no null check, so a null key throws NullReferenceException here, while
        /// Xamarin.Forms throws ArgumentNullException.
        /// </summary>
        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueInternal(propertyKey.BindableProperty, value, ValueSource.Local);

        /// <summary>Sets the value as the platform does: the bindings on the property stay unless the flags clear them.</summary>
        public void SetValueCore(BindableProperty property, object value, Xamarin.Forms.Internals.SetValueFlags attributes = Xamarin.Forms.Internals.SetValueFlags.None)
        {
            var s = GetSlot(property, true);
            if ((attributes & Xamarin.Forms.Internals.SetValueFlags.ClearDynamicResource) != 0) s.DynamicResourceKey = null;
            var b = s.Binding;
            if (b != null)
            {
                var mode = b.EffectiveMode(property);
                bool oneWay = mode == BindingMode.OneWay || mode == BindingMode.OneTime;
                if (oneWay && (attributes & Xamarin.Forms.Internals.SetValueFlags.ClearOneWayBindings) != 0
                    || !oneWay && (attributes & Xamarin.Forms.Internals.SetValueFlags.ClearTwoWayBindings) != 0)
                    RemoveBinding(property);
            }
            SetValueInternal(property, value, ValueSource.Core);
        }

        internal enum ValueSource { Local, Binding, Inherited, Core, Resource }

        internal void SetValueInternal(BindableProperty property, object value, ValueSource source)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            value = property.ConvertIn(value);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            // A value that ConvertIn could not turn into ReturnType is replaced by DefaultValue
            // for binding and resource sets and throws ArgumentException for every other source.
            // Xamarin.Forms instead logs a warning and leaves the stored value unchanged in both
            // cases.
            if (value != null && !property.ReturnType.IsInstanceOfType(value))
            {
                if (source == ValueSource.Binding || source == ValueSource.Resource) value = property.DefaultValue;
                else throw new ArgumentException($"Value {value} is an invalid value for {property.PropertyName}", nameof(value));
            }
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            var s = GetSlot(property, true);
            if (source == ValueSource.Inherited && s.IsSet && !s.FromInheritance) return;
            if (source == ValueSource.Local && s.DynamicResourceKey != null) s.DynamicResourceKey = null;
            var binding = s.Binding;
            if (source == ValueSource.Local && binding != null)
            {
                var mode = binding.EffectiveMode(property);
                if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) { s.Binding = null; binding.Unapply(this, property); binding = null; }
            }
            s.IsSet = true;
            s.FromInheritance = source == ValueSource.Inherited;
            bool changed = Store(property, s, value);
            if (changed && source != ValueSource.Binding && binding != null) binding.TargetChanged(this, property);
        }

        bool Store(BindableProperty property, Slot s, object value)
        {
            var old = s.Value;
            if (property == BindingContextProperty ? ReferenceEquals(old, value) : Equals(old, value)) return false;
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            s.Value = value;
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
            return true;
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var s = GetSlot(targetProperty, true);
            s.Binding?.Unapply(this, targetProperty);
            s.DynamicResourceKey = null;
            s.Binding = binding;
            binding.Apply(this, targetProperty, BindingSourceFor(targetProperty));
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s?.Binding == null) return;
            s.Binding.Unapply(this, property);
            s.Binding = null;
        }

        object BindingSourceFor(BindableProperty property) => property == BindingContextProperty ? _inheritedContext : BindingContext;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable._inheritedContext = value;
            var s = bindable.GetSlot(BindingContextProperty, true);
            if (s.Binding != null) { s.Binding.Apply(bindable, BindingContextProperty, value); return; }
            if (s.IsSet && !s.FromInheritance) return;
            bindable.SetValueInternal(BindingContextProperty, value, ValueSource.Inherited);
        }

        void BindingContextPropertyChanged()
        {
            var ctx = BindingContext;
            foreach (var kv in new List<KeyValuePair<BindableProperty, Slot>>(_slots))
                if (kv.Key != BindingContextProperty && kv.Value.Binding != null)
                    kv.Value.Binding.Apply(this, kv.Key, ctx);
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        internal void SetDynamicResourceKey(BindableProperty property, string key)
        {
            var s = GetSlot(property, true);
            s.Binding?.Unapply(this, property);
            s.Binding = null;
            s.DynamicResourceKey = key;
        }

        internal IEnumerable<KeyValuePair<BindableProperty, string>> DynamicResourceKeys()
        {
            foreach (var kv in _slots)
                if (kv.Value.DynamicResourceKey != null) yield return new KeyValuePair<BindableProperty, string>(kv.Key, kv.Value.DynamicResourceKey);
        }
    }

    public abstract class BindingBase
    {
        BindingMode _mode;
        /// <summary>
        /// The setter takes any value and can be changed after the binding is applied.
        /// Xamarin.Forms throws ArgumentException for a value outside BindingMode, and throws
        /// InvalidOperationException once the binding is in use, as it also does for StringFormat,
        /// TargetNullValue and FallbackValue.
        /// </summary>
        public BindingMode Mode { get => _mode; set => _mode = value; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        internal BindingMode EffectiveMode(BindableProperty p) => Mode == BindingMode.Default ? p.DefaultBindingMode : Mode;

        internal abstract void Apply(BindableObject target, BindableProperty property, object context);
        internal abstract void Unapply(BindableObject target, BindableProperty property);
        internal abstract void TargetChanged(BindableObject target, BindableProperty property);

        internal object FormatForTarget(object value, Type targetType)
        {
            if (value == null && TargetNullValue != null) return TargetNullValue;
            if (StringFormat != null && value != null && targetType == typeof(string))
                return string.Format(CultureInfo.CurrentCulture, StringFormat, value);
            return value;
        }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        // One applied instance per target: a Binding object may be shared by templates, so the state lives in an Applied.
        readonly List<Applied> _applied = new List<Applied>();

        internal override void Apply(BindableObject target, BindableProperty property, object context)
        {
            var a = _applied.Find(x => x.Target == target && x.Property == property);
            if (a == null) { a = new Applied(this, target, property); _applied.Add(a); }
            a.Attach(Source ?? context, Source != null);
        }

        internal override void Unapply(BindableObject target, BindableProperty property)
        {
            var a = _applied.Find(x => x.Target == target && x.Property == property);
            if (a == null) return;
            a.Detach();
            _applied.Remove(a);
        }

        internal override void TargetChanged(BindableObject target, BindableProperty property)
            => _applied.Find(x => x.Target == target && x.Property == property)?.TargetChanged();

        internal Binding Clone() => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source)
        { TargetNullValue = TargetNullValue, FallbackValue = FallbackValue };

        sealed class Applied
        {
            readonly Binding _b;
            public readonly BindableObject Target;
            public readonly BindableProperty Property;
            readonly string[] _parts;
            readonly List<(INotifyPropertyChanged src, PropertyChangedEventHandler h)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
            object _root;
            bool _fixedSource;
            bool _updating;

            public Applied(Binding b, BindableObject target, BindableProperty property)
            {
                _b = b; Target = target; Property = property;
                // A null or blank path binds to the source itself here, while the Xamarin.Forms
                // Binding constructor throws for a null path and for an empty or whitespace one.
                var path = string.IsNullOrWhiteSpace(b.Path) ? SelfPath : b.Path.Trim();
                _parts = path == SelfPath ? new string[0] : path.Split('.');
            }

            public void Attach(object root, bool fixedSource)
            {
                if (_fixedSource && !fixedSource) return;
                _fixedSource = fixedSource;
                _root = root;
                Resubscribe();
                var mode = _b.EffectiveMode(Property);
                if (mode == BindingMode.OneWayToSource) { TargetChanged(); return; }
                PushToTarget();
            }

            public void Detach()
            {
                foreach (var (src, h) in _subs) src.PropertyChanged -= h;
                _subs.Clear();
                _root = null;
            }

            void Resubscribe()
            {
                foreach (var (src, h) in _subs) src.PropertyChanged -= h;
                _subs.Clear();
                var mode = _b.EffectiveMode(Property);
                if (mode == BindingMode.OneTime) return;
                object cur = _root;
                for (int i = 0; i < _parts.Length && cur != null; i++)
                {
                    var name = PartName(_parts[i]);
                    if (cur is INotifyPropertyChanged npc)
                    {
                        int level = i;
                        PropertyChangedEventHandler h = (s, e) =>
                        {
                            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || e.PropertyName == name + "[]" || _parts[level].StartsWith("["))
                                SourceChanged(level);
                        };
                        npc.PropertyChanged += h;
                        _subs.Add((npc, h));
                    }
                    cur = ReadPart(cur, _parts[i]);
                }
            }

            void SourceChanged(int level)
            {
                if (_updating) return;
                if (level < _parts.Length - 1) Resubscribe();
                var mode = _b.EffectiveMode(Property);
                if (mode == BindingMode.OneWay || mode == BindingMode.TwoWay || mode == BindingMode.Default)
                {
                    if (Xamarin.Forms.Internals.UiLoop.IsUiThreadOrNone) PushToTarget();
                    else Xamarin.Forms.Internals.UiLoop.Post(PushToTarget);
                }
            }

            static string PartName(string part)
            {
                int i = part.IndexOf('[');
                return i < 0 ? part : part.Substring(0, i);
            }

            static object ReadPart(object obj, string part)
            {
                if (obj == null) return null;
                var name = PartName(part);
                if (name.Length > 0)
                {
                    var pi = FindProperty(obj.GetType(), name);
                    if (pi != null) obj = pi.GetValue(obj);
                    else
                    {
                        var fi = obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
                        if (fi == null) return BindableProperty.UnsetValue;
                        obj = fi.GetValue(obj);
                    }
                }
                int b = part.IndexOf('[');
                if (b >= 0 && obj != null)
                {
                    var idx = part.Substring(b + 1, part.IndexOf(']') - b - 1);
                    if (obj is System.Collections.IList list && int.TryParse(idx, out int n)) return n < list.Count ? list[n] : null;
                    if (obj is System.Collections.IDictionary dict) return dict.Contains(idx) ? dict[idx] : null;
                    var indexer = obj.GetType().GetProperty("Item");
                    if (indexer != null) return indexer.GetValue(obj, new object[] { TypeConversion.Convert(idx, indexer.GetIndexParameters()[0].ParameterType) });
                }
                return obj;
            }

            static PropertyInfo FindProperty(Type t, string name)
            {
                try { return t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance); }
                catch (AmbiguousMatchException)
                {
                    for (var x = t; x != null; x = x.BaseType)
                    {
                        var p = x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                        if (p != null) return p;
                    }
                    return null;
                }
            }

            void PushToTarget()
            {
                if (_root == null && _parts.Length > 0 && !_fixedSource) { SetTarget(Property.DefaultValue, raw: true); return; }
                object v = _root;
                foreach (var p in _parts)
                {
                    v = ReadPart(v, p);
                    if (v == BindableProperty.UnsetValue) break;
                    if (v == null) break;
                }
                if (v == BindableProperty.UnsetValue) { SetTarget(_b.FallbackValue ?? Property.DefaultValue, raw: true); return; }
                if (_b.Converter != null)
                    v = _b.Converter.Convert(v, Property.ReturnType, _b.ConverterParameter, CultureInfo.CurrentUICulture);
                if (v == BindableProperty.UnsetValue) { SetTarget(_b.FallbackValue ?? Property.DefaultValue, raw: true); return; }
                v = _b.FormatForTarget(v, Property.ReturnType);
                SetTarget(v, raw: false);
            }

            void SetTarget(object v, bool raw)
            {
                _updating = true;
                try { Target.SetValueInternal(Property, v, BindableObject.ValueSource.Binding); }
                finally { _updating = false; }
            }

            public void TargetChanged()
            {
                if (_updating) return;
                var mode = _b.EffectiveMode(Property);
                if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
                if (_parts.Length == 0 || _root == null) return;
                object owner = _root;
                for (int i = 0; i < _parts.Length - 1 && owner != null; i++) owner = ReadPart(owner, _parts[i]);
                if (owner == null || owner == BindableProperty.UnsetValue) return;
                var last = _parts[_parts.Length - 1];
                object value = Target.GetValue(Property);
                var pi = FindProperty(owner.GetType(), PartName(last));
                // A path that ends in an indexer, such as Items[2], is never written back to the
                // source here, while Xamarin.Forms writes it through the indexer setter.
                if (pi == null || !pi.CanWrite || last.Contains("[")) return;
                if (_b.Converter != null)
                    value = _b.Converter.ConvertBack(value, pi.PropertyType, _b.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == BindableProperty.UnsetValue) return;
                if (value == null && pi.PropertyType.IsValueType && Nullable.GetUnderlyingType(pi.PropertyType) == null) return;
                if (_b.StringFormat == null || pi.PropertyType == typeof(string) || value == null || pi.PropertyType.IsInstanceOfType(value))
                    value = TypeConversion.Convert(value, pi.PropertyType);
                else return;
                if (value != null && !pi.PropertyType.IsInstanceOfType(value)) return;
                _updating = true;
                try { if (!Equals(pi.GetValue(owner), value)) pi.SetValue(owner, value); }
                finally { _updating = false; }
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    [Flags]
    public enum SetValueFlags { None = 0, ClearOneWayBindings = 1 << 0, ClearTwoWayBindings = 1 << 1, ClearDynamicResource = 1 << 2 }
}
