/*
 * Defines the state that a solver integrates: a Values buffer that is advanced in place and a
 * Derivatives buffer that holds its rates. SimpleMappableData uses the given buffer as Values and
 * builds Derivatives by calling CreateFrom on it.
 */
using SharpVision;

namespace Drararen.DynSys
{
    public interface IMappableData
    {
        ImageBuffer Derivatives {
            get;
        }

        ImageBuffer Values
        {
            get;
        }
    }

    public class SimpleMappableData : IMappableData
    {
        #region Variables

        private ImageBuffer m_values;
        private ImageBuffer m_derivatives;

        #endregion Variables

        #region Constructors

        public SimpleMappableData(ImageBuffer data)
        {
            m_values = data;
            m_derivatives = data.CreateFrom();
        }

        #endregion Constructors

        #region Properties

        public ImageBuffer Derivatives
        {
            get { return m_derivatives; }
        }

        public ImageBuffer Values
        {
            get { return m_values; }
        }

        #endregion Properties
    }
}
