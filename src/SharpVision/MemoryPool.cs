using System;
using System.Collections.Generic;

namespace SharpVision
{
    /// <summary>
    /// Pool of arrays given back by disposed buffers, handed out again to new buffers of the same length.
    /// </summary>
    internal class MemoryPool
    {
        /// <summary>
        /// There is one pool for the whole process, shared by every buffer; the dictionaries are
        /// only touched under the lock on m_arrays.
        /// </summary>
        private static readonly MemoryPool m_pool = new MemoryPool();

        /// <summary>
        /// The pool is keyed by element type, then by exact length, so an array is only handed out
        /// for a request of the same type and length.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<int, Stack<Array>>> m_arrays = new Dictionary<Type, Dictionary<int, Stack<Array>>>();
        private int m_minPoolObjectsSize;
        private int m_maxPoolSize;
        private int m_nbObjects;

        /// <summary>
        /// The pool used by SharpVision.
        /// </summary>
        public static MemoryPool Pool { get { return m_pool; } }

        /// <summary>
        /// Empties the pool and sets the smallest array length it keeps and the most arrays it holds.
        /// </summary>
        public void Reset(int minPoolObjectsSize, int maxPoolSize)
        {
            lock (m_arrays)
            {
                m_arrays.Clear();
                m_nbObjects = 0;
                m_minPoolObjectsSize = minPoolObjectsSize;
                m_maxPoolSize = maxPoolSize;
            }
        }

        /// <summary>
        /// Returns an array of the given length, taken from the pool when one is there.
        /// </summary>
        /// <param name="size">Length of the array</param>
        /// <param name="clear">True to clear an array taken from the pool</param>
        /// <param name="cacheExist">True when the array comes from the pool</param>
        public T[] New<T>(int size, bool clear, out bool cacheExist)
        {
            T[] array = null;
            lock (m_arrays)
            {
                Dictionary<int, Stack<Array>> bySize;
                Stack<Array> stack;
                if (m_arrays.TryGetValue(typeof(T), out bySize) && bySize.TryGetValue(size, out stack) && stack.Count > 0)
                {
                    array = (T[])stack.Pop();
                    // This keeps m_nbObjects equal to the number of arrays held, which is the
                    // count RegisterObject caps.
                    m_nbObjects--;
                }
            }

            cacheExist = array != null;
            if (array == null)
                return new T[size];
            // Clearing happens outside the lock because the popped array now belongs to the caller
            // alone.
            if (clear)
                Array.Clear(array, 0, size);
            return array;
        }

        /// <summary>
        /// Gives an array back to the pool, which keeps it while it is not full.
        /// </summary>
        public void RegisterObject(Array array)
        {
            // Arrays shorter than the minimum are left to the garbage collector.
            if (array == null || array.Length < m_minPoolObjectsSize)
                return;

            lock (m_arrays)
            {
                // Until Reset is called both limits are 0, so this test always returns and nothing
                // is kept.
                if (m_nbObjects >= m_maxPoolSize)
                    return;

                Dictionary<int, Stack<Array>> bySize;
                if (!m_arrays.TryGetValue(array.GetType().GetElementType(), out bySize))
                    m_arrays[array.GetType().GetElementType()] = bySize = new Dictionary<int, Stack<Array>>();
                Stack<Array> stack;
                if (!bySize.TryGetValue(array.Length, out stack))
                    bySize[array.Length] = stack = new Stack<Array>();
                stack.Push(array);
                m_nbObjects++;
            }
        }
    }
}
