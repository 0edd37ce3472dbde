using System;

namespace SharpVision
{
    #region Default Value Configurations
    /// <summary>
    /// Contains public static properties to modify default behavior of some methods that doesn't have border mode, or upscaling/downscaling filtering options.
    /// </summary>
    /// <remarks>
    /// <b>Note: </b>Border fill color (BorderMode.Fill) may be set in this class for convolution 
    /// and filtering operations, but default border color for primitive and argument-less tools (such as TransformationType.Rotate90)
    /// is black.
    /// </remarks>
    public static class DefaultConfig
    {
        /// <summary>
        /// Static field initializers run before this body, so the pool is first sized with 100 and
        /// 200. The reset runs on first use of DefaultConfig, even if UseMemoryPool is later set to
        /// false.
        /// </summary>
        static DefaultConfig()
        {
            MemoryPool.Pool.Reset(m_minPoolObjectsSize, m_maxPoolSize);
        }

        #region Thread Parallelization Variables
        /// <summary>
        /// Minimum number of loop iterations (per thread) before parallel execution of loops.
        /// Default value is number of processor cores in computer.
        /// </summary>        
        public static int MinParallelLoopSize { get => m_minParallelLoopSize; set => m_minParallelLoopSize = value; }

        /// <summary>
        /// Minimum image size before parallel execution of loops.
        /// </summary>
        public static int MinImageSizeForParallelLoop { get => m_minImageSizeForParallelLoop; set => m_minImageSizeForParallelLoop = value; }
        #endregion

        #region Memory Pool variables
        /// <summary>
        /// Use memory pool for ImageBuffer objects.
        /// </summary>
        public static bool UseMemoryPool { get => m_useMemoryPool; set => m_useMemoryPool = value; }

        /// <summary>
        /// Minimum number of objects to store in pools.
        /// </summary>
        public static int MinPoolObjectsSize
        {
            get => m_minPoolObjectsSize;
            set
            {
                // The field is stored before the reset because Reset reads both fields. While the
                // pool is disabled the value is only stored, and the pool picks it up at the next
                // size change made with the pool enabled.
                m_minPoolObjectsSize = value;
                if (m_useMemoryPool)
                    MemoryPool.Pool.Reset(m_minPoolObjectsSize, m_maxPoolSize);
            }
        }

        /// <summary>
        /// Maximum number of objects in pool.
        /// </summary>
        public static int MaxPoolSize
        {
            get => m_maxPoolSize;
            set
            {
                // Same order as MinPoolObjectsSize: store the new value first, then reset with
                // both current values.
                m_maxPoolSize = value;
                if (m_useMemoryPool)
                    MemoryPool.Pool.Reset(m_minPoolObjectsSize, m_maxPoolSize);
            }
        }
        #endregion

        #region Primitive Kernel Filter Behavior
        /// <summary>
        /// Gets or sets if primitive values may be computed in parallel by default in SharpVision.
        /// Default to <i>true</i>.
        /// </summary>
        public static bool Parallelize { get => m_parallelize; set => m_parallelize = value; }

        /// <summary>
        /// Gets or sets current border mode method for filters that doesn't have explicit border mode parameter.
        /// Defaults to BorderMode.Replicate.
        /// </summary>
        public static BorderMode BorderMode { get => m_borderMode; set => m_borderMode = value; }

        /// <summary>
        /// Gets or sets current mode for filters that are capable of scale downs (BlurScale)
        /// Defaults to DownsamplingMethod.Box.
        /// </summary>
        public static DownsamplingMethod ScaleBlurMethod
        {
            get => m_scaleBlurMethod;
            set => m_scaleBlurMethod = value;
        }


        /// <summary>
        /// Gets or sets current mode for filters that are capable of scale ups (Resize, Rotate).
        /// Defaults to UpsamplingMethod.Bilinear.
        /// </summary>
        public static UpsamplingMethod UpsamplingMethod
        {
            get => m_upsamplingMethod;
            set => m_upsamplingMethod = value;
        }

        /// <summary>
        /// Gets or sets the default kernel normailization method to be used for filters, such as Gaussian.
        /// Defaults to KernelNormalization.None.
        /// </summary>
        public static KernelNormalization KernelNormalization
        {
            get => m_kernelNormalization;
            set => m_kernelNormalization = value;
        }
        #endregion

        #region Primitive Methods
        /// <summary>
        /// Sets fill color for filters and other primitive methods that have a border mode but no explicit fill,
        /// allowing the use of BorderMode.Fill.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This  method sets border color for convolutions, filters and primitive
        /// methods that have a border parameter, and doesn't influence methods that doesn't have border modes, such
        /// as transformation methods (TransformType.Rotate90) or TransformationType.Rotate(...) with border parameters.
        /// </remarks>
        public static void SetBorderFill(double channel1, double channel2, double channel3)
        {
            m_channel1Fill = channel1;
            m_channel2Fill = channel2;
            m_channel3Fill = channel3;
        }

        /// <summary>
        /// Sets fill color for filters and other primitive methods that have a border mode but no explicit fill,
        /// allowing the use of BorderMode.Fill.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This  method sets border color for convolutions, filters and primitive
        /// methods that have a border parameter, and doesn't influence methods that doesn't have border modes, such
        /// as transformation methods (TransformType.Rotate90) or TransformationType.Rotate(...) with border parameters.
        /// </remarks>
        public static void SetBorderFill(double value)
        {
            // Gray fill: SetBorderFill(0.5) is the same as SetBorderFill(0.5, 0.5, 0.5).
            SetBorderFill(value, value, value);
        }

        /// <summary>
        /// Gets border color.
        /// </summary>
        public static void GetBorderFill(out double value)
        {
            // Only channel 1 is returned, so a three-channel fill set with different values is not
            // fully reflected here.
            value = m_channel1Fill;
        }

        /// <summary>
        /// Gets border color.
        /// </summary>
        public static void GetBorderFill(out double channel1, out double channel2, out double channel3)
        {
            channel1 = m_channel1Fill;
            channel2 = m_channel2Fill;
            channel3 = m_channel3Fill;
        }
        #endregion

        #region Thread Parallelization Values
        /// <summary>
        /// One iteration per core by default, for example 8 on an eight-core machine.
        /// </summary>
        private static int m_minParallelLoopSize = Parallel.NbCores;

        /// <summary>
        /// Threshold in pixels: 176 * 176 = 30976.
        /// </summary>
        private static int m_minImageSizeForParallelLoop = 176 * 176;
        #endregion

        #region Memory Pool values
        private static int m_minPoolObjectsSize = 100;
        private static int m_maxPoolSize = 200;
        private static bool m_useMemoryPool = true;
        #endregion

        #region Primitive Kernel Filter Behavior Values
        private static BorderMode m_borderMode = BorderMode.Replicate;
        private static KernelNormalization m_kernelNormalization = KernelNormalization.None;
        private static UpsamplingMethod m_upsamplingMethod = UpsamplingMethod.Bilinear;
        private static DownsamplingMethod m_scaleBlurMethod = DownsamplingMethod.Box;
        private static bool m_parallelize = true;
        #endregion

        #region Primitive Methods Value
        /// <summary>
        /// All channels start at 0, so BorderMode.Fill pads with black until SetBorderFill is
        /// called.
        /// </summary>
        private static double m_channel1Fill = 0, m_channel2Fill = 0, m_channel3Fill = 0;
        #endregion
    }

    #endregion
}
