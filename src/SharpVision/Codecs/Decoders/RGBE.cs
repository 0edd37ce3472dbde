using System.Runtime.InteropServices;

namespace SharpVision.Codecs.Decoders{
    /// <summary>
    /// Structure representing a RGBE (HDR) triplet
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RGBE {
        /// <summary>
        /// Sequential layout with Pack = 1 gives four bytes in order: R, G, B, then E.
        /// </summary>
        public byte R, G, B, E;
    }
}
