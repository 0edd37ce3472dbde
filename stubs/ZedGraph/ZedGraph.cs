// Stand-in for the ZedGraph charting library, which NuGet does not serve. It holds only the types
// and members that Drararen.TestApp's GraphBuilder calls: a GraphPane with its titles, axes and
// curves (lines and bars made of points), whose AxisChange computes the axes' ranges from the
// curves' points. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZedGraph
{
    /// <summary>A text: the title of a pane or of an axis, the label of a curve.</summary>
    public class Label
    {
        public Label(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    /// <summary>A point of a curve: its coordinates, a Z value (e.g. a colour index) and a tag.</summary>
    public class PointPair
    {
        public PointPair(double x, double y, double z, object tag)
        {
            X = x;
            Y = y;
            Z = z;
            Tag = tag;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>The points of a curve.</summary>
    public class PointPairList : List<PointPair>
    {
        public void Add(double x, double y)
        {
            Add(new PointPair(x, y, 0.0, null));
        }

        public void Add(double x, double y, double z)
        {
            Add(new PointPair(x, y, z, null));
        }

        public void Add(double x, double y, string tag)
        {
            Add(new PointPair(x, y, 0.0, tag));
        }
    }

    public enum SymbolType { Default, None, Circle }

    public enum FillType { Solid, GradientByZ }

    /// <summary>How a symbol is filled: with its colours, and with GradientByZ the colour is picked by
    /// the point's Z between RangeMin and RangeMax.</summary>
    public class Fill
    {
        public Fill(params Color[] colors)
        {
            Colors = colors;
        }

        public Color[] Colors { get; private set; }
        public FillType Type { get; set; }
        public double RangeMin { get; set; }
        public double RangeMax { get; set; }
    }

    public class Border
    {
        public bool IsVisible { get; set; } = true;
    }

    public class Line
    {
        public Color Color { get; set; }
    }

    public class Symbol
    {
        public SymbolType Type { get; set; }
        public Border Border { get; } = new Border();
        public Fill Fill { get; set; }
    }

    /// <summary>A curve of a pane: its label, colour and points.</summary>
    public abstract class CurveItem
    {
        protected CurveItem(string label, PointPairList points, Color color)
        {
            Label = new Label(label);
            Points = points;
            Color = color;
        }

        public Label Label { get; private set; }
        public PointPairList Points { get; private set; }
        public Color Color { get; set; }
    }

    /// <summary>A curve drawn as a line through its points, with a symbol on each.</summary>
    public class LineItem : CurveItem
    {
        public LineItem(string label, PointPairList points, Color color, SymbolType symbolType) : base(label, points, color)
        {
            Line = new Line { Color = color };
            Symbol = new Symbol { Type = symbolType, Fill = new Fill(color) };
        }

        public Line Line { get; private set; }
        public Symbol Symbol { get; private set; }
    }

    /// <summary>A curve drawn as one bar from zero to each point.</summary>
    public class BarItem : CurveItem
    {
        public BarItem(string label, PointPairList points, Color color) : base(label, points, color)
        {
        }
    }

    /// <summary>The range of an axis. A bound that is set stays; the others are computed by AxisChange.</summary>
    public class Scale
    {
        private double m_min;
        private double m_max;
        private bool m_minSet;
        private bool m_maxSet;

        public double Min
        {
            get { return m_min; }
            set { m_min = value; m_minSet = true; }
        }

        public double Max
        {
            get { return m_max; }
            set { m_max = value; m_maxSet = true; }
        }

        internal void Fit(double min, double max)
        {
            if (!m_minSet)
                m_min = min;
            if (!m_maxSet)
                m_max = max;
        }
    }

    public class Axis
    {
        public Axis(string title)
        {
            Title = new Label(title);
        }

        public Label Title { get; private set; }
        public Scale Scale { get; } = new Scale();
    }

    /// <summary>A graph: titles, two axes and the curves.</summary>
    public class GraphPane
    {
        public GraphPane(RectangleF rect, string title, string xTitle, string yTitle)
        {
            Rect = rect;
            Title = new Label(title);
            XAxis = new Axis(xTitle);
            YAxis = new Axis(yTitle);
        }

        public RectangleF Rect { get; set; }
        public bool IsFontsScaled { get; set; } = true;
        public Label Title { get; private set; }
        public Axis XAxis { get; private set; }
        public Axis YAxis { get; private set; }
        public List<CurveItem> CurveList { get; } = new List<CurveItem>();

        public LineItem AddCurve(string label, PointPairList points, Color color)
        {
            return AddCurve(label, points, color, SymbolType.Default);
        }

        public LineItem AddCurve(string label, PointPairList points, Color color, SymbolType symbolType)
        {
            LineItem curve = new LineItem(label, points, color, symbolType);
            CurveList.Add(curve);
            return curve;
        }

        public BarItem AddBar(string label, PointPairList points, Color color)
        {
            BarItem bar = new BarItem(label, points, color);
            CurveList.Add(bar);
            return bar;
        }

        /// <summary>Sets each axis' range to the extent of the curves' points (bars reach down or up to zero).</summary>
        public void AxisChange()
        {
            double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
            foreach (CurveItem curve in CurveList)
            {
                foreach (PointPair point in curve.Points)
                {
                    xMin = Math.Min(xMin, point.X);
                    xMax = Math.Max(xMax, point.X);
                    yMin = Math.Min(yMin, curve is BarItem ? Math.Min(point.Y, 0.0) : point.Y);
                    yMax = Math.Max(yMax, curve is BarItem ? Math.Max(point.Y, 0.0) : point.Y);
                }
            }
            if (xMin > xMax)
                return;
            XAxis.Scale.Fit(xMin, xMax);
            YAxis.Scale.Fit(yMin, yMax);
        }
    }
}
