// Stand-in for Xamarin.Forms on this machine: the platform side (Forms.Init, ExportRenderer, the NavigationPage
// renderer that sees each push and pop first), plus the shapes, XAML and platform-configuration names the app uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public abstract class HandlerAttribute : Attribute
    {
        protected HandlerAttribute(Type handler, Type target) { HandlerType = handler; TargetType = target; }
        internal Type HandlerType { get; }
        internal Type TargetType { get; }
    }

    /// <summary>[assembly: ExportRenderer(typeof(View), typeof(Renderer))]: Forms.Init registers it.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();

        public static bool IsInitialized { get; private set; }

        /// <summary>Starts the phone: the UI thread, and the renderers exported by the loaded assemblies (or the given ones).</summary>
        public static void Init(params Assembly[] assemblies)
        {
            UiLoop.Start();
            var list = assemblies != null && assemblies.Length > 0
                ? assemblies
                : AppDomain.CurrentDomain.GetAssemblies().Concat(new[] { Assembly.GetEntryAssembly(), Assembly.GetCallingAssembly() }).Where(a => a != null).Distinct();
            lock (Renderers)
                foreach (var a in list)
                    foreach (var attr in a.GetCustomAttributes<ExportRendererAttribute>())
                        Renderers[attr.HandlerType] = attr.TargetType;
            IsInitialized = true;
        }

        internal static NavigationPageRenderer CreateNavigationRenderer(NavigationPage page)
        {
            Type rendererType = null;
            lock (Renderers)
                for (var t = page.GetType(); t != null && rendererType == null; t = t.BaseType)
                    Renderers.TryGetValue(t, out rendererType);
            if (rendererType == null || !typeof(NavigationPageRenderer).IsAssignableFrom(rendererType)) return null;
            var r = (NavigationPageRenderer)Activator.CreateInstance(rendererType);
            r.SetElement(page);
            return r;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// The native NavigationPage renderer as the app sees it: every push and pop of its NavigationPage
    /// is offered here first; an answer of false leaves the stack as it was. The base accepts.
    /// </summary>
    public class NavigationPageRenderer
    {
        public NavigationPage Element { get; private set; }

        internal void SetElement(NavigationPage page)
        {
            var old = Element;
            Element = page;
            OnElementChanged(new ElementChangedEventArgs<NavigationPage>(old, page));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<NavigationPage> e) { }

        protected internal virtual Task<bool> OnPushAsync(Page view, bool animated) => Task.FromResult(true);
        protected internal virtual Task<bool> OnPopViewAsync(Page page, bool animated) => Task.FromResult(true);
    }
}

namespace Xamarin.Forms.Shapes
{
    public abstract class Shape : View { }
}

namespace Xamarin.Forms
{
    public abstract class Geometry : BindableObject { }

    public class EllipseGeometry : Geometry
    {
        public EllipseGeometry() { }
        public Point Center { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }
}
