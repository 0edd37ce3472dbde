/*
 * Labels 8-connected foreground regions of a grayscale image in two passes, then measures them.
 * Label scans source once, writes provisional labels into dest from the four already-visited
 * neighbours and records which labels touch. It then merges those records with a union-find,
 * renumbers the results to consecutive labels and rewrites dest. GetComponentsInfo takes that
 * labelled buffer and the count from nbLabels and computes each label's centroid, bounding box and
 * size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SharpVision.Filters
{
    // Label connected components
    public class ConnectedComponents
    {
        // первый проход :
        // последовательный просмотр пикселей, присвоение текущему пикселю изображения 
        // метки соответствующего ему блоба и составление списка эквивалентных меток
        public static ImageBuffer Label( ImageBuffer source, ImageBuffer dest, out int nbLabels )
        {
            // Pixels in the first row and in the first and last columns are never labelled, yet
            // their dest values are read as neighbours, so they need to hold 0 beforehand.
            Helper.CheckSizeAndFormat( source, dest );
            if ( source.Format != BufferFormat.FormatGrayScale )
            {
                throw new SharpVisionException( "Image buffers should be in grayscale format." );
            }

            // equiv[k] collects the smaller labels that label k was found touching; entry 0 is a
            // placeholder, so each label indexes its own set directly.
            List<HashSet<int>> equiv = new List<HashSet<int>>();
            int next_label = 0;
            equiv.Add( null );		// for the background

            // четыре соседа просматр текущей точки:
            // x-1, y
            // x-1, y-1
            // x,   y-1
            // x+1, y-1
            Tuple<int, int>[] pairs = new Tuple<int, int>[] 
                                        { 
                                            Tuple.Create(-1, 0),		
                                            Tuple.Create(-1, -1), 	
                                            Tuple.Create(0, -1), 		
                                            Tuple.Create(1, -1), 			
                                        };
            for ( int y = 1; y < source.Height - 1; y++ )
            {
                for ( int x = 1; x < source.Width - 1; ++x )
                {
                    if ( source[x, y] != 0 )
                    {
                        int minNeighbor = int.MaxValue;
                        // Labels are never negative, so a zero sum means no neighbour is labelled
                        // yet.
                        long sumNeighbor = 0;
                        foreach ( Tuple<int, int> p in pairs )
                        {
                            // сумма и минимумы окрестности
                            int val = (int)dest[x + p.Item1, y + p.Item2];
                            sumNeighbor += val;
                            if ( val != 0 && val < minNeighbor )
                            {
                                minNeighbor = val;
                            }
                        }
                        if ( sumNeighbor == 0 )
                        {
                            // новая метка
                            dest[x, y] = ++next_label;
                            var set = new HashSet<int>();
                            equiv.Add( set );
                        }
                        else
                        {
                            // помечаем по минимуму
                            dest[x, y] = minNeighbor;

                            // если найден кто-то помеченный в окрестности
                            //   заносим в список эквивалентных меток
                            foreach ( Tuple<int, int> p in pairs )
                            {
                                int label = (int)dest[x + p.Item1, y + p.Item2];
                                if ( label != 0 && label != minNeighbor )
                                {
                                    // Each recorded pair points from a larger label to the smaller
                                    // minimum, and the HashSet drops repeats; for a U shape whose
                                    // arms got labels 1 and 2, the pixel joining them under the
                                    // gap records 1 in equiv[2].
                                    equiv[label].Add( minNeighbor );
                                }
                            }
                        }
                    }
                }
            }
            // второй прход :
            // объединение найденных блобов по списку эквивалентности
            List<int> new_label = new List<int>();
            new_label.Add( 0 ); // background
            for ( int i = 1; i < equiv.Count; ++i )
            {
                new_label.Add( i );
                foreach ( int e in equiv[i] )
                {
                    // joins the trees of i and e under the lower of their roots
                    int a = i, b = e;
                    while ( new_label[a] != a ) a = new_label[a];
                    while ( new_label[b] != b ) b = new_label[b];
                    // Parents only ever point to smaller labels, so each tree's root is its
                    // smallest label.
                    new_label[Math.Max( a, b )] = Math.Min( a, b );
                }
            }
            for ( int i = 1; i < equiv.Count; ++i )
            {
                // Labels are visited in increasing order and each parent is smaller and already
                // resolved, so one lookup sets every label to its root.
                new_label[i] = new_label[new_label[i]];
            }
            Dictionary<int, int> eqTable = new Dictionary<int, int>();
            for ( int i = 1; i < equiv.Count; ++i )
            {
                int tmp = i;
                // m becomes the largest resolved label among those recorded for i; a pair enters
                // eqTable only when the candidate differs from i's resolved label and is not
                // already a key, so the first entry for each key wins.
                int m = int.MinValue;
                foreach ( int e in equiv[i] )
                {
                    if ( e < i && new_label[e] > m )
                    {
                        m = new_label[e];
                    }
                }
                if ( m != int.MinValue )
                {
                    tmp = m;
                }
                if ( tmp != new_label[i] && !eqTable.ContainsKey( tmp ) )
                {
                    eqTable.Add( tmp, new_label[i] );
                }
            }
            foreach ( KeyValuePair<int, int> p in eqTable )
            {
                for ( int i = 1; i < equiv.Count; ++i )
                {
                    if ( new_label[i] == p.Key )
                    {
                        new_label[i] = p.Value;
                    }
                }
            }
            Dictionary<int, int> tmpTable = new Dictionary<int, int>();
            int label1 = 0;
            // Renumbers resolved labels as 1, 2, 3, … in order of first appearance: resolved
            // values 1, 1, 3, 3, 5 become 1, 1, 2, 2, 3, and label1 ends as the component count.
            for ( int i = 1; i < equiv.Count; ++i )
            {
                if ( tmpTable.ContainsKey( new_label[i] ) )
                {
                    new_label[i] = tmpTable[new_label[i]];
                }
                else
                {
                    tmpTable[new_label[i]] = ++label1;
                    new_label[i] = label1;
                }
            }
            // Both loops start at 1, so row 0 and column 0 of dest are left as they are; every
            // other nonzero provisional label is mapped.
            for ( int y = 1; y < source.Height; ++y )
            {
                for ( int x = 1; x < source.Width; ++x )
                {
                    if ( dest[x, y] != 0 )
                    {
                        dest[x, y] = new_label[(int)dest[x, y]];
                    }
                }
            }
            // One more than the component count, to cover background label 0; three components
            // give 4, the array length GetComponentsInfo needs.
            nbLabels = label1 + 1;
            return dest;
        }

        public static List<ComponentInfo> GetComponentsInfo( ImageBuffer srcLabels, int nbLabels, int minComponentSize )
        {
            if ( srcLabels.Format != BufferFormat.FormatGrayScale )
            {
                throw new SharpVisionException( "Image buffer should be in grayscale format." );
            }

            var components = new List<ComponentInfo>();

            // All arrays are indexed by label, so every value in srcLabels has to lie in 0 to
            // nbLabels - 1; background label 0 is measured like any other label.
            var componentsPos = new Point[nbLabels];
            var componentsBoxMin = new Point[nbLabels];
            var componentsBoxMax = new Point[nbLabels];
            var componentsSize = new int[nbLabels];
            for ( int i = 0; i < nbLabels; i++ )
            {
                // Minima start at int.MaxValue so the first pixel sets them; maxima start at 0,
                // which no coordinate falls below.
                componentsBoxMin[i].X = int.MaxValue;
                componentsBoxMin[i].Y = int.MaxValue;
            }
            srcLabels.ForEachLine( delegate( int y )
            {
                for ( int x = 0; x < srcLabels.Width; x++ )
                {
                    int label = (int) srcLabels[x, y];
                    componentsSize[label]++;
                    componentsPos[label].X += x;
                    componentsPos[label].Y += y;
                    if ( x < componentsBoxMin[label].X )
                    {
                        componentsBoxMin[label].X = x;
                    }
                    if ( x > componentsBoxMax[label].X )
                    {
                        componentsBoxMax[label].X = x;
                    }
                    if ( y < componentsBoxMin[label].Y )
                    {
                        componentsBoxMin[label].Y = y;
                    }
                    if ( y > componentsBoxMax[label].Y )
                    {
                        componentsBoxMax[label].Y = y;
                    }
                }
            }, false );

            // Raising the threshold to at least 1 skips labels with no pixels, which also keeps
            // the divisions below from dividing by zero.
            if ( minComponentSize <= 0 )
            {
                minComponentSize = 1;
            }

            for ( int i = 0; i < nbLabels; i++ )
            {
                // Label 0 is included, so when the background is large enough its entry comes
                // first in the list.
                if ( componentsSize[i] >= minComponentSize )
                {
                    // Centroid sums are divided as integers, so x = 2, 3 and 5 give 10 / 3 = 3;
                    // the box size is inclusive, so x from 2 to 5 is 4 wide.
                    components.Add(
                        new ComponentInfo(
                            new Point( componentsPos[i].X / componentsSize[i], componentsPos[i].Y / componentsSize[i] ),
                            new Rectangle( componentsBoxMin[i], new Size( componentsBoxMax[i].X - componentsBoxMin[i].X + 1, componentsBoxMax[i].Y - componentsBoxMin[i].Y + 1 ) ),
                            componentsSize[i] ) );
                }
            }
            return components;
        }

    }
}
