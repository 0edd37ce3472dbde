/*
 * Implements the Daubechies-4 wavelet as three in-place lifting steps, each written once for rows
 * and once for columns, for grayscale or three-channel color buffers. At a given step size, even
 * samples at multiples of step hold the running approximation and odd samples step/2 past them
 * hold details. Update1 adds √3 times each detail to its even, Predict subtracts a weighted pair
 * of evens from each detail, and Update2 subtracts the next detail from each even. Every step
 * takes a direction, and Reverse flips the sign so the same method undoes its own forward effect.
 * The singleton passes these steps and two normalisation factors to the LiftingWavelet base
 * through its protected fields.
 */
namespace SharpVision.Decompositions.LiftingWavelets
{
    // class Daubechies4 - Daubechies4 lifting wavelet transform
    internal class Daubechies4 : LiftingWavelet
    {
        /// <summary>
        /// Created on the first access to Instance and reused after that.
        /// </summary>
        private static Daubechies4 m_instance = null;
        /// <summary>
        /// √3 is computed once and every weight in the class is derived from it.
        /// </summary>
        private static readonly double	const_sqrt3 = System.Math.Sqrt( 3 );

        // Private constructor
        private Daubechies4( )
        {
            // Forward order is Update1, Predict, Update2. Predict reads the evens that Update1
            // changed, and Update2 reads the details that Predict produced, so undoing the
            // transform needs the same steps in the opposite order.
            m_rowsLiftingSteps		= new LiftingStep[] { Update1Rows, PredictRows, Update2Rows };
            m_columnsLiftingSteps	= new LiftingStep[] { Update1Columns, PredictColumns, Update2Columns };

            // normalizeL ≈ 0.366 and normalizeH ≈ 2.732; their product is ((√3 - 1)(√3 + 1))/2 =
            // (3 - 1)/2 = 1.
            normalizeL = ( const_sqrt3 - 1 ) / 2;
            normalizeH = const_sqrt3 + 1;
        }

        // Singletone instance
        public static Daubechies4 Instance
        {
            get 
            {
                if ( m_instance == null )
                {
                    m_instance = new Daubechies4( );
                }
                return m_instance;
            }
        }

        // Predict operator for rows
        protected void PredictRows( 
            ImageBuffer source, 
            int step, 
            TransformDir direction )
        {
            double	sqr3_4;
            double	sqr3_2_4;

            // Details sit at step/2 + i for i = step, 2·step, … below end. With width 8 and step
            // 2, end is 7: the first-element line handles detail 1 and the loop handles details 3,
            // 5 and 7. The first element reads index step, so the row has to be longer than step.
            int end = source.Width - ( step / 2 );

            // Forward uses √3/4 and (√3 - 2)/4. Reverse negates both, so the same -= adds back
            // exactly what the forward pass removed; this works because Predict never changes the
            // evens it reads.
            if ( direction == TransformDir.Forward )
            {
                sqr3_4		= const_sqrt3 / 4;
                sqr3_2_4	= ( const_sqrt3 - 2 ) / 4;
            }
            else
            {
                sqr3_4		= - const_sqrt3 / 4;
                sqr3_2_4	= - ( const_sqrt3 - 2 ) / 4;
            }

            switch ( source.Format )
            {
                case BufferFormat.FormatGrayScale:
                    // Only odd positions are written and only even ones are read, and each line
                    // stands alone, so the order of lines and samples does not affect the result.
                    source.ForEachLine( delegate( int y )
                    {
                        // first element
                        source[step / 2, y] -= ( sqr3_4 * source[0, y] + sqr3_2_4 * source[step, y] );
                        // somewhere in the middle
                        for ( int i = step; i < end; i += step )
                        {
                            // The first detail has no even before position 0, so the first-element
                            // line above uses the even at step in its place, mirroring about 0.
                            // From here on, each detail uses its left even i and the one before
                            // it, i - step.
                            source[step / 2 + i, y] -=
                                ( sqr3_4 * source[i, y] + sqr3_2_4 * source[i - step, y] );
                        }
                    } );
                    break;

                case BufferFormat.FormatColor:
                    // Same arithmetic, applied separately to channels C0, C1 and C2.
                    source.ForEachLine( delegate( int y )
                    {
                        // first element
                        source[step / 2, y, Channel.C0] -=
                            ( sqr3_4 * source[0, y, Channel.C0] + sqr3_2_4 * source[step, y, Channel.C0] );
                        source[step / 2, y, Channel.C1] -=
                            ( sqr3_4 * source[0, y, Channel.C1] + sqr3_2_4 * source[step, y, Channel.C1] );
                        source[step / 2, y, Channel.C2] -=
                            ( sqr3_4 * source[0, y, Channel.C2] + sqr3_2_4 * source[step, y, Channel.C2] );
                        // somewhere in the middle
                        for ( int i = step; i < end; i += step )
                        {
                            source[step / 2 + i, y, Channel.C0] -=
                                ( sqr3_4 * source[i, y, Channel.C0] + sqr3_2_4 * source[i - step, y, Channel.C0] );
                            source[step / 2 + i, y, Channel.C1] -=
                                ( sqr3_4 * source[i, y, Channel.C1] + sqr3_2_4 * source[i - step, y, Channel.C1] );
                            source[step / 2 + i, y, Channel.C2] -=
                                ( sqr3_4 * source[i, y, Channel.C2] + sqr3_2_4 * source[i - step, y, Channel.C2] );
                        }
                    } );
                    break;

                default:
                    // Only grayscale and color buffers are supported; any other format throws
                    // before any data is touched.
                    throw new SharpVisionException( "Unsupported ImageBuffer format!" );
            }
        }

        // Predict operator for columns
        protected void PredictColumns( 
            ImageBuffer source, 
            int step, 
            TransformDir direction )
        {
            double	sqr3_4;
            double	sqr3_2_4;

            // Column counterpart of PredictRows: the same index pattern runs down y and is bounded
            // by Height, with the first detail at row step/2 mirrored onto row step.
            int end = source.Height - ( step / 2 );

            if ( direction == TransformDir.Forward )
            {
                sqr3_4		= const_sqrt3 / 4;
                sqr3_2_4	= ( const_sqrt3 - 2 ) / 4;
            }
            else
            {
                sqr3_4		= -const_sqrt3 / 4;
                sqr3_2_4	= -( const_sqrt3 - 2 ) / 4;
            }

            switch ( source.Format )
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachColumn( delegate( int x )
                    {
                        // first element
                        source[x, step / 2] -= ( sqr3_4 * source[x, 0] + sqr3_2_4 * source[x, step] );
                        // somewhere in the middle
                        for ( int i = step; i < end; i += step )
                        {
                            source[x, step / 2 + i] -=
                                ( sqr3_4 * source[x, i] + sqr3_2_4 * source[x, i - step] );
                        }
                    } );
                    break;

                case BufferFormat.FormatColor:
                    source.ForEachColumn( delegate( int x )
                    {
                        // first element
                        source[x, step / 2, Channel.C0] -=
                            ( sqr3_4 * source[x, 0, Channel.C0] + sqr3_2_4 * source[x, step, Channel.C0] );
                        source[x, step / 2, Channel.C1] -=
                            ( sqr3_4 * source[x, 0, Channel.C1] + sqr3_2_4 * source[x, step, Channel.C1] );
                        source[x, step / 2, Channel.C2] -=
                            ( sqr3_4 * source[x, 0, Channel.C2] + sqr3_2_4 * source[x, step, Channel.C2] );
                        // somewhere in the middle
                        for ( int i = step; i < end; i += step )
                        {
                            source[x, step / 2 + i, Channel.C0] -=
                                ( sqr3_4 * source[x, i, Channel.C0] + sqr3_2_4 * source[x, i - step, Channel.C0] );
                            source[x, step / 2 + i, Channel.C1] -=
                                ( sqr3_4 * source[x, i, Channel.C1] + sqr3_2_4 * source[x, i - step, Channel.C1] );
                            source[x, step / 2 + i, Channel.C2] -=
                                ( sqr3_4 * source[x, i, Channel.C2] + sqr3_2_4 * source[x, i - step, Channel.C2] );
                        }
                    } );
                    break;

                default:
                    throw new SharpVisionException( "Unsupported ImageBuffer format!" );
            }
        }

        // Update1 operator for rows
        protected void Update1Rows( 
            ImageBuffer source, 
            int step, 
            TransformDir direction )
        {
            double	sqrt3;
            // end = Width - step/2 lets i reach the last even that has a detail after it. Width 8
            // with step 2 gives i = 0, 2, 4, 6, reading details 1, 3, 5, 7; width 8 with step 4
            // gives i = 0, 4, reading details 2 and 6.
            int		end = source.Width - ( step / 2 );

            // Reverse flips the sign of √3, so the += removes what the forward pass added; this
            // holds because Update1 changes only evens and reads only details.
            if ( direction == TransformDir.Forward )
            {
                sqrt3 = const_sqrt3;
            }
            else
            {
                sqrt3 = -const_sqrt3;
            }

            switch ( source.Format )
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachLine( delegate( int y )
                    {
                        for ( int i = 0; i < end; i += step )
                        {
                            double tmpH = sqrt3 * source[step / 2 + i, y];

                            source[i, y] += tmpH;
                        }
                    } );
                    break;

                case BufferFormat.FormatColor:
                    source.ForEachLine( delegate( int y )
                    {
                        for ( int i = 0; i < end; i += step )
                        {
                            // All three channel products are taken before any even is changed, and
                            // the channels never mix.
                            double tmpH0 = sqrt3 * source[step / 2 + i, y, Channel.C0];
                            double tmpH1 = sqrt3 * source[step / 2 + i, y, Channel.C1];
                            double tmpH2 = sqrt3 * source[step / 2 + i, y, Channel.C2];

                            source[i, y, Channel.C0] += tmpH0;
                            source[i, y, Channel.C1] += tmpH1;
                            source[i, y, Channel.C2] += tmpH2;
                        }
                    } );
                    break;

                default:
                    throw new SharpVisionException( "Unsupported ImageBuffer format!" );
            }
        }

        // Update1 operator for columns
        protected void Update1Columns( 
            ImageBuffer source, 
            int step, 
            TransformDir direction )
        {
            double	sqrt3;
            // Column version of Update1Rows: the even at row i gains √3 times the detail at row i
            // + step/2, with i bounded by Height - step/2.
            int		end = source.Height - ( step / 2 );

            if ( direction == TransformDir.Forward )
            {
                sqrt3 = const_sqrt3;
            }
            else
            {
                sqrt3 = -const_sqrt3;
            }

            switch ( source.Format )
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachColumn( delegate( int x )
                    {
                        for ( int i = 0; i < end; i += step )
                        {
                            double tmpH = sqrt3 * source[x, step / 2 + i];

                            source[x, i] += tmpH;
                        }
                    } );
                    break;

                case BufferFormat.FormatColor:
                    source.ForEachColumn( delegate( int x )
                    {
                        for ( int i = 0; i < end; i += step )
                        {
                            double tmpH0 = sqrt3 * source[x, step / 2 + i, Channel.C0];
                            double tmpH1 = sqrt3 * source[x, step / 2 + i, Channel.C1];
                            double tmpH2 = sqrt3 * source[x, step / 2 + i, Channel.C2];

                            source[x, i, Channel.C0] += tmpH0;
                            source[x, i, Channel.C1] += tmpH1;
                            source[x, i, Channel.C2] += tmpH2;
                        }
                    } );
                    break;

                default:
                    throw new SharpVisionException( "Unsupported ImageBuffer format!" );
            }
        }

        // Update2 operator for rows
        protected void Update2Rows( 
            ImageBuffer source, 
            int step, 
            TransformDir direction )
        {
            // lastStepForwardTrans is the final even, Width - step, which has no detail after it.
            int lastStepForwardTrans = source.Width - step;
            // Evens below end = Width - 3·step/2 take the next detail, at i + 3·step/2, one past
            // their own detail at i + step/2. Width 8 with step 2 gives step32 = 3 and end = 5, so
            // evens 0, 2 and 4 subtract details 3, 5 and 7.
            int end = source.Width - ( 3 * step / 2 );
            int step32 = 3 * step / 2;

            switch ( source.Format )
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachLine( delegate( int y )
                    {
                        // Here the direction chooses between -= and += instead of flipping a sign,
                        // and a direction that is neither Forward nor Reverse leaves the line
                        // unchanged.
                        if ( direction == TransformDir.Forward )
                        {
                            for ( int i = 0; i < end; i += step )
                            {
                                source[i, y] -= source[i + step32, y];
                            }
                            // The last even, 6 in that example, would need detail 9, which is past
                            // the row, so it uses the detail on its other side, Width - 3·step/2 =
                            // 5, reflecting at the boundary.
                            source[lastStepForwardTrans, y] -= source[source.Width - step32, y];
                        }
                        else if ( direction == TransformDir.Reverse )
                        {
                            // Adds back the same details, which Update2 never changes, so the
                            // forward step is undone exactly.
                            for ( int i = 0; i < end; i += step )
                            {
                                source[i, y] += source[i + step32, y];
                            }
                            source[lastStepForwardTrans, y] += source[source.Width - step32, y];
                        }
                    } );
                    break;

                case BufferFormat.FormatColor:
                    source.ForEachLine( delegate( int y )
                    {
                        if ( direction == TransformDir.Forward )
                        {
                            for ( int i = 0; i < end; i += step )
                            {
                                source[i, y, Channel.C0] -= source[i + step32, y, Channel.C0];
                                source[i, y, Channel.C1] -= source[i + step32, y, Channel.C1];
                                source[i, y, Channel.C2] -= source[i + step32, y, Channel.C2];
                            }
                            source[lastStepForwardTrans, y, Channel.C0] -= source[source.Width - step32, y, Channel.C0];
                            source[lastStepForwardTrans, y, Channel.C1] -= source[source.Width - step32, y, Channel.C1];
                            source[lastStepForwardTrans, y, Channel.C2] -= source[source.Width - step32, y, Channel.C2];
                        }
                        else if ( direction == TransformDir.Reverse )
                        {
                            // This bound has the same value as end, written out inline.
                            for ( int i = 0; i < ( source.Width - 3 * step / 2 ); i += step )
                            {
                                source[i, y, Channel.C0] += source[i + step32, y, Channel.C0];
                                source[i, y, Channel.C1] += source[i + step32, y, Channel.C1];
                                source[i, y, Channel.C2] += source[i + step32, y, Channel.C2];
                            }
                            source[lastStepForwardTrans, y, Channel.C0] += source[source.Width - step32, y, Channel.C0];
                            source[lastStepForwardTrans, y, Channel.C1] += source[source.Width - step32, y, Channel.C1];
                            source[lastStepForwardTrans, y, Channel.C2] += source[source.Width - step32, y, Channel.C2];
                        }
                    } );
                    break;

                default:
                    throw new SharpVisionException( "Unsupported ImageBuffer format!" );
            }
        }

        // Update2 operator for columns
        protected void Update2Columns( 
            ImageBuffer source, 
            int step, 
            TransformDir direction )
        {
            // Column counterpart of Update2Rows, with Height in place of Width. Height 8 with step
            // 4 gives step32 = 6 and end = 2, so row 0 subtracts row 6 and the last even, row 4,
            // subtracts row 2.
            int lastStepForwardTrans = source.Height - step;
            int end = source.Height - ( 3 * step / 2 );
            int step32 = 3 * step / 2;

            switch ( source.Format )
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachColumn( delegate( int x )
                    {
                        if ( direction == TransformDir.Forward )
                        {
                            for ( int i = 0; i < end; i += step )
                            {
                                source[x, i] -= source[x, i + step32];
                            }
                            source[x, lastStepForwardTrans] -= source[x, source.Height - step32];
                        }
                        else if ( direction == TransformDir.Reverse )
                        {
                            for ( int i = 0; i < end; i += step )
                            {
                                source[x, i] += source[x, i + step32];
                            }
                            source[x, lastStepForwardTrans] += source[x, source.Height - step32];
                        }
                    } );
                    break;

                case BufferFormat.FormatColor:
                    source.ForEachColumn( delegate( int x )
                    {
                        if ( direction == TransformDir.Forward )
                        {
                            for ( int i = 0; i < end; i += step )
                            {
                                source[x, i, Channel.C0] -= source[x, i + step32, Channel.C0];
                                source[x, i, Channel.C1] -= source[x, i + step32, Channel.C1];
                                source[x, i, Channel.C2] -= source[x, i + step32, Channel.C2];
                            }
                            // The last even row of each channel takes the detail row 3·step/2 from
                            // the bottom, as in the grayscale case.
                            source[x, lastStepForwardTrans, Channel.C0] -= source[x, source.Height - step32, Channel.C0];
                            source[x, lastStepForwardTrans, Channel.C1] -= source[x, source.Height - step32, Channel.C1];
                            source[x, lastStepForwardTrans, Channel.C2] -= source[x, source.Height - step32, Channel.C2];
                        }
                        else if ( direction == TransformDir.Reverse )
                        {
                            for ( int i = 0; i < end; i += step )
                            {
                                source[x, i, Channel.C0] += source[x, i + step32, Channel.C0];
                                source[x, i, Channel.C1] += source[x, i + step32, Channel.C1];
                                source[x, i, Channel.C2] += source[x, i + step32, Channel.C2];
                            }
                            source[x, lastStepForwardTrans, Channel.C0] += source[x, source.Height - step32, Channel.C0];
                            source[x, lastStepForwardTrans, Channel.C1] += source[x, source.Height - step32, Channel.C1];
                            source[x, lastStepForwardTrans, Channel.C2] += source[x, source.Height - step32, Channel.C2];
                        }
                    } );
                    break;

                default:
                    throw new SharpVisionException( "Unsupported ImageBuffer format!" );
            }
        }
    }
}
