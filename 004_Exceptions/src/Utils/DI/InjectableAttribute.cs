using Microsoft.Extensions.DependencyInjection;

namespace JaldaTo.Utils.DI
{
    /// <summary>Marks a class for registration in the container, with its lifetime (Transient when not given).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class InjectableAttribute : Attribute
    {
        public ServiceLifetime Lifetime { get; }

        public InjectableAttribute() : this(ServiceLifetime.Transient) { }

        public InjectableAttribute(ServiceLifetime lifetime)
        {
            Lifetime = lifetime;
        }
    }
}
