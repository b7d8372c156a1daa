using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using JaldaTo.Tasks;

namespace NordaNor.Internal
{
    /// <summary>
    /// Adapts the lock-based detector to EF's IConcurrencyDetector and remembers the held section
    /// so ExitCriticalSection can release it.
    /// </summary>
    public class EntityLockConcurrencyDetector : IConcurrencyDetector
    {
        protected ICriticalSection CriticalSection { get; set; } = null;
        protected LockConcurrencyDetector LockConcurrencyDetector { get; set; } = new LockConcurrencyDetector();
        public ConcurrencyDetectorCriticalSectionDisposer EnterCriticalSection()
        {
            // Only one section is remembered. Entering again before exiting overwrites the earlier
            // one.
            CriticalSection = LockConcurrencyDetector.EnterCriticalSection();
            return new ConcurrencyDetectorCriticalSectionDisposer(this);
        }

        public void ExitCriticalSection()
        {
            /** Esquece a secao antes de libera-la: enquanto ninguem entra, SecaoCriticaAtual fica null **/
            var criticalSection = CriticalSection;
            CriticalSection = null;
            criticalSection?.Dispose();
        }

        /// <summary>A secao critica em curso (null quando ninguem a detem)</summary>
        public ICriticalSection SecaoCriticaAtual => CriticalSection;

        /// <summary>
        /// Entra na secao critica, a menos que <paramref name="pSecaoCritica"/> (a secao de quem chama) ainda seja a secao em curso
        /// ou seja null; devolve null quando nao entra
        /// </summary>
        public System.IDisposable EntrarSeForaDa(ICriticalSection pSecaoCritica)
        {
            return pSecaoCritica == null || pSecaoCritica == CriticalSection ? null : (System.IDisposable)EnterCriticalSection();
        }
    }
}
