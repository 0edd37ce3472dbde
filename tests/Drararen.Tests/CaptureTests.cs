using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SharpVision;
using SharpVision.Capture;
using Xunit;

namespace Drararen.Tests
{
    /// <summary>SharpVision.Capture's readers: a folder through the example, the cameras through the stand-ins of stubs/.</summary>
    // ExecuteAssembly makes the capture example the entry assembly, which names Application.UserAppDataPath:
    // not while TestAppTests saves and reads its options there
    [Collection("Entry assembly")]
    public class CaptureTests
    {
        /// <summary>
        /// Writes a 24x16 gray image of one level, so that any pixel, here (5, 5), identifies the
        /// file it came from.
        /// </summary>
        static void DrawGray(string fileName, double level, ImageFormat format)
        {
            ImageBuffer image = new ImageBuffer(24, 16, BufferFormat.FormatGrayScale);
            image.Fill(level);
            using (FileStream stream = File.Create(fileName))
                image.Save(stream, format);
        }

        [Fact]
        public void TheExampleSavesEveryImageOfAFolderInNameOrder()
        {
            string dir = TestFiles.NewFolder(), output = TestFiles.NewFolder();
            // Files are written in the order 2, 0, 3, 1 with level 50 * (i + 1), so the output
            // levels can only rise 50, 100, 150, 200 if the example orders by name rather than by
            // creation.
            foreach (int i in new[] { 2, 0, 3, 1 })
                DrawGray(Path.Combine(dir, "frame" + i + ".png"), 50 * (i + 1), ImageFormat.Png);

            string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharpVision.CaptureExample.exe");
            // ExecuteAssembly returns the example's Main result, so 0 means it finished without
            // error.
            Assert.Equal(0, AppDomain.CurrentDomain.ExecuteAssembly(example, new[] { dir, "10", output }));
            Assert.Equal(4, Directory.GetFiles(output).Length);
            for (int i = 0; i < 4; i++)
                Assert.Equal(50 * (i + 1), new ImageBuffer(Path.Combine(output, "frame00" + i + ".png"))[5, 5]);
        }

        [Fact]
        public void MJPEGStreamReaderReadsTheStandInCameraFramesInTurn()
        {
            string dir = TestFiles.NewFolder();
            double[] levels = { 30, 130, 230 };
            for (int i = 0; i < levels.Length; i++)
                DrawGray(Path.Combine(dir, "cam" + i + ".jpg"), levels[i], ImageFormat.Jpeg);
            // Binding to port 0 lets the system pick a free port; the listener is stopped so the
            // server can take that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "mjpeg-server", "mjpeg_server.py");
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + script + "\" \"" + dir + "\" " + port + " 50");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process server = Process.Start(start))
            {
                try
                {
                    // Reading this first line waits until the server announces its three JPEGs,
                    // before any connection is made.
                    Assert.StartsWith("serving 3 JPEG", server.StandardOutput.ReadLine());
                    using (MJPEGStreamReader reader = new MJPEGStreamReader(url, BufferFormat.FormatColor))
                    {
                        int previous = -1;
                        // Four reads from three images make the cycle wrap at least once; each
                        // frame must match a level within 8, which allows for JPEG loss, and must
                        // follow the previous one modulo 3.
                        for (int n = 0; n < 4; n++)
                        {
                            ImageBuffer frame = reader.GetImage(null);
                            Assert.Equal(24, frame.Width);
                            Assert.Equal(16, frame.Height);
                            int index = Array.FindIndex(levels, level => Math.Abs(frame[5, 5, RGB.G] - level) < 8);
                            Assert.True(index >= 0 && (previous < 0 || index == (previous + 1) % levels.Length));
                            previous = index;
                        }
                    }
                }
                finally
                {
                    // Placed in finally so the Python process ends even when an assertion fails.
                    server.Kill();
                    server.WaitForExit();
                }
            }
            // With the server gone, nothing listens on the port, so the constructor itself must
            // fail with a WebException.
            Assert.Throws<WebException>(() => new MJPEGStreamReader(url, BufferFormat.FormatColor));
        }

        [Fact]
        public void LibVidCapReaderGetsFramesOfTheAskedSizeFromTheStandInCamera()
        {
            Assert.Single(LibVidCapReader.EnumDevices());
            Assert.Throws<SharpVisionException>(() => new LibVidCapReader(1, 64, 48));
            using (LibVidCapReader reader = new LibVidCapReader(0, 64, 48))
            {
                ImageBuffer first = reader.GetImage(null), second = reader.GetImage(null);
                Assert.Equal(64, second.Width);
                Assert.Equal(48, second.Height);
                Assert.True(first[63, 0, RGB.R] > 200 && first[0, 0, RGB.R] < 50);
                Assert.Contains(Enumerable.Range(0, first.NbValues), i => first[i] != second[i]);
                // A destination buffer whose size differs from the asked 64x48 is refused.
                Assert.Throws<SharpVisionException>(() => reader.GetImage(new ImageBuffer(32, 24, BufferFormat.FormatColor)));
                reader.Dispose(); // and again by the using block
            }
            // a disposed reader can be collected (made on a thread of its own, whose stack holds no stale copy)
            WeakReference disposed = null;
            Thread thread = new Thread(() =>
            {
                LibVidCapReader reader = new LibVidCapReader(0, 64, 48);
                reader.Dispose();
                disposed = new WeakReference(reader);
            });
            thread.Start();
            thread.Join();
            // WaitForPendingFinalizers lets finalizers run before the weak reference is checked.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(disposed.IsAlive);
        }
    }
}
