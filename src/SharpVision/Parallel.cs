using System;

namespace SharpVision
{
    /// <summary>
    /// Parallel loops of SharpVision, run on the framework's task library.
    /// </summary>
    internal static class Parallel
    {
        /// <summary>
        /// Number of processor cores of the computer.
        /// </summary>
        internal static int NbCores { get { return Environment.ProcessorCount; } }

        /// <summary>
        /// Runs processing for each index from fromInclusive to toExclusive, in parallel.
        /// </summary>
        internal static void For(int fromInclusive, int toExclusive, Action<int> processing)
        {
            // This returns only after every index has run. Indexes run in no fixed order, and
            // exceptions from processing come back wrapped in an AggregateException.
            System.Threading.Tasks.Parallel.For(fromInclusive, toExclusive, processing);
        }
    }
}
