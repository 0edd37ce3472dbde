/*
 * Runs a multi-level 2D lifting wavelet transform on a copy of an image when constructed, and
 * later rebuilds the image or pulls sub-bands out of the stored coefficients. The constructor
 * picks a level count from the image size, then hands the buffer to the Haar, Daubechies4 or
 * CDF9_7 singleton, which transforms it in place. Reverse, CreateApproximation, CreateDetails and
 * the indexer getters all read that one buffer, so they only work before Dispose releases it.
 * Approximation coefficients sit on a grid of stride 2^levels, and each level's details sit at
 * half-stride offsets on a grid of stride 2^(level+1).
 */
namespace SharpVision.Decompositions
{
    using System;
    using SharpVision.Drawing;
    using Decompositions.LiftingWavelets;

    // class LiftingWaveletTransform - lifting wavelet decomposition of an image buffer
    public class LiftingWaveletTransform : IDisposable
    {
        private bool							m_disposed = false;

        /// <summary>
        /// Coefficient buffer that the forward transform writes in place; every later read goes
        /// through it, and Dispose releases it.
        /// </summary>
        private ImageBuffer						m_buffer;

        private WaveletType						m_waveletType;
        private WaveletDecompositionType		m_decompositionType;
        private int								m_nbLevels;
        /// <summary>
        /// Equals 2^m_nbLevels, the distance between neighbouring approximation coefficients in
        /// m_buffer; with 5 levels it is 32.
        /// </summary>
        private int								m_powLevel;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true (from Dispose) the buffer is disposed; from the finalizer it is only
        /// dropped, because other managed objects may already be finalized by then. m_disposed
        /// makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_buffer.Dispose();

                }
                m_buffer = null;
                m_disposed = true;
            }
        }

        // Destructor
        ~LiftingWaveletTransform( )
        {
            Dispose( false );
        }

        public LiftingWaveletTransform(
            ImageBuffer source,
            WaveletType type,
            WaveletDecompositionType decompositionType )
            : this(
                source,
                type,
                decompositionType,
                -1 )
        {
        }

        public LiftingWaveletTransform(
            ImageBuffer source,
            WaveletType type,
            WaveletDecompositionType decompositionType,
            int nbLevels )
        {
            // Each level halves the grid, and taking the integer log2 of each side minus one
            // leaves at least two approximation samples per side: a 300x100 image gives min(8 - 1,
            // 6 - 1) = 5 levels.
            int maxLevels = Math.Min( (int) Math.Log( source.Width, 2 ) - 1, (int) Math.Log( source.Height, 2 ) - 1 );

            // The transform runs in place on the buffer returned by CreateCopy, not on source
            // itself.
            m_buffer = source.CreateCopy( );
            m_waveletType = type;
            m_decompositionType = decompositionType;
            // -1 asks for the maximum; any other value is capped at maxLevels.
            m_nbLevels = nbLevels == -1 ? maxLevels : Math.Min( nbLevels, maxLevels );
            m_powLevel = (int) Math.Pow( 2, m_nbLevels );

            switch ( type )
            {
                case WaveletType.Haar:
                    Haar.Instance.ForwardTrans( m_buffer, decompositionType, m_nbLevels );
                    break;
                case WaveletType.Daubechies4:
                    Daubechies4.Instance.ForwardTrans( m_buffer, decompositionType, m_nbLevels );
                    break;
                case WaveletType.CDF9_7:
                    CDF9_7.Instance.ForwardTrans( m_buffer, decompositionType, m_nbLevels );
                    break;
                // An unrecognised wavelet type leaves m_buffer holding the untransformed pixels.
                default:
                    break;
            }
        }

        // Number of performed wavelet decompositions
        public int NbLevels
        {
            get { return m_nbLevels; }
        }

        // Used wavelet type
        public WaveletType WaveletType
        {
            get { return m_waveletType; }
        }

        // Used decomposition
        public WaveletDecompositionType DecompositionType
        {
            get { return m_decompositionType; }
        }

        // Performs reverse transform
        public ImageBuffer Reverse( ImageBuffer dest )
        {
            // The coefficients are first written into dest, and ReverseTrans then runs in place on
            // dest, which is also returned; m_buffer keeps its coefficients, so Reverse and the
            // extractors still work afterwards.
            Blit.Copy( m_buffer, dest );

            switch ( m_waveletType )
            {
                case WaveletType.Haar:
                    Haar.Instance.ReverseTrans( dest, m_decompositionType, m_nbLevels );
                    break;
                case WaveletType.Daubechies4:
                    Daubechies4.Instance.ReverseTrans( dest, m_decompositionType, m_nbLevels );
                    break;
                case WaveletType.CDF9_7:
                    CDF9_7.Instance.ReverseTrans( dest, m_decompositionType, m_nbLevels );
                    break;
            }
            return dest;
        }

        // Returns a new image buffer containing the approximation coefficients of the last decomposition level
        public ImageBuffer CreateApproximation( )
        {
            // Approximation coefficient (x, y) sits at (x·2^levels, y·2^levels) in m_buffer; with
            // 5 levels a 300x100 buffer yields a 9x3 image sampled at (0,0), (32,0) and so on.
            // Formats other than grayscale and color get the new buffer back without any values
            // copied.
            ImageBuffer approx = new ImageBuffer( m_buffer.Width / m_powLevel, m_buffer.Height / m_powLevel, m_buffer.Format );

            switch ( m_buffer.Format )
            {
                case BufferFormat.FormatGrayScale:
                    approx.ForEachLine( delegate( int y )
                    {
                        for ( int x = 0; x < approx.Width; x++ )
                        {
                            approx[x, y] = m_buffer[x * m_powLevel, y * m_powLevel];
                        }
                    } );
                    break;
                case BufferFormat.FormatColor:
                    approx.ForEachLine( delegate( int y )
                    {
                        for ( int x = 0; x < approx.Width; x++ )
                        {
                            approx[x, y, Channel.C0] = m_buffer[x * m_powLevel, y * m_powLevel, Channel.C0];
                            approx[x, y, Channel.C1] = m_buffer[x * m_powLevel, y * m_powLevel, Channel.C1];
                            approx[x, y, Channel.C2] = m_buffer[x * m_powLevel, y * m_powLevel, Channel.C2];
                        }
                    } );
                    break;
            }

            return approx;
        }

        // Returns the specified level wavelet detail coefficients
        public ImageBuffer CreateDetails( int level, WaveletDetailType detailType )
        {
            // level is zero-based: level 0 reads on a stride of 2 and level 2 on a stride of 8,
            // and each band is offset inside its stride cell by half the stride.
            int powLevel = (int) Math.Pow( 2, level + 1 );
            int decX = 0;
            int decY = 0;

            ImageBuffer details = new ImageBuffer( m_buffer.Width / powLevel, m_buffer.Height / powLevel, m_buffer.Format );

            // Diagonal offsets both axes, Horizontal only y and Vertical only x; a detail type not
            // listed keeps the offset (0, 0) and so samples the positions at multiples of
            // powLevel.
            switch ( detailType )
            {
                case WaveletDetailType.Diagonal:
                    decX = powLevel / 2;
                    decY = powLevel / 2;
                    break;
                case WaveletDetailType.Horizontal:
                    decX = 0;
                    decY = powLevel / 2;
                    break;
                case WaveletDetailType.Vertical:
                    decX = powLevel / 2;
                    decY = 0;
                    break;
            }

            switch ( m_buffer.Format )
            {
                case BufferFormat.FormatGrayScale:
                    details.ParallelFor( 0, details.Height, delegate( int y )
                    {
                        for ( int x = 0; x < details.Width; x++ )
                        {
                            details[x, y] = m_buffer[decX + x * powLevel, decY + y * powLevel];
                        }
                    } );
                    break;
                case BufferFormat.FormatColor:
                    details.ParallelFor( 0, details.Height, delegate( int y )
                    {
                        for ( int x = 0; x < details.Width; x++ )
                        {
                            details[x, y, Channel.C0] = m_buffer[decX + x * powLevel, decY + y * powLevel, Channel.C0];
                            details[x, y, Channel.C1] = m_buffer[decX + x * powLevel, decY + y * powLevel, Channel.C1];
                            details[x, y, Channel.C2] = m_buffer[decX + x * powLevel, decY + y * powLevel, Channel.C2];
                        }
                    } );
                    break;
            }
            return details;
        }

        // Get approximation coefs indexer
        public LiftingWaveletCoefsIndexer GetApproximation( )
        {
          // The indexer is built from the level count, whereas GetDetails passes the requested
          // detail type and level.
          return new LiftingWaveletCoefsIndexer( m_buffer, m_nbLevels );
        }

        // Get details coefs indexer
        public LiftingWaveletCoefsIndexer GetDetails( WaveletDetailType type, int level )
        {
          // The argument order here is type then level, the reverse of CreateDetails.
          return new LiftingWaveletCoefsIndexer( m_buffer, type, level );
        }
    }
}
