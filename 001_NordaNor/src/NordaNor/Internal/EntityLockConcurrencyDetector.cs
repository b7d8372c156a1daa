using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using JaldaTo.Tasks;

namespace NordaNor.Internal
{
    public class EntityLockConcurrencyDetector : IConcurrencyDetector
    {
        protected ICriticalSection CriticalSection { get; set; } = null;
        protected LockConcurrencyDetector LockConcurrencyDetector { get; set; } = new LockConcurrencyDetector();
        public ConcurrencyDetectorCriticalSectionDisposer EnterCriticalSection()
        {
            CriticalSection = LockConcurrencyDetector.EnterCriticalSection();
            return new ConcurrencyDetectorCriticalSectionDisposer(this);
        }

        public void ExitCriticalSection()
        {
            CriticalSection?.Dispose();
        }
    }
}
