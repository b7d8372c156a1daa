/*
 * Extends Entity Framework's state manager with a thread-safe map from each tracked entry to its
 * own lock detector; this class neither fills nor reads the map.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;

using JaldaTo.Tasks;

using System.Collections.Concurrent;

namespace NordaNor.Internal
{
    internal class CustomStateManager : StateManager
    {
        public ConcurrentDictionary<InternalEntityEntry, LockConcurrencyDetector> EntityConcurrencyDetector
            = new ConcurrentDictionary<InternalEntityEntry, LockConcurrencyDetector>(); 

        public CustomStateManager(StateManagerDependencies dependencies) 
            : base(dependencies)
        {
            
        }
    }
}
