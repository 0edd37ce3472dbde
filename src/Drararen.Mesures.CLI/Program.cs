/*
 * Loads one or more result files that share a base name, runs the measurement tasks chosen by
 * flags, and writes semicolon-separated lines to a text file, with PNG images written next to it.
 * Main parses the options into local settings (fovea size, step, output path, ground-truth
 * directory and task list). It then finds the matching result files, opens the output writer and
 * runs each requested task in a fixed order, whatever the order of the flags. The heatmap tasks
 * share one HeatMapsSimilarity filled up front, while the other tasks reload each file themselves.
 * LoadDataPoints supplies ground-truth fixation lists for the comparison, and the two Format
 * helpers build the text that is written out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using SharpVision;
using SharpVision.Filters;

namespace Drararen.Mesures.CLI
{
    class Program
    {
        /// <summary>
        /// Only the first argument is positional, and it is the result file path. Every later
        /// argument must be a recognised flag, otherwise parsing throws before any file is touched.
        /// </summary>
        static void Main(string[] args)
        {
            // Stays null unless meanHeatmap, stdDevHeatmap or variation is requested. Those three
            // blocks rely on it being filled by the loading loop further down.
            HeatMapsSimilarity data = null;
            StreamWriter output;
            string dir = "";
            string filename ="";
            string resultFilename = "";
            string outputFile = "";
            string groundTruth = "";
            // Fraction of the larger image dimension. It is passed to every HeatMapsSimilarity and
            // ImageCoverage built here, and the saccade task turns it into a pixel distance.
            double foveaSize = 0.15;
            // Shared by imageCoverageWithStep and trajectoryStatsWithStep. When both flags are
            // given, the value from the later one on the command line is used for both tasks.
            int step = 1;
            Stopwatch sw = new Stopwatch();
            // Task names are collected in flag order but only tested with Contains, so neither
            // order nor duplicates change what runs.
            List<string> task = new List<string>();
            
            if ( args.Length < 1 )
            {
                Console.WriteLine("Usage: Drararen.Mesures.CLI.exe ResultFile.txt [task] [options]");
                return;
            }
            
            // Help is shown only when it is the sole argument. In any later position it reaches
            // the default branch and throws as an unknown option.
            if ( args.Length == 1 && args[0] == "--help")
            {
                Console.WriteLine("Usage: Drararen.Mesures.CLI.exe ResultFile.txt [task] [options]");
                Console.WriteLine();
                Console.WriteLine("List of options :");
                Console.WriteLine("-o | --outputFile DIR\tPath of the file where the output will be written (Default:\"\")");
                Console.WriteLine("--foveaSize=N \tSize of the fovea used (Default:0.15)");
                Console.WriteLine("List of tasks :");
                Console.WriteLine("--meanHeatmap \tProcess mean heatmap from all iterations contained in ResultFile.txt");
                Console.WriteLine("--stdDevHeatmap \tProcess std dev heatmap from all iterations contained in ResultFile.txt");
                Console.WriteLine("--variation \tProcess Cross Correlation, Kullback LeiblerDivergence and Normalized Scanpath Saliency between all iterations of ResultFile.txt");
                Console.WriteLine("--startTime \tProcess starting time for all iterations of ResultFile.txt");
                Console.WriteLine("--compareTo=PATH \tProcess Cross Correlation, Kullback LeiblerDivergence and Normalized Scanpath Saliency between all iterations in ResultFile.txt and corresponding HeatMaps and/or point lists in PATH");
                Console.WriteLine("--imageCoverageWithStep=STEP \tProcess image coverage by step of STEP frames");
                Console.WriteLine("--trajectoryStatsWithStep=STEP \tProcess image coverage by step of STEP frames");
                Console.WriteLine("--saccadesStats \tProcess saccades statistics for all iterations contained in ResultFile.txt");
                return;
            }
            
            // Starts at 1 because args[0] is the result file path.
            for (int i = 1; i < args.Length; i++)
            {
                // Options that carry a value use the form --name=value; for example
                // --foveaSize=0.2 gives parts {"--foveaSize","0.2"}. A bare flag yields a single
                // part, so this check stops the switch from reading parts[1] when a value option
                // has no value.
                string[] parts=args[i].Split('=');
                if (parts.Length < 2 && (parts[0] == "--foveaSize" || parts[0] == "--compareTo" || parts[0] == "--imageCoverageWithStep" || parts[0] == "--trajectoryStatsWithStep"))
                    throw new Exception("Missing value for command line option : " + args[i]);
                switch (parts[0])
                {
                    case "--foveaSize":
                        foveaSize = Convert.ToDouble(parts[1]);
                        break;
                    case "--outputFile":
                    // The output path is the following argument rather than an =value, so the loop
                    // index is moved past it.
                    case "-o":
                        if (i + 1 >= args.Length)
                            throw new Exception("Missing file name for command line option : " + args[i]);
                        outputFile = args[i + 1];
                        // Images are written into this directory, so they land beside the output
                        // text file. A bare file name gives an empty directory, which is later
                        // replaced by the current directory.
                        dir = Path.GetDirectoryName(outputFile);
                        i++;
                        break;
                    case "--meanHeatmap":
                        task.Add("meanHeatmap");
                        break;
                    case "--stdDevHeatmap":
                        task.Add("stdDevHeatmap");
                        break;
                    case "--variation" :
                        task.Add("variation");
                        break ;
                    case "--startTime":
                        task.Add("startTime");
                        break;
                    case "--compareTo":
                        task.Add("compareTo");
                        groundTruth = parts[1];
                        break;
                    case "--imageCoverageWithStep":
                        task.Add("imageCoverageWithStep");
                        step = Convert.ToInt32(parts[1]);
                        break;
                    case "--trajectoryStatsWithStep":
                        task.Add("trajectoryStatsWithStep");
                        step = Convert.ToInt32(parts[1]);
                        break;
                    case "--saccadesStats":
                        task.Add("saccadesStats");
                        break;
                    default :
                        throw new Exception("Unknown comand line option : " + args[i]);
                }
            }
            
            string arg1 = args[0];
			// Surrounding quotes are removed. arg1 keeps this form and becomes the first field of
			// the variation and compareTo output lines.
			arg1 = arg1.Trim('"');
			resultFilename = arg1;
			
			filename = Path.GetFileNameWithoutExtension(resultFilename);
			
			string resultDir = Path.GetDirectoryName(resultFilename);
			if(resultDir == "")
			{
				resultDir = ".";
			}
			
			string[] resultFiles = Directory.GetFiles(resultDir, filename + "-*.txt");
			if ( resultFiles.Length == 0)
			{
				resultFiles = Directory.GetFiles(resultDir, filename + ".txt");
			}
			

			// An empty list is allowed for compareTo because that task can instead read the result
			// path as an image.
			if ( resultFiles.Length == 0 && !task.Contains("compareTo"))
			{
				Console.WriteLine("No files matching pattern '" + filename + "-*.txt' in directory '" + resultDir + "'.");
				return;
			}

			if (dir == "")
			{
				dir = System.IO.Directory.GetCurrentDirectory();
			}
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			if (outputFile=="")
			{
				outputFile=Path.Combine(dir ,"Mesures-" + filename + ".txt");
			}

            // An existing output file is appended to, so repeated runs add lines to the same file.
            bool appending = false;
            if (File.Exists(outputFile))
            {
                appending = true;
            }
			
		    try
		    {
			    output = new StreamWriter(outputFile, appending);
		    }
		    catch (Exception exc)
		    {
                Console.WriteLine("There was a problem creating output file : '" + outputFile + "'.");
			    Console.WriteLine(exc.Message);
			    return;
		    }
        
		    // This is only a warning: execution continues, and the output file opened above is
		    // deleted at the end if nothing was written to it.
		    if ( task.Count == 0 )
		    {
			    Console.WriteLine("No task to process : please pass a task in your command line arguments !");
		    }
						
		    using(output)
		    {
			    sw.Start();
			    // Each file is loaded once into the shared similarity object, so the mean,
			    // standard deviation and variation tasks all use the same set of iterations.
			    if (task.Contains("meanHeatmap") || task.Contains("stdDevHeatmap") || task.Contains("variation") )
			    {
				    data = new HeatMapsSimilarity(foveaSize);
				    Console.WriteLine("Loading " + resultFiles.Length + " files and generating heatmaps...");
				    foreach(string result in resultFiles)
				    {
					    var imp = new DataPoints(result);
					    data.AddDataPoints(imp);
				    }
			    }
			    if(task.Contains("meanHeatmap"))
                {
                    Console.WriteLine("Processing meanHeatmap...");
                    ImageBuffer meanHeatMap = data.BuildMeanHeatMap();
                    // Values are rescaled to the 0 to 255 range before being saved as a PNG, named
                    // after the result base name, in the output directory.
                    Normalize.MinMax(meanHeatMap, 0, 255).Save(Path.Combine(dir, "MeanHeatMap-" + filename + ".png"));
                }
                if(task.Contains("stdDevHeatmap"))
                {
                    Console.WriteLine("Processing stdDevHeatmap...");
                    ImageBuffer stdDevHeatMap = data.BuildStdDevHeatMap();
                    Normalize.MinMax(stdDevHeatMap, 0, 255).Save(Path.Combine(dir, "StdDevHeatMap-" + filename + ".png"));
                }
                if(task.Contains("variation"))
                {
                    Console.WriteLine("Processing mean Cross Correlation...");
                    // These three measures compare the loaded iterations with one another. Only
                    // the final combined line goes to the output file; the dots go to the console.
                    double meanCrossCorrelation = data.MeanCrossCorrelation();
                    Console.Write(".");
                    Console.WriteLine("Processing mean Kullback LeiblerDivergence...");
                    double meanKullbackLeiblerDivergence = data.MeanKullbackLeiblerDivergence();
                    Console.Write(".");
                    Console.WriteLine("Processing mean Normalized Scanpath Saliency...");
                    double meanNormalizedScanpathSaliency = data.MeanNormalizedScanpathSaliency();
                    Console.Write(".");  
                    output.WriteLine(arg1 + "; Mean Cross Correlation; " + 
                    			meanCrossCorrelation + "; Mean Kullback LeiblerDivergence; " + 
                    			meanKullbackLeiblerDivergence + ";  Mean Normalized Scanpath Saliency; " + 
                    			meanNormalizedScanpathSaliency);
                }
                if(task.Contains("imageCoverageWithStep"))
                {
                    Console.WriteLine("Processing JpegCompressionRatio, PngCompressionRatio and MeanOfAbsDiff...");
			    foreach(string result in resultFiles)
			    {
                        // Only the first iteration of each run, marked by the -000 suffix, is
                        // measured here. A lone unnumbered result file is skipped.
                        if(result.EndsWith("-000.txt"))
                        {
                            var imp = new DataPoints(result);
                        var imcov = new ImageCoverage(imp, foveaSize);
                        
                        List<double> jpegs = imcov.JpegCompressionRatio(step);
 					    output.WriteLine(result + "; JpegCompressionRatio; " + FormatList(jpegs) );
 					    
					    List<double> pngs = imcov.PngCompressionRatio(step);
 					    output.WriteLine(result + "; PngCompressionRatio; " + FormatList(pngs) );
 					    
 					    List<double> means = imcov.MeanOfAbsDiff(step);
					    output.WriteLine(result + "; MeanOfAbsDiff; " + FormatList(means) );
 					    Console.Write(".");
                        }
					    
					    
				    }
                }
                if(task.Contains("trajectoryStatsWithStep"))
                {
                    Console.WriteLine("Processing DeflateCompressionRatios and SaccadesLengthFourierEntropies...");
			    foreach(string result in resultFiles)
			    {
					    var imp = new DataPoints(result);
					    var tjcov = new TrajectoryStats(imp);
					    
					    List<double> deflates = tjcov.DeflateCompressionRatios(step);
 					    output.WriteLine(result + "; DeflateCompressionRatios; " + FormatList(deflates) );
					    
					    List<double> entropies = tjcov.SaccadesLengthFourierEntropies(step);
 					    output.WriteLine(result + "; SaccadesLengthFourierEntropies; " + FormatList(entropies) );
 					    Console.Write(".");
				    }
                }
                if(task.Contains("startTime"))
                {
                    Console.WriteLine("Processing StartTime...");
                    foreach(string result in resultFiles)
                    {
                        // Here each result file is read through DynSysStatsSet rather than
                        // DataPoints, unlike the fixation tasks.
                        var imp = new DynSysStatsSet(result);
                        var tjcov = new DynSysMesures(imp);
                        int time = tjcov.StartTime();
					    Console.Write(".");
					    output.WriteLine(result + "; StartTime; " + time );
                    }
                }
                if(task.Contains("compareTo"))
                {
                    Console.WriteLine("Processing MeanCrossCorrelation and MeanKullbackLeiblerDivergence to groundTruth...");
					// Ground truth is found by file name. For results/img12.txt with
					// --compareTo=gt, the image is gt/img12.jpg and the fixation list is
					// gt/img12.stat.
					ImageBuffer groundTruthImage = new ImageBuffer( Path.ChangeExtension(Path.Combine(groundTruth, Path.GetFileName(resultFilename)), "jpg"));
					List<Point[]> groundTruthDataPoints = LoadDataPoints(Path.ChangeExtension(Path.Combine(groundTruth, Path.GetFileName(resultFilename)), "stat"));
					
					DataPoints simulatedDataPoints = null;
					if( resultFiles.Length != 0)
					{
                        HeatMapsSimilarity heatMapsData = new HeatMapsSimilarity(foveaSize);
                        foreach (string resultFile in resultFiles )
                        {
                            // Each file is added to the similarity object, and the variable ends
                            // up holding the last one. That file's ResizedSize sets the size the
                            // ground-truth image is scaled to.
                            simulatedDataPoints = new DataPoints(resultFile);
                            heatMapsData.AddDataPoints(simulatedDataPoints);
                        }
						
						if(resultFiles.Length != 0)
						{
							// The ground-truth image is scaled to the simulated data's size so the
							// map comparisons use matching dimensions. NSS below instead gets the
							// ground-truth points with the original image width and height.
							ImageBuffer resizedGroundTruthImage = Scale.FastResize(groundTruthImage, new ImageBuffer(simulatedDataPoints.ResizedSize.Width, simulatedDataPoints.ResizedSize.Height, BufferFormat.FormatGrayScale), DownsamplingMethod.Box, UpsamplingMethod.Bilinear);
							double meanCrossCorrelation = heatMapsData.MeanCrossCorrelation(resizedGroundTruthImage);
                        	double meanKullbackLeiblerDivergence = heatMapsData.MeanKullbackLeiblerDivergence(resizedGroundTruthImage);
                        	double meanNormalizedScanpathSaliency = heatMapsData.MeanNormalizedScanpathSaliency(groundTruthDataPoints, groundTruthImage.Width, groundTruthImage.Height);
						
    						output.WriteLine(arg1 + "; MeanCrossCorrelation; " + meanCrossCorrelation + 
                    					"; MeanKullbackLeiblerDivergence; " + meanKullbackLeiblerDivergence + 
                    					"; MeanNormalizedScanpathSaliency; " + meanNormalizedScanpathSaliency);
       					 }
       					
					}
					else
					{
						Console.WriteLine("No simulated fixation points file found : trying to load heatmap from an external model...");
						// With no numbered or plain text result, the first argument is read as a
						// grayscale heatmap image.
						ImageBuffer simulatedHeatmap = new ImageBuffer(resultFilename, BufferFormat.FormatGrayScale);
						ImageBuffer resizedGroundTruthImage;
						// Resizing is skipped when the sizes already match, and the ground-truth
						// image itself is then compared.
						if(simulatedHeatmap.Width != groundTruthImage.Width || simulatedHeatmap.Height != groundTruthImage.Height)
						{
							resizedGroundTruthImage = Scale.FastResize(groundTruthImage, new ImageBuffer(simulatedHeatmap.Width, simulatedHeatmap.Height, BufferFormat.FormatGrayScale), DownsamplingMethod.Box, UpsamplingMethod.Bilinear);
						}
						else
						{
							resizedGroundTruthImage = groundTruthImage;
						}
						double meanCrossCorrelation = HeatMapsSimilarity.CrossCorrelation(simulatedHeatmap, resizedGroundTruthImage);
                        double meanKullbackLeiblerDivergence = HeatMapsSimilarity.KullbackLeiblerDivergence(simulatedHeatmap, resizedGroundTruthImage);
                        double meanNormalizedScanpathSaliency = HeatMapsSimilarity.MeanNormalizedScanpathSaliency(simulatedHeatmap, groundTruthDataPoints, groundTruthImage.Width, groundTruthImage.Height);
						
    						output.WriteLine(arg1 + "; MeanCrossCorrelation; " + meanCrossCorrelation + 
                    					"; MeanKullbackLeiblerDivergence; " + meanKullbackLeiblerDivergence + 
                    					"; MeanNormalizedScanpathSaliency; " + meanNormalizedScanpathSaliency);
					}
                }
                if(task.Contains("saccadesStats"))
                {
                    Console.WriteLine("Processing SaccadesStats...");
			    foreach(string result in resultFiles)
			    {
					    var imp= new DataPoints(result);
					    // For example, a 640x480 resized size gives 640, so with the default fovea
					    // of 0.15 the distance passed below is 96.
					    int maxSize = Math.Max(imp.ResizedSize.Width, imp.ResizedSize.Height);
					    var sacCov = new TrajectoryStats(imp);
             		   	List<double> sacLen = sacCov.SaccadesLength();
					    double meanDispLen = sacCov.MeanDisplacementLength(sacLen);
					    // The returned pair holds the fixation count as Key and the mean fixation
					    // time as Value, written in that order.
					    KeyValuePair<int, double> numStops = sacCov.MeanTimeBetweenSaccades(sacLen, foveaSize * maxSize);
					    Console.Write(".");
					    output.WriteLine(result + "; MeanDisplacement; " + meanDispLen + "; NbFixations; " + numStops.Key + "; MeanFixationTime; " + numStops.Value );
				    }
                }
			    // The stopwatch times only the task processing, not argument parsing or file
			    // discovery.
			    sw.Stop();
                Console.WriteLine("Time elapsed: " + FormatTime(sw.Elapsed));
                Console.WriteLine();
		    }

		    // Runs after the using block, once the writer has been closed. An output that is still
		    // empty, such as after a run with no tasks, is deleted. A file that already held lines
		    // from earlier runs is kept.
		    FileInfo outputFi = new FileInfo(outputFile);
		    if (outputFi.Length == 0)
		    {
		    	File.Delete(outputFile);
		    }
		}

        /// <summary>
        /// Each element is followed by "; ", so {1.5, 2} becomes "1.5; 2; " and an empty list gives
        /// an empty string. The trailing separator stays in the written lines.
        /// </summary>
        public static string FormatList<T>( List<T> list)
        {
        	string ret = "";
        	foreach(T val in list)
        	{
        		ret += val.ToString() + "; ";
        	}
        	return ret;	
        }
        
        /// <summary>
        /// Only non-zero parts are printed; for example 1 minute, 0 seconds and 250 ms gives "1
        /// minutes 250 milliseconds". An elapsed time under one millisecond gives an empty string.
        /// Days are printed separately because TimeSpan.Hours wraps at 24.
        /// </summary>
        public static string FormatTime(TimeSpan time)
        {
        	string ret = "";
        	if(time.Days > 0)
        	{
        		ret += time.Days + " days ";
        	}
        	if(time.Hours > 0)
        	{
        		ret += time.Hours + " hours ";
        	}
        	if(time.Minutes > 0)
        	{
        		ret += time.Minutes + " minutes ";
        	}
        	if(time.Seconds > 0)
        	{
        		ret += time.Seconds + " seconds ";
        	}
        	if(time.Milliseconds > 0)
        	{
        		ret += time.Milliseconds + " milliseconds" ; 
        	}
        	
        	return ret;
        }
        
        /// <summary>
        /// Reads one fixation list per line of the stat file and returns them in file order, for
        /// the NSS measure in compareTo.
        /// </summary>
        public static List<Point[]> LoadDataPoints(String statFile)
        {
         StreamReader str = null ;
           List<Point[]> ret = new List<Point[]>();
                        using(str = new StreamReader(statFile))
                        {
                            string line;
                            string[] ips;
                            int nips;
                            Point[] points;
                            while(!str.EndOfStream)
                            {
                                line = str.ReadLine();
                                // Fields are split on single spaces or tabs. Consecutive
                                // separators produce empty fields, which still count toward the
                                // length used below.
                                ips = line.Split(new Char[]{' ', '\t'});
                                // Fields come in triples whose first two are X and Y, and the
                                // count drops one triple. A line of 9 fields gives 2 points, read
                                // from fields 0,1 and 3,4, while a line of 3 to 5 fields gives an
                                // empty array.
                                nips = ips.Length / 3 - 1;
                                points = new Point[nips];
                                // The array is added before it is filled; because the list holds a
                                // reference to it, the filled values appear in the list.
                                ret.Add(points);
                                for(int j = 0 ; j < nips ; j++)
                                {
                                    // Point is a struct, but an array element is changed in place,
                                    // so setting X and Y through points[j] updates the stored
                                    // point.
                                    points[j].X = Convert.ToInt32(ips[j*3]);
                                    points[j].Y = Convert.ToInt32(ips[j*3+1]);
                                }
                            }
                        }
                        return ret;
        }
    }
}
