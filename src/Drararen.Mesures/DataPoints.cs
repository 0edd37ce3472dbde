/*
 * Loads a list of 2-D points and the image details that go with them from a semicolon-separated
 * text file, or wraps values the caller already holds. Both constructors fill the same private
 * fields, and the properties only read them back, so an instance never changes after it is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drararen.Vision;
using System.Drawing;

namespace Drararen.Mesures
{
    public class DataPoints
    {    
        private string m_commandLine;                     
        private string m_imageName;
        private Size m_originalSize;
        private Size m_resizedSize;
        private Point[] m_points;

        /// <summary>
        /// Reads four header lines in a fixed order (command line, file, original size, resized
        /// size), skips one more, and treats every remaining line as a point. A header line without
        /// its expected prefix leaves that field at its default, but the line must still exist,
        /// since the result of ReadLine is used directly.
        /// </summary>
        public DataPoints(string dataFile)
        {
            List<Point> readPoints = new List<Point>();
            using (StreamReader sr = new StreamReader(dataFile))
            {
                string line;
                if ((line = sr.ReadLine()).StartsWith("Command line: "))
                {
                    m_commandLine = line.Substring("Command line: ".Length);
                }
                if ((line = sr.ReadLine()).StartsWith("File: "))
                {
                    m_imageName = line.Substring("File: ".Length);
                }
                if ((line = sr.ReadLine()).StartsWith("Original size: "))
                {
                    // The text after the prefix is split on 'x', so "640x480" gives width 640 and
                    // height 480.
                    string[] size = line.Substring("Original size: ".Length).Split('x');
                    m_originalSize = new Size(Convert.ToInt32(size[0]), Convert.ToInt32(size[1]));
                }
                if ((line = sr.ReadLine()).StartsWith("Resized size: "))
                {
                    string[] size = line.Substring("Resized size: ".Length).Split('x');
                    m_resizedSize = new Size(Convert.ToInt32(size[0]), Convert.ToInt32(size[1]));
                }
                // This fifth line is consumed without being parsed, so point data starts on the
                // sixth line.
                sr.ReadLine();

                while (!sr.EndOfStream)
                {
                    // Field 0 is ignored and fields 1 and 2 are X and Y, so "7;120;45" adds the
                    // point (120,45). Every remaining line, including any trailing one, needs at
                    // least three fields.
                    string[] data = sr.ReadLine().Split(';');
                    readPoints.Add((new Point(Convert.ToInt32(data[1]), Convert.ToInt32(data[2]))));
                }

                m_points = readPoints.ToArray();                
            }
        }

        /// <summary>
        /// Keeps the caller's array itself, so later changes the caller makes to it show through
        /// the indexer and Points. CommandLine is set to "none".
        /// </summary>
        public DataPoints(string imageName, Size originalSize, Size resizedSize, Point[] points)
        {
            m_commandLine = "none";
            m_imageName = imageName;
            m_originalSize = originalSize;
            m_resizedSize = resizedSize;
            m_points = points;
        }

        public IEnumerable<Point> Points
        {
            get 
            {
                foreach (Point point in m_points)
                {
                    yield return point;
                }
            }
        }

        public Point this[int i]
        {
            get { return m_points[i]; }
        }

        public int Length
        {
            get { return m_points.Length; }
        }

        public string CommandLine
        {
            get { return m_commandLine; }
        }


        public string ImageName
        {
            get { return m_imageName; }
        }

        public Size OriginalSize
        {
            get { return m_originalSize; }
        }

        public Size ResizedSize
        {
            get { return m_resizedSize; }
        }

        
    }
}
