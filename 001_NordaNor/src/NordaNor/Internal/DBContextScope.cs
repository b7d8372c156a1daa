using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using TaldaNo;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.Json;

namespace NordaNor.Internal
{
    /// <summary>
    /// One per DI scope: the contexts of one type created in the same scope share the EF internal services
    /// (and so the state manager, the identity map) of the first of them.
    /// </summary>
    public class DBContextScope
    {
        /// <summary>
        /// Maps a context type to the EF internal services of the context whose state manager that
        /// type shares. Every access holds a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<Type, IServiceProvider> _servicesPorContexto = new Dictionary<Type, IServiceProvider>();

        /// <summary>The EF internal services of the first context created in this scope.</summary>
        public IServiceProvider ServiceProviderEntity { get; set; }

        public Guid Guid = Guid.NewGuid();

        /// <summary>The EF internal services shared by the contexts of <paramref name="pContextType"/> in this scope (null before the first).</summary>
        public IServiceProvider GetServiceProviderEntity(Type pContextType)
        {
            lock (_servicesPorContexto)
            {
                return _servicesPorContexto.TryGetValue(pContextType, out var sp) ? sp : null;
            }
        }

        /// <summary>
        /// The state manager to use for a context of <paramref name="pContextType"/> whose own EF internal services are
        /// <paramref name="pOwnServices"/>: the one of the first live context of that type in this scope, else its own.
        /// </summary>
        internal CustomStateManager ResolveStateManager(Type pContextType, IServiceProvider pOwnServices)
        {
            lock (_servicesPorContexto)
            {
                // A context that finds its own services registered skips reuse and re-registers
                // itself below.
                if (_servicesPorContexto.TryGetValue(pContextType, out var shared) && shared != pOwnServices)
                {
                    try
                    {
                        return shared.GetRequiredService<CustomStateManager>();
                    }
                    catch (ObjectDisposedException)
                    {
                        // the context that owned the shared services was disposed: this one takes over
                    }
                }

                // Reached with no entry, with its own entry, or after the owner was disposed. In
                // each case this context becomes the owner for its type.
                _servicesPorContexto[pContextType] = pOwnServices;
                // If the scope-wide provider was unset or was the replaced owner, it moves to this
                // context's services too.
                if (ServiceProviderEntity == null || ServiceProviderEntity == shared)
                    ServiceProviderEntity = pOwnServices;
                return pOwnServices.GetRequiredService<CustomStateManager>();
            }
        }
    }
}
