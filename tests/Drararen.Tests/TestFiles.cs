using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using SharpVision;

namespace Drararen.Tests
{
    /// <summary>Temporary folders, the images the tests draw, and the programs they start.</summary>
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            // A random name on each call keeps tests from sharing files.
            string dir = Path.Combine(Path.GetTempPath(), "drararen-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Draws a dark colour image with one disc of the given colour and saves it.</summary>
        public static string DrawDisc(string path, int width, int height, int cx, int cy, int radius, double r, double g, double b)
        {
            ImageBuffer image = new ImageBuffer(width, height, BufferFormat.FormatColor);
            // The dark background of 20 sets the disc apart from the rest.
            image.Fill(20);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if ((x - cx) * (x - cx) + (y - cy) * (y - cy) <= radius * radius)
                        image.SetPixel(x, y, b, g, r);
            image.Save(path);
            return path;
        }

        /// <summary>The control of that name among the children of a form or panel.</summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            // The search includes nested children. It takes the first match, and [0] throws when
            // no control has that name.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>Runs one of the programs of bin/ under Mono and returns what it printed.</summary>
        public static string Run(string program, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
            // Only the program path is quoted. The arguments are joined with single spaces, so
            // none may contain a space.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                // All of standard output comes first, then standard error; the two are not
                // interleaved.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                // The exit code is not checked, so callers must judge success from the files or
                // the text.
                process.WaitForExit();
                return output;
            }
        }
    }
}
