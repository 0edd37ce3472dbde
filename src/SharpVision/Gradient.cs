using SharpVision.Filters;

namespace SharpVision{
    /// <summary>
    /// Class representing an image gradient.
    /// </summary>
    public class Gradient{
        /// <summary>
        /// The horizontal ImageBuffer of the gradient.
        /// </summary>
        private ImageBuffer m_gradientX;

        /// <summary>
        /// The vertical ImageBuffer of the gradient.
        /// </summary>
        private ImageBuffer m_gradientY;

        /// <summary>
        /// The gradient type of the Gradient instance.
        /// </summary>
        private GradientType m_type;

        /// <summary>
        /// Initializes a new instance of the Gradient class over a source
        /// ImageBuffer using a given GradientType
        /// </summary>
        /// <param name="src">
        /// Source ImageBuffer
        /// </param>
        /// <param name="type">
        /// Gradient type
        /// </param>
        public Gradient(ImageBuffer src, GradientType type){
            // Checked first because CreateFrom is called on src next.
            if(src == null)
                throw new SharpVisionException("Source ImageBuffer cannot be null");

            m_type = type;
            // Both output buffers are created before the kernel switch, so an unsupported type
            // throws after they were already allocated.
            m_gradientX = src.CreateFrom();
            m_gradientY = src.CreateFrom();
            SeparableKernel seperableKernelX;
            SeparableKernel seperableKernelY;
            // Every GradientType value has a case; the default only catches values outside the
            // enum, such as a cast integer.
            switch(type){
                case GradientType.Derivative2x1: 
                    seperableKernelX = SeparableKernel.Build2x1XDerivative();
                    seperableKernelY = SeparableKernel.Build1x2YDerivative();
                    break;
                case GradientType.Derivative3x1:
                    seperableKernelX = SeparableKernel.Build3x1XDerivative();
                    seperableKernelY = SeparableKernel.Build1x3YDerivative();
                    break;
                case GradientType.Prewitt3x3:
                    seperableKernelX = SeparableKernel.Build3x3XPrewitt();
                    seperableKernelY = SeparableKernel.Build3x3YPrewitt();
                    break;
                case GradientType.Scharr3x3:
                    seperableKernelX = SeparableKernel.Build3x3XScharr();
                    seperableKernelY = SeparableKernel.Build3x3YScharr();
                    break;
                case GradientType.Sobel3x3:
                    seperableKernelX = SeparableKernel.Build3x3XSobel();
                    seperableKernelY = SeparableKernel.Build3x3YSobel();
                    break;
                default:
                    throw new SharpVisionException("Unsupported gradient type");
            }
            Convolve.WithSeparableKernel(src, m_gradientX, seperableKernelX);
            Convolve.WithSeparableKernel(src, m_gradientY, seperableKernelY);
        }

        /// <summary>
        /// Gets the gradient type of this instance.
        /// </summary>
        public GradientType Type{
            get { return m_type; }
        }

        /// <summary>
        /// Gets the horizontal ImageBuffer.
        /// </summary>
        public ImageBuffer X{
            get { return m_gradientX; }
        }

        /// <summary>
        /// Gets the vertical ImageBuffer.
        /// </summary>
        public ImageBuffer Y{
            get { return m_gradientY; }
        }
    }
}
