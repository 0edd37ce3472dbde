/*
 * Fills a ZedGraph pane with one kind of chart at a time: attention trajectories, phase planes,
 * per-map statistics over time, and simple line or bar series. Every Build method first clears the
 * pane's curves, then sets titles, adds its curves and finally calls AxisChange to rescale. A call
 * therefore replaces whatever the previous call drew. Colours come from a fixed eight-entry
 * palette shared by all methods.
 */
using System;
using System.Collections.Generic;
using ZedGraph;
using System.Drawing;
using System.Windows.Forms;
using Drararen.Vision;
using System.Drawing.Drawing2D;

namespace Drararen.TestApp
{
    public class GraphBuilder
    {
        private GraphPane m_graphPane;

        /// <summary>
        /// Creates a pane of the given pixel size with placeholder titles. Each Build method
        /// overwrites those titles.
        /// </summary>
        public GraphBuilder(int width, int height) : this(new GraphPane(new RectangleF(0.0f, 0.0f, (float)width, (float)height), "New Graph", "X Title", "Y Title"))
        {                        
        }

        /// <summary>
        /// The statistics graphs take one colour per MapTypes value from this array, so they need
        /// MapTypes to have no more than eight values.
        /// </summary>
        private Color[] m_colors = new Color[] { Color.RoyalBlue, Color.Red, Color.SpringGreen, Color.Orange, 
                                                 Color.Violet, Color.Gray, Color.Yellow, Color.Brown };

        public GraphBuilder(GraphPane graphPane)
        {
            m_graphPane = graphPane;
            // Turns off ZedGraph's font scaling so text keeps its size when the pane is resized.
            m_graphPane.IsFontsScaled = false;                        
        }

        

        public GraphPane GraphPane
        {
            get { return m_graphPane; }
        }

        public void BuildTrajectoryGraph(List<Point> points, bool showMarker, bool showLines)
        {
            BuildTrajectoryGraph(points, null, showMarker, showLines);
        }

        /// <summary>
        /// Without extremums, points are plotted in order, with their sequence number as Z. With
        /// extremums, each extremum seeds a cluster centre, and the points are regrouped by cluster
        /// before plotting. Y is negated throughout so that image rows, which grow downward, appear
        /// top-down on the chart.
        /// </summary>
        public void BuildTrajectoryGraph(List<Point> points, List<KeyValuePair<double, Point>> extremums, bool showMarker, bool showLines)
        {            
            m_graphPane.CurveList.Clear();
            
            m_graphPane.Title.Text = "Visual attention trajectory" + (!showLines ? " (only points)" : "");
            m_graphPane.XAxis.Title.Text = "X (pixels)";
            m_graphPane.YAxis.Title.Text = "Y (pixels)";

            PointPairList list1 = new PointPairList();

            int i = 0;

            if (extremums != null && extremums.Count != 0)
            {
                Point[] activityPoints = new Point[extremums.Count];
                List<Point>[] points4Attractor = new List<Point>[extremums.Count];                

                for (int j = 0; j < points4Attractor.Length; j++)
                {
                    activityPoints[j] = extremums[j].Value;
                    points4Attractor[j] = new List<Point>();                    
                }

                // Runs a fixed 25 rounds. Each round assigns every point to its nearest centre by
                // squared distance, then moves each centre to a weighted mean of its points.
                for (int k = 0; k < 25; k++)
                {
                    for (int j = 0; j < points4Attractor.Length; j++)
                    {
                        points4Attractor[j].Clear();
                    }

                    foreach (Point refPoint in points)
                    {
                        int nearestAttractor = -1;
                        double shortestPath = Double.MaxValue;

                        if (extremums != null)
                        {
                            for (int j = 0; j < activityPoints.Length; j++)
                            {
                                double path = (refPoint.X - activityPoints[j].X) * (refPoint.X - activityPoints[j].X) +
                                                (refPoint.Y - activityPoints[j].Y) * (refPoint.Y - activityPoints[j].Y);

                                if (path < shortestPath)
                                {
                                    shortestPath = path;
                                    nearestAttractor = j;                                    
                                }
                            }
                        }


                        points4Attractor[nearestAttractor].Add(refPoint);
                    }

                    // A centre with no assigned points keeps its previous position.
                    for (int j = 0; j < activityPoints.Length; j++)
                    {
                        if (points4Attractor[j].Count != 0)
                        {
                            double weightedSumX = 0.0;
                            double weightedSumY = 0.0;
                            double acumWeight = 0.0;

                            for (int z = 0; z < points4Attractor[j].Count; z++)
                            {
                                // The weight is 1/(1+d²), measured to the current centre, so
                                // nearby points dominate. A centre at (10,10) with points (10,10)
                                // and (13,14) gives weights 1 and 1/26. The new X is
                                // (10+0.5)/(27/26) ≈ 10.11, and Y is ≈ 10.15. Both truncate back
                                // to (10,10).
                                double distWeight = 1.0 / (1 + (points4Attractor[j][z].X - activityPoints[j].X) * (points4Attractor[j][z].X - activityPoints[j].X) 
                                                           + (points4Attractor[j][z].Y - activityPoints[j].Y) * (points4Attractor[j][z].Y - activityPoints[j].Y));
                                weightedSumX += points4Attractor[j][z].X * distWeight;
                                weightedSumY += points4Attractor[j][z].Y * distWeight;
                                acumWeight += distWeight;
                            }

                            if (acumWeight != 0)
                            {

                                activityPoints[j].X = (int)(weightedSumX / acumWeight);
                                activityPoints[j].Y = (int)(weightedSumY / acumWeight);
                            }
                        }
                    }                  

                }

                {
                    // Points are added cluster by cluster with the cluster index as Z. The
                    // GradientByZ fill below uses that index to colour each cluster.
                    for (int j = 0; j < points4Attractor.Length; j++)
                    {
                        for (int z = 0; z < points4Attractor[j].Count; z++)
                        {
                            list1.Add(points4Attractor[j][z].X, -points4Attractor[j][z].Y, j);
                        }
                    }
                }          
            }
            else
            {
                i = 0;
                foreach (Point refPoint in points)
                {
                    list1.Add(refPoint.X, -refPoint.Y, i++);
                }
            }

            LineItem myCurve;

            // When lines are hidden, circles are always drawn and the connecting line is made
            // transparent. When lines are shown, markers follow showMarker.
            if (showLines)            
                myCurve = m_graphPane.AddCurve("Trajectory", list1, m_colors[0], showMarker ? SymbolType.Default : SymbolType.None);
            else
            {
                myCurve = m_graphPane.AddCurve("Trajectory", list1, m_colors[0], SymbolType.Circle);
                myCurve.Line.Color = Color.Transparent;
            }

            if (extremums != null && extremums.Count != 0)
            {
                myCurve.Symbol.Border.IsVisible = false;
                // The fill spans the whole palette over Z from 0 to extremums.Count−1, so each
                // cluster index maps to a point on that gradient.
                myCurve.Symbol.Fill = new Fill(m_colors);
                myCurve.Symbol.Fill.Type = FillType.GradientByZ;
                myCurve.Symbol.Fill.RangeMin = 0;
                myCurve.Symbol.Fill.RangeMax = extremums.Count - 1;

                PointPairList listExtremums = new PointPairList();

                i = 0;
                foreach (KeyValuePair<double, Point> refPoint in extremums)
                {
                    // Each extremum is tagged with its key as "val=…", drawn in the second palette
                    // colour with no connecting line.
                    listExtremums.Add(refPoint.Value.X, -refPoint.Value.Y, "val=" + refPoint.Key.ToString());
                    i++;
                }

                LineItem myCurve2 = m_graphPane.AddCurve("Heatmap extremums", listExtremums, m_colors[1]);

                myCurve2.Line.Color = Color.Transparent;
            }

            m_graphPane.AxisChange();
        }

        /// <summary>
        /// Builds one curve for X and one for Y. Each point pairs the value at frame j with the
        /// negated value at frame j−1, tagged t=j−1. n points give n−1 pairs, and fewer than two
        /// points give empty curves.
        /// </summary>
        public void BuildPhasePlaneGraph(List<Point> points, bool showMarker)
        {
            m_graphPane.CurveList.Clear();

            m_graphPane.Title.Text = "Phase planes";
            m_graphPane.XAxis.Title.Text = "Value at time t-1 (pixels)";
            m_graphPane.YAxis.Title.Text = "Value at time t (pixels)";

            PointPairList listX = new PointPairList();
            PointPairList listY = new PointPairList();

            
            int i = 0;

            for (int j = 1; j < points.Count; j++)
            {
                listX.Add(points[j].X, -(points[j - 1].X), "t="+i.ToString());
                listY.Add(points[j].Y, -(points[j - 1].Y), "t=" + i.ToString());
                i++;
            }
           

            m_graphPane.AddCurve("X phase plane", listX, m_colors[0], showMarker ? SymbolType.Default : SymbolType.None);
            m_graphPane.AddCurve("Y phase plane", listY, m_colors[1], showMarker ? SymbolType.Default : SymbolType.None);
            
            m_graphPane.AxisChange();
        }


        /// <summary>
        /// Adds one curve per MapTypes name. X is the frame index and Y is the chosen statistic for
        /// that map type, taken from GetStats by position j.
        /// </summary>
        public void BuildStatsGraph(List<DynSysStats> points, DynSysStats.StatType type ,bool showMarker)
        {
            m_graphPane.CurveList.Clear();

            m_graphPane.Title.Text = "Visual attention maps statistic: " + type.ToString();
            m_graphPane.XAxis.Title.Text = "Time (frames)";
            m_graphPane.YAxis.Title.Text = "Population";
            
            for (int j = 0; j < Enum.GetNames(typeof(MapTypes)).Length;++j)
            {
                PointPairList list1 = new PointPairList();
                int i = 0;
                foreach (DynSysStats refPoint in points)
                {
                    list1.Add(i, refPoint.GetStats(type)[j]);
                    i++;
                }

                m_graphPane.AddCurve(Enum.GetNames(typeof(MapTypes))[j], 
                    list1, 
                    m_colors[j], 
                    showMarker ? SymbolType.Default : SymbolType.None);
            }
            
            m_graphPane.AxisChange();
        }

        public void BuildStatsPhasePlaneGraph(List<DynSysStats> points, DynSysStats.StatType type, bool showMarker)
        {
            m_graphPane.CurveList.Clear();

            m_graphPane.Title.Text = "Statistics Phase planes: " + type.ToString();
            m_graphPane.XAxis.Title.Text = "Value at time t-1 (pixels)";
            m_graphPane.YAxis.Title.Text = "Value at time t (pixels)";

                        
            for (int k = 0; k < Enum.GetNames(typeof(MapTypes)).Length; ++k)
            {
                PointPairList list1 = new PointPairList();

                int i = 0;

                // For each map type, pairs the statistic at frame j with the one at frame j−1.
                // Unlike BuildPhasePlaneGraph, neither value is negated.
                for (int j = 1; j < points.Count; j++)
                {
                    list1.Add(points[j].GetStats(type)[k], points[j-1].GetStats(type)[k], "t=" + i.ToString());                   
                    i++;
                }
                m_graphPane.AddCurve(Enum.GetNames(typeof(MapTypes))[k], list1, m_colors[k], showMarker ? SymbolType.Default : SymbolType.None);
            }

            m_graphPane.AxisChange();
        }

        /// <summary>
        /// X advances by xStep per value, so [a,b,c] with xStep 5 is plotted at x = 0, 5 and 10.
        /// </summary>
        public void BuildLineGraph(string title, string yAxis, List<double> yValues, int xStep, bool showMarker)
        {
            m_graphPane.CurveList.Clear();

            m_graphPane.Title.Text = title;
            m_graphPane.XAxis.Title.Text = "Time (frames)";
            m_graphPane.YAxis.Title.Text = yAxis;

            PointPairList list1 = new PointPairList();

            int i = 0;
            foreach (double refPoint in yValues)
            {
                list1.Add(i, refPoint);
                i += xStep;
            }

            m_graphPane.AddCurve(title, list1, m_colors[0], showMarker ? SymbolType.Default : SymbolType.None);

            m_graphPane.AxisChange();
        }

        public void BuildBarGraph(string title, string yAxis, List<double> yValues, int xStep, bool showMarker)
        {
            m_graphPane.CurveList.Clear();

            m_graphPane.Title.Text = title;
            m_graphPane.XAxis.Title.Text = "Time (frames)";
            m_graphPane.YAxis.Title.Text = yAxis;

            PointPairList list1 = new PointPairList();

            int i = 0;
            foreach (double refPoint in yValues)
            {
                list1.Add(i, refPoint);
                i += xStep;
            }

            m_graphPane.AddBar(title, list1, m_colors[0]);

            // After the loop, i is count×xStep, so Max is the last x plus 0.5. For three values
            // with step 5, the axis runs from −0.5 to 10.5, leaving half a unit beside the outer
            // bars. Setting these turns off ZedGraph's automatic range for both ends, so
            // AxisChange leaves them in place.
            m_graphPane.XAxis.Scale.Min = -0.5;
            m_graphPane.XAxis.Scale.Max = i - xStep + 0.5;

            m_graphPane.AxisChange();
        }
    }
}
