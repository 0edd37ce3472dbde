using System;
using System.Threading;

namespace Drararen.DynSys.Utils
{
    /// <summary>
    /// Random numbers that may be drawn from many threads at once: each thread has its own generator.
    /// </summary>
    public static class ThreadSafeRand
    {
        #region Variables

        private static readonly Random m_seeds = new Random();
        private static readonly ThreadLocal<Random> m_random = new ThreadLocal<Random>(() =>
        {
            // Random is shared here, so seeding is locked; distinct seeds keep threads started
            // together from drawing identical sequences.
            lock (m_seeds)
            {
                return new Random(m_seeds.Next());
            }
        });

        #endregion Variables

        #region Methods

        public static double NextDouble()
        {
            return m_random.Value.NextDouble();
        }

        #endregion Methods
    }
}
