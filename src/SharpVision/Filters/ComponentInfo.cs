/*
 * Value type describing one labelled component: its integer centroid, its inclusive bounding box
 * and its pixel count, as filled in by ConnectedComponents.GetComponentsInfo. Every property can
 * be read and overwritten.
 */
using System.Drawing;

namespace SharpVision.Filters
{
    // Connected components info
    //
    public struct ComponentInfo
    {
        private Point m_centroid;
        private Rectangle m_boundingBox;
        private int m_size;

        public ComponentInfo(Point centroid, Rectangle boundingBox, int size)
        {
            m_centroid = centroid;
            m_boundingBox = boundingBox;
            m_size = size;
        }

        public Point Centroid { get { return m_centroid; } set { m_centroid = value; } }
        public Rectangle BoundingBox { get { return m_boundingBox; } set { m_boundingBox = value; } }
        public int Size { get { return m_size; } set { m_size = value; } }
    }
}
