using System;
using System.Runtime.InteropServices;

namespace SharpVision
{
    /// <summary>
    /// Pins an array in memory so that its address can be handed to native code,
    /// until its last reference is released.
    /// </summary>
    internal class SharedPinnedArray<T>
    {
        private GCHandle m_handle;
        private int m_nbReferences;

        public SharedPinnedArray(T[] array)
        {
            // Pinning stops the garbage collector from moving the array, so the address handed to
            // native code stays valid; Alloc throws for element types that cannot be pinned.
            m_handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            // The creator holds the first reference.
            m_nbReferences = 1;
        }

        /// <summary>
        /// Address of the first element of the pinned array.
        /// </summary>
        public IntPtr PinnedPtr { get { return m_handle.AddrOfPinnedObject(); } }

        /// <summary>
        /// Releases a reference; the array is unpinned when no reference is left.
        /// </summary>
        public void ReleaseReference()
        {
            if (--m_nbReferences == 0)
                m_handle.Free();
        }
    }
}
