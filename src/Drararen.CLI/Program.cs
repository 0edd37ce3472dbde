/*
 * Runs a batch saliency simulation from the command line: Settings.Parse turns the arguments into
 * a source list and options, and Main then loops over every file and repetition. Each run either
 * steps a VisualSystem and writes one fixation point per step to a semicolon-separated text file,
 * or, with directSaliencyMap, saves a single saliency map image per still image. ResizeImage
 * scales each input before it reaches the visual system, and FormatTime renders the elapsed and
 * estimated times shown on the console. If any video is found, only videos are processed and the
 * images are ignored.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;

using SharpVision;
using SharpVision.Filters;

using Drararen.Vision;
using System.Drawing;
using SharpVision.Capture;
using System.Diagnostics;

namespace Drararen.CLI
{
	/// <summary>
	/// Max and Min are never used for scaling directly; ResizeImage turns them into Width or Height
	/// based on the source's aspect.
	/// </summary>
	public enum ResizeMode { None, Width, Height, Max, Min };
	

	[Serializable]
	public class Settings
	{
		/// <summary>
		/// Empty means "use the current directory"; Main overwrites it on the first run, so every
		/// later output goes to that directory.
		/// </summary>
		public string outputDir="";
		public string parameters="";
		public List<string> sourceImages;
		public List<string> sourceVideos;
		public int nbHeatingIterations;
		/// <summary>
		/// For still images this is the number of fixation rows written per run; video runs stop at
		/// end of stream instead.
		/// </summary>
		public int nbIterations=300;
		/// <summary>
		/// Read only in video mode: a new frame is fetched once every this many simulation steps.
		/// </summary>
		public int nbStepsPerFrame=1;
		public bool outputStats;
		public bool directSaliencyMap;
		public ResizeMode resizeMode = ResizeMode.None;
		/// <summary>
		/// Only meaningful when resizeMode is not None; it becomes the target width or height in
		/// pixels.
		/// </summary>
		public int resizeTo=-1; 
		public int repeat = 1;
		public double forgettingFactor;
		public double feedbackFactor = 0.0;

		/// <summary>
		/// Sorts a path into images or videos by its lower-cased extension, so ".JPG" counts as an
		/// image; any other extension throws and aborts parsing.
		/// </summary>
		public void AddFile(string fileName)
		{
			switch (Path.GetExtension(fileName).ToLower())
			{
				case ".jpg":
				case ".jpeg":
				case ".tif":
				case ".tiff":
				case ".gif":
				case ".bmp":
				case ".png":
					sourceImages.Add(fileName);
				break;
				case ".avi":
				case ".mpg":
				case ".mpeg":
				case ".mov":
				case ".mp4":
				case ".flv":
				case ".ogv":
				case ".mkv":
					sourceVideos.Add(fileName);
				break; 
				default:
					throw new Exception("Unhandled files extension : "+Path.GetExtension(fileName).ToLower());
			}
		}
		
		/// <summary>
		/// args[0] is always the source: a list file (-l), a directory (-d) or a single file. The
		/// remaining arguments are options in "--name=value" form, except -o and -p, which take the
		/// next argument as their value.
		/// </summary>
		public void Parse(string[] args)
		{
			// Starts at 1 for a single-file source; -l and -d consume args[1] as well and bump it
			// to 2.
			int i=1; // will skip the first argument
			sourceImages = new List<string>();
			sourceVideos = new List<string>();
			
			switch (args[0])
			{
				// file containing a list of images to process
				case "-l":
					// Each line of the list is passed to AddFile, so one unsupported extension in
					// the list stops the whole parse.
					using (StreamReader reader = new StreamReader(args[1].Trim('"')))
					{
						while (!reader.EndOfStream)
						{
							AddFile(reader.ReadLine());
						}
					}
					i++;
				break;
				case "-d":
					DirectoryInfo info = new DirectoryInfo(args[1].Trim('"'));
					string[] imageExt = new string[]{".jpg", ".jpeg", ".tif", ".tiff", ".gif", ".bmp", ".png"};
					string[] videoExt = new string[]{".avi", ".mpg", ".mpeg", ".mov", ".mp4", ".flv", ".ogv", ".mkv"};
					// GetFiles is not recursive, and files with other extensions are skipped
					// silently rather than rejected as in AddFile.
					foreach (FileInfo fileInfo in info.GetFiles())
					{
						foreach (string ext in imageExt)
						{
							if (fileInfo.FullName.ToLower().EndsWith(ext))
							{
								sourceImages.Add(fileInfo.FullName);
							}
						}
						foreach (string ext in videoExt)
						{
							if (fileInfo.FullName.ToLower().EndsWith(ext))
							{
								sourceVideos.Add(fileInfo.FullName);
							}
						}
					}
					i++;
				break;
				default :
					AddFile(args[0]);					
				break;
			}
			
			for (int j=i; j<args.Length; j++)
			{
				char[] separator = {'='}; 
				// Only opt[1] is read, so a value holding a second '=' is cut there, and a
				// value-taking option written without "=value" fails with an index error.
				string[] opt = args[j].Split(separator);
				switch (opt[0])
				{
					case "--forgettingFactor":
					{
						forgettingFactor = Convert.ToDouble(opt[1]);
					}
					break;
					case "--feedbackFactor":
					{
						feedbackFactor = Convert.ToDouble(opt[1]);
					}
					break;
					case "--directSaliencyMap":
					{
						directSaliencyMap = true;
					}
					break;
					case "--outputStats":
					{
						outputStats = true;
					}
					break;
					case "--nbHeatingIterations":
					{
						nbHeatingIterations=Convert.ToInt32(opt[1]);
					}
					break;
					case "--nbIterations":
					{
						nbIterations=Convert.ToInt32(opt[1]);
					}
					break;
					case "--nbStepsPerFrame":
					{
						nbStepsPerFrame=Convert.ToInt32(opt[1]);
					}
					break;
					case "--resizeTo":
					{
						resizeTo = Convert.ToInt32(opt[1]);
					}
					break;
					case "--resizeMode":
					{
						// Case-insensitive, so "max" and "Max" both map to ResizeMode.Max; an
						// unknown name throws.
						resizeMode = (ResizeMode)Enum.Parse(typeof(ResizeMode),opt[1],true);
					}
					break;
					case "--repeat":
						repeat = Convert.ToInt32(opt[1]);
					break;
					case "--outputDir":
					case "-o":
					{
						// Consumes the following argument as the directory and skips it in the
						// loop.
						outputDir = args[j+1];
						j++;
					}
					break;
					case "--parameters":
					case "-p":
					{
						parameters = args[j+1];
						j++;
					}
					break;
					default:
						throw new Exception("Unknown comand line option : "+args[j]);
				}
			}
		}

		/// <summary>
		/// Writes every public field as XML with XmlSerializer, which Load reads back.
		/// </summary>
		public void Save(string fileName)
		{
			System.Xml.Serialization.XmlSerializer saveXML = new System.Xml.Serialization.XmlSerializer(typeof(Settings));

			using (StreamWriter saveFile = new StreamWriter(fileName))
			{
				saveXML.Serialize(saveFile, this);
			}
		}

		/// <summary>
		/// Throws FileNotFoundException when the file is missing instead of returning null; DTDs
		/// are ignored and no resolver is set while reading the XML.
		/// </summary>
		public static Settings Load(string fileName)
		{
			Settings settings = null;
			if (File.Exists(fileName))
			{
				System.Xml.Serialization.XmlSerializer loadXML = new System.Xml.Serialization.XmlSerializer(typeof(Settings));

				using (StreamReader readerFile = new StreamReader(fileName))
				using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(readerFile, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null }))
				{
					settings = (Settings)loadXML.Deserialize(xmlReader);
				}
			}
			else
			{
				throw new FileNotFoundException("Could not load setting file : '"+fileName+"'.");
			}
			return settings;
		}

	}

	class Program
	{
		static void Main(string[] args)
		{
			
			// With no arguments only the short usage line is printed.
			if (args.Length<1)
			{
				Console.WriteLine("Usage: Drararen.CLI.exe imageFile.jpg | -l imageList.txt | -d imageDirectory [options]");
				return;
			}
			
			// The full help appears only when "--help" is the sole argument; anywhere else it is
			// rejected by Parse as an unknown option.
			if ((args.Length==1) && (args[0]=="--help"))
			{
				Console.WriteLine("Usage: Drararen.CLI.exe imageFile.jpg | -l imageList.txt | -d imageDirectory [options]");
				Console.WriteLine();
				Console.WriteLine("List of options :");
				Console.WriteLine("-p | --parameters FILE\tFile containing custom parameters for the preys / predators system.");
				Console.WriteLine("-o | --outputDir DIR\tDirectory where the output files will be written (Default:\"\")");
				Console.WriteLine("--forgettingFactor=N \tForgetting factor used for retinal map based feedback (Default:0.0)");
				Console.WriteLine("--feedbackFactor=N \tFeedback factor used for retinal map based feedback (Default:0.0)");
				Console.WriteLine("--directSaliencyMap\tByPasses the preyPredatorsSystem and generate saliency maps directly from the conspicuity maps");
				Console.WriteLine("--nbHeatingIterations=N\tNumber of iteration run for initializing the preys / predators system (Default:0)");
				Console.WriteLine("--nbterations=N\tNumber of iterations run on the current image (Default:300)");
				Console.WriteLine("--nbStepsPerFrame=N\tNumber of simulation steps run on each video frame (only valid for videos) (Default:1)");
				Console.WriteLine("--resizeMode=[None|Min|Max|Width|Height]\tResizing mode used to scale source image. Whichever mode is chosen, image aspect ratio is kept unchanged. (Defaut:None)");
				Console.WriteLine("--resizeTo=N\tTarget size for image resizing. (Default:0)");
				Console.WriteLine("--repeat=N\tRun the simulation N times on each image. (Default:1)");
				Console.WriteLine("--outputStats\tOutputs preys/predators maps statistics. (Default:false)");

				return;
			}
			

			Settings settings = new Settings();
			
			settings.Parse(args);


			Stopwatch time= new Stopwatch(); 
			time.Start();
			
			// Counts finished runs across all files and repetitions; it drives the ETA, the speed
			// figure and the "file n/m" label.
			int nbProcessedSimul=0;
			// Step counter shared across the whole batch and not reset per file; it cycles from 0
			// to nbStepsPerFrame-1.
			int counter=0;
			
			string estimatedTime = "unknown";
			string speed ="";
			string extraStatsHeader = "";
			string extraStats = "";
			
			VisualSystem vs;
			
			List<string> fileList;
			
			if (settings.sourceVideos.Count!=0)
			{
				Console.WriteLine("We are treating videos !");
				fileList = settings.sourceVideos;
			} 
			else
			{
				Console.WriteLine("We are treating images !");
				fileList = settings.sourceImages;
			}
			
			foreach (string fileName in fileList)
			{
				// nbProcessedSimul/repeat+1 gives the file index; with repeat=3 and 4 runs done,
				// 4/3+1 = file 2.
				Console.WriteLine("Processing  file "+(nbProcessedSimul/settings.repeat+1)+"/"+fileList.Count+" : "+fileName);				

				for (int i=0;i<settings.repeat;i++)
				{
					// Skipped only on the very first run, where nbProcessedSimul is 0 and would
					// divide by zero.
					if (!((i==0)&&(nbProcessedSimul==0)))
					{
						// Total projected time is runs to do × elapsed / runs done; 10 files ×
						// repeat 2 after 5 runs in 50000 ms gives 10*2*50000/5 = 200000 ms.
						estimatedTime = FormatTime(TimeSpan.FromMilliseconds(fileList.Count*settings.repeat*time.ElapsedMilliseconds/nbProcessedSimul));
						// Integer figure of simulation steps per second: 5 runs of 0+300 steps in
						// 50000 ms gives 1000*5*300/50000 = 30.
						speed = " ("+(1000*nbProcessedSimul*(settings.nbHeatingIterations+settings.nbIterations)/(time.ElapsedMilliseconds))+" fps)";
					}
					Console.WriteLine("Running  simulation "+(i+1)+"/"+settings.repeat);
					Console.WriteLine("Time elapsed: "+FormatTime(time.Elapsed)+" / "+estimatedTime+speed);
					
					if (settings.outputDir=="")
					{
						settings.outputDir=Directory.GetCurrentDirectory();
					}
					
					if (!Directory.Exists(settings.outputDir))
					{
						Directory.CreateDirectory(settings.outputDir);
					}
					
					string nStr = "";
					if (settings.repeat!=1)
					{
						// The "-000" format keeps the dash and pads to three digits, so run 0
						// becomes "-000" and run 12 becomes "-012".
						nStr = i.ToString("-000");
					}
					
					string outputFileName = Path.Combine(Path.GetDirectoryName(fileName),Path.GetFileNameWithoutExtension(fileName) + nStr + ".txt");
					if (settings.outputDir!="")
					{
						// Because outputDir was filled from the current directory above, this
						// branch always applies and the source's own folder is never used.
						outputFileName = Path.Combine(settings.outputDir, Path.GetFileName(outputFileName));
					}
					
					StreamWriter outputFile;
					try 
					{
						outputFile = new System.IO.StreamWriter(outputFileName);
					} 
					catch (Exception e)
					{
						Console.WriteLine("There was a problem creating output file : '"+outputFileName+"'.");
						Console.WriteLine(e.Message);
						// Any failure to open the output or the image returns from Main, which
						// ends the whole batch, not just this file.
						return;
					}
					
					ImageBuffer image;
					FFmpegReader videoReader = null;
					
					if (fileList == settings.sourceImages)
					{
						
						try
						{
							image = new ImageBuffer(fileName,BufferFormat.FormatColor);
							
						} catch (Exception e)
						{
							Console.WriteLine("There was a problem opening image file : '"+fileName+"'.");
							Console.WriteLine(e.Message);
							return;
						}
					} 
					else
					{
						videoReader = new FFmpegReader(fileName);
						// For videos the buffer is sized to the stream and filled frame by frame
						// inside the step loop.
						image = new ImageBuffer(videoReader.Width, videoReader.Height, BufferFormat.FormatColor);
					}
					
					if (!settings.directSaliencyMap)
					{
						using (outputFile)
						{
							// Aggregate joins the arguments with single spaces, so quoting from
							// the original shell line is not reproduced.
							outputFile.WriteLine("Command line: "+args.Aggregate((s1,s2) => s1+" "+s2));
							
							outputFile.WriteLine("File: "+fileName);
							outputFile.WriteLine("Original size: "+image.Width+"x"+image.Height);
							
							ImageBuffer img = ResizeImage(image, settings.resizeMode, settings.resizeTo);
							
							// Checked on the resized image, so a small resizeTo can trigger it
							// even when the source is large; it exits the program.
							if (Math.Min(img.Width, img.Height) < 16)
							{
								System.Console.WriteLine("Source Image too small (smallest size < 16 pixels)... aborting !");
								return;
							}
							
							outputFile.WriteLine("Resized size: "+img.Width+"x"+img.Height);
							
							extraStatsHeader =  settings.outputStats? 
									"; Intensity Prey Min; Color Prey Min; Orientation Prey Min; Motion Prey Min; Predator Min; "+
									"Intensity Prey Max; Color Prey Max; Orientation Prey Max; Motion Prey Max; Predator Max; "+
									"Intensity Prey Mean; Color Prey Mean; Orientation Prey Mean; Motion Prey Mean;  Predator Mean; "+
									"Intensity Prey Entropy; Color Prey Entropy; Orientation Prey Entropy; Motion Prey Entropy;  Predator Entropy"
									:
									"";
							
							// Column header; when outputStats is set it adds 20 columns: Min, Max,
							// Mean and Entropy for each of the five maps.
							outputFile.WriteLine("Frame number; X fixation; Y fixation"+extraStatsHeader);
			
							
							if (settings.parameters=="")
							{
								vs = new VisualSystem(false);
							}
							else
							{
								vs = VisualSystem.Load(settings.parameters);
							}
							
							// The top-down system is attached only for a non-zero feedbackFactor;
							// forgettingFactor alone has no effect.
							if (settings.feedbackFactor!=0)
							{
								vs.TopDownSystem = new BasicTopDownSystem(vs);
								((vs.TopDownSystem as BasicTopDownSystem)).FeedbackFactor = settings.feedbackFactor;
								((vs.TopDownSystem as BasicTopDownSystem)).ForgettingFactor = settings.forgettingFactor;
							}
							
							ImageBuffer initImg = img.CreateFrom();
							
							// Heating steps write no output; only the first passes the CreateFrom
							// buffer and the rest pass null.
							for (int k=0; k<settings.nbHeatingIterations;k++)
							{
								if (k==0)
								{
									vs.Update(initImg);
								}
								else
								{
									vs.Update(null);
								}
							}
							
							int j=0;
							while (true)
							{
								try
								{
									// A new frame is read only when the shared counter is back at
									// 0; with nbStepsPerFrame=3 frames are read at steps 0, 3, 6.
									if ((counter==0) && (videoReader!=null))
									{
										videoReader.GetImage(image);
										img = ResizeImage(image, settings.resizeMode, settings.resizeTo);
										System.Console.Write(".");
									}
									counter++;
									if (counter>=settings.nbStepsPerFrame)
									{
										counter=0;
									}
									
									// Still images feed the picture only on step 0 and pass null
									// afterwards; videos pass the current frame on every step.
									if ((j==0)||(videoReader!=null))
									{
										vs.Update(img);
									}
									else
									{
										vs.Update(null);
									}
									
									if (settings.outputStats)
									{
										DynSysStats stats = vs.Attention.GetDynsSysStats();
										
										// Indices 0 to 4 follow the header's order: intensity,
										// color, orientation and motion preys, then predator.
										extraStats = "; "+stats.GetStats(DynSysStats.StatType.Min)[0]+"; "+stats.GetStats(DynSysStats.StatType.Min)[1]+"; "+stats.GetStats(DynSysStats.StatType.Min)[2]+"; "+stats.GetStats(DynSysStats.StatType.Min)[3]+"; "+stats.GetStats(DynSysStats.StatType.Min)[4]+"; "+
											stats.GetStats(DynSysStats.StatType.Max)[0]+"; "+stats.GetStats(DynSysStats.StatType.Max)[1]+"; "+stats.GetStats(DynSysStats.StatType.Max)[2]+"; "+stats.GetStats(DynSysStats.StatType.Max)[3]+"; "+stats.GetStats(DynSysStats.StatType.Max)[4]+"; "+
											stats.GetStats(DynSysStats.StatType.Mean)[0]+"; "+stats.GetStats(DynSysStats.StatType.Mean)[1]+"; "+stats.GetStats(DynSysStats.StatType.Mean)[2]+"; "+stats.GetStats(DynSysStats.StatType.Mean)[3]+"; "+stats.GetStats(DynSysStats.StatType.Mean)[4]+"; "+
											stats.GetStats(DynSysStats.StatType.Entropy)[0]+"; "+stats.GetStats(DynSysStats.StatType.Entropy)[1]+"; "+stats.GetStats(DynSysStats.StatType.Entropy)[2]+"; "+stats.GetStats(DynSysStats.StatType.Entropy)[3]+"; "+stats.GetStats(DynSysStats.StatType.Entropy)[4];
									}
									
									outputFile.WriteLine(j+"; "+vs.FixationPoint.X+"; "+vs.FixationPoint.Y+extraStats);
									j++;
								}
								catch (EndOfStreamException)
								{
									// Marks the end of the video stream; the loop below ends the
									// run when it sees -1.
									j=-1;
								}
								
								// Still images stop after nbIterations rows; videos fall through
								// and only leave at end of stream.
								if (videoReader==null)
								{
									if (j>=settings.nbIterations)
									{
										break;
									}
									else
									{
										continue;
									}
								}
								
								if ((videoReader==null) || (j==-1))
								{
									break;
								}
							}
						}
					}
					else
					{
						// The text output is not used in this mode, so it is closed and deleted
						// before the map is written.
						outputFile.Dispose();
						File.Delete(outputFileName);
						// Only still images produce a saliency map here; video runs in this mode
						// write nothing.
						if (videoReader==null)
						{
							// creating output file
							if (!Directory.Exists(settings.outputDir))
							{
								Directory.CreateDirectory(settings.outputDir);
							}
							outputFileName = Path.Combine(Path.GetDirectoryName(fileName),Path.GetFileNameWithoutExtension(fileName) + "-SM.png");
			
							if (settings.outputDir!="")
							{
								outputFileName = Path.Combine(settings.outputDir, Path.GetFileName(outputFileName));
							}

							image = ResizeImage(image,settings.resizeMode, settings.resizeTo);
							
							if (Math.Min(image.Width, image.Height) < 16)
							{
								System.Console.WriteLine("Source Image too small (smallest size < 16 pixels)... aborting !");
								return;
							}
							
							// initializing Visual System
							if (settings.parameters=="")
							{
								vs = new VisualSystem();
							}
							else
							{
								vs = VisualSystem.Load(settings.parameters);
							}
							
							// get Saliency Map
							vs.Update(image);
							
							// The map comes straight from the conspicuity maps after a single
							// Update, without stepping the prey/predator dynamics.
							ImageBuffer outputImg = vs.Maps.GetDirectSaliencyMap();

							outputImg.Save(outputFileName);
						}
					}
					
					// free the video reader
					if (videoReader!=null)
					{
						videoReader.Dispose();
						videoReader=null;
					}
					Console.WriteLine();
					nbProcessedSimul++;

				}
				
			}
			time.Stop();
		}
		
		/// <summary>
		/// Returns the source instance itself when no scaling applies; otherwise it returns a new
		/// buffer holding the other side scaled to keep the aspect ratio, using integer division.
		/// </summary>
		public static ImageBuffer ResizeImage(ImageBuffer source, ResizeMode mode, int resizeTo)
		{
			ImageBuffer output = source;
			
			// Max picks the longer side and Min the shorter; a square image goes to Height in both
			// cases. For example, 800x600 with Max and 400 gives 400x300.
			if (mode==ResizeMode.Max)
				mode = source.Width>source.Height? ResizeMode.Width : ResizeMode.Height;
			
			if (mode==ResizeMode.Min)
				mode = source.Width<source.Height? ResizeMode.Width : ResizeMode.Height;

			switch (mode)
			{
				case ResizeMode.Width : 
					output = new ImageBuffer(resizeTo, (resizeTo*source.Height)/source.Width, source.Format);
					break;
				case ResizeMode.Height :
					output = new ImageBuffer((resizeTo*source.Width)/source.Height, resizeTo, source.Format);
					break;
				case ResizeMode.None :
					break;
			}

			if (output!=source) 
			{
				// Box filtering is used when shrinking and bilinear interpolation when enlarging.
				Scale.FastResize(source, output, DownsamplingMethod.Box, UpsamplingMethod.Bilinear);
			}

			return output;
		}

		/// <summary>
		/// Zero-valued parts are left out and milliseconds are dropped, so 1 h 0 min 5 s reads "1
		/// hours 5 seconds" and anything under a second is an empty string.
		/// </summary>
		public static string FormatTime(TimeSpan time)
		{
			string s = "";
			if (time.Days>0) s+=time.Days+" days ";
			if (time.Hours>0) s+=time.Hours+" hours ";
			if (time.Minutes>0) s+=time.Minutes+" minutes ";
			if (time.Seconds>0) s+=time.Seconds+" seconds";
			return s;
		}

	}
}
