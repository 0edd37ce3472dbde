/*
 * Reads up to the requested number of frames from an image source picked by the first argument and
 * saves each one as a numbered PNG, printing its name and size. Main disposes the reader that Open
 * returns through a using block. Exit codes are 2 for too few arguments, 1 for any exception and 0
 * otherwise.
 */
using System;
using System.IO;

using SharpVision;
using SharpVision.Capture;

namespace SharpVision.CaptureExample
{
	/// <summary>
	/// SharpVision's example: opens a capture source (a folder of images, an MJPEG camera's
	/// http:// URL or a camera number) and saves the first frames it reads as PNG files.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: SharpVision.CaptureExample.exe <folder | http://url | camera number> <nbFrames> <outputFolder> [width height]");
				return 2;
			}
			try
			{
				int nbFrames = int.Parse(args[1]);
				Directory.CreateDirectory(args[2]);
				using (ICaptureSource source = Open(args))
				{
					for (int i = 0; i < nbFrames; i++)
					{
						ImageBuffer image;
						try
						{
							// A source that runs out throws EndOfStreamException, which ends the
							// loop early instead of returning 1.
							image = source.GetImage(null);
						}
						catch (EndOfStreamException)
						{
							Console.WriteLine("end of the source after " + i + " frame(s)");
							break;
						}
						// The index is padded to three digits, so frame 7 becomes frame007.png.
						string fileName = Path.Combine(args[2], string.Format("frame{0:000}.png", i));
						image.Save(fileName);
						Console.WriteLine(fileName + " " + image.Width + "x" + image.Height);
					}
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
				return 1;
			}
		}

		static ICaptureSource Open(string[] args)
		{
			int camera;
			if (args[0].StartsWith("http://"))
				return new MJPEGStreamReader(args[0], BufferFormat.FormatColor);
			if (!int.TryParse(args[0], out camera))
				return new ImageFilesReader(args[0], BufferFormat.FormatColor);
			string[] cameras = LibVidCapReader.EnumDevices();
			for (int i = 0; i < cameras.Length; i++)
				Console.WriteLine("camera " + i + ": " + cameras[i]);
			// Width and height are read only when both are given, meaning more than four
			// arguments. Otherwise the size is 320x240.
			return new LibVidCapReader(camera, args.Length > 4 ? int.Parse(args[3]) : 320, args.Length > 4 ? int.Parse(args[4]) : 240);
		}
	}
}
