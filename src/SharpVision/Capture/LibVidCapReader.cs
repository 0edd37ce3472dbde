/*
 * Captures frames from a libvidcap video device and returns them as 3-byte-per-pixel color images.
 * The constructor initializes the library and acquires the default driver and the chosen source.
 * It then binds the first format that succeeds out of RGB32, YUY2 and I420, and starts callbacks.
 * GetImage and CaptureCallback hand over one frame at a time through m_sync, m_wantOne, m_ipBuffer
 * and m_event. Dispose stops capture and releases the native objects in reverse order of
 * acquisition.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SharpVision.Capture
{
    public class LibVidCapReader : ICaptureSource, IDisposable
    {
        #region Private fields

        private IntPtr m_vidCap;
        private IntPtr m_captureDriver;
        private IntPtr m_videoSource;

        private object m_sync;
        private bool m_disposed;

        /// <summary>
        /// Set by GetImage when a frame is wanted. It is cleared by whichever comes first, the
        /// callback or a GetImage timeout. Frames that arrive while it is false are dropped.
        /// </summary>
        private bool m_wantOne;

        private int m_videoWidth;
        private int m_videoHeight;
        private int m_stride;

        private LibVidCapImports.vidcap_fourccs m_format = (LibVidCapImports.vidcap_fourccs)(-1);
        private ImageBuffer m_ipBuffer;
        private AutoResetEvent m_event;
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable while callbacks
        /// can arrive.
        /// </summary>
        private LibVidCapImports.vidcap_src_capture_callback m_captureCallback;
        /// <summary>
        /// Normal handle passed to the library as user data; it also keeps this instance reachable
        /// until Dispose frees it.
        /// </summary>
        private GCHandle m_selfGCHandle;
        #endregion
        #region Constructors and destructor
        public LibVidCapReader(int iDeviceNum, int iWidth, int iHeight)
        {
            m_sync = new object();
            m_videoWidth = iWidth;
            m_videoHeight = iHeight;
            // Output is 3 bytes per pixel: width 640 gives a stride of 1920.
            m_stride = iWidth * 3;
            m_event = new AutoResetEvent(false);
            //the first step is to initialize libvidcap.dll/libvidcap.so/libvidcap.dylib
            m_vidCap = LibVidCapImports.vidcap_initialize();
            if (m_vidCap == IntPtr.Zero)
            {
                throw new SharpVisionException("Error when initializing Libvidcap.");
            }

            //the second step is to acquire the driver for the capture system.
            m_captureDriver = LibVidCapImports.vidcap_sapi_acquire(m_vidCap, IntPtr.Zero);
            if (m_captureDriver == IntPtr.Zero)
            {
                throw new SharpVisionException("Error acquiring default sapi.");
            }

            //the third step is to update the list of capture sources, then
            //list them and get the first ones as the source to capture from
            int srcListLen = LibVidCapImports.vidcap_src_list_update(m_captureDriver);

            // The value returned by the list update is used as the source count and sizes the
            // array below.
            if (iDeviceNum >= srcListLen)
                throw new SharpVisionException("Video source #" + iDeviceNum + " not available.");

            LibVidCapImports.vidcap_src_info[] srcList = new LibVidCapImports.vidcap_src_info[srcListLen];

            if (LibVidCapImports.vidcap_src_list_get(m_captureDriver, srcListLen, srcList) != 0)
            {
                throw new SharpVisionException("Error get video sources list");
            }

            //the fourth step is to acquire the video source and bind a format.
            //RGB32 is tried first, then YUY2, then I420.
            // Acquire the video source
            m_videoSource = LibVidCapImports.vidcap_src_acquire(m_captureDriver, ref srcList[iDeviceNum]);
            if (m_videoSource == IntPtr.Zero)
            {
                throw new SharpVisionException("Error opening video source.");
            }

            // Get format information about the current 	     video source
            LibVidCapImports.vidcap_fmt_info fmtInfo = new LibVidCapImports.vidcap_fmt_info();
            // fmtInfo is then filled from the source's current format, so fields not overwritten
            // below, such as the frame rate ratio, keep those values.
            LibVidCapImports.vidcap_format_bind(m_videoSource, null);
            LibVidCapImports.vidcap_format_info_get(m_videoSource, fmtInfo);
            fmtInfo.width = iWidth;
            fmtInfo.height = iHeight;
            fmtInfo.fourcc = (int)LibVidCapImports.vidcap_fourccs.VIDCAP_FOURCC_RGB32;
            // Tries fourcc 102, 101, then 100 (RGB32, YUY2, I420). After I420 fails the value
            // drops to 99 and the loop ends with m_format still -1.
            while (fmtInfo.fourcc >= (int)LibVidCapImports.vidcap_fourccs.VIDCAP_FOURCC_I420)
            {
                if (LibVidCapImports.vidcap_format_bind(m_videoSource, fmtInfo) == 0)
                {
                    m_format = (LibVidCapImports.vidcap_fourccs)fmtInfo.fourcc;
                    break;
                }

                fmtInfo.fourcc--;
            }

            if (m_format == (LibVidCapImports.vidcap_fourccs)(-1)) // Failed to bind any format.
            {
                throw new SharpVisionException("Unsupported capture resolution");
            }

            m_selfGCHandle = GCHandle.Alloc(this, GCHandleType.Normal);
            m_captureCallback = new LibVidCapImports.vidcap_src_capture_callback(CaptureCallback);
            LibVidCapImports.vidcap_src_capture_start(m_videoSource, m_captureCallback, GCHandle.ToIntPtr(m_selfGCHandle));
        }
        #endregion

        #region Video capture
        /// <summary>
        /// The instance is taken from userData. Under m_sync it converts at most one frame per
        /// GetImage request into m_ipBuffer, clears m_wantOne and signals m_event. It returns 0 in
        /// every case.
        /// </summary>
        private int CaptureCallback(IntPtr vidcap_src, IntPtr userData,
            ref LibVidCapImports.vidcap_capture_info capInfo)
        {
            GCHandle selfGCHandle = GCHandle.FromIntPtr(userData);
            LibVidCapReader self = (LibVidCapReader)selfGCHandle.Target;

            lock (self.m_sync)
            {
                if (self.m_wantOne && (self.m_ipBuffer != null))
                {
                    self.m_wantOne = false;
                    // YUV formats are first copied into channels 0, 1, 2 as Y, V, U and then
                    // converted in place to B, G, R.
                    switch (self.m_format)
                    {
                        case LibVidCapImports.vidcap_fourccs.VIDCAP_FOURCC_RGB32:
                            self.ReadRGB32(capInfo.video_data);                            
                            break;
                        case LibVidCapImports.vidcap_fourccs.VIDCAP_FOURCC_I420:
                            self.ReadI420(capInfo.video_data);                            
                            self.YUV2RGB();
                            break;
                        case LibVidCapImports.vidcap_fourccs.VIDCAP_FOURCC_YUY2:
                            self.ReadYUY2(capInfo.video_data);
                            self.YUV2RGB();
                            break;
                    }

                    self.m_event.Set();
                }
            }
            return 0; // 0 == successfully read buffer        
        }

        /// <summary>
        /// Drops the fourth byte of each 4-byte source pixel. At width 640, pixel x=10 of row 2 is
        /// read from 2*2560+40 = 5160 and written at 2*1920+30 = 3870.
        /// </summary>
        private unsafe void ReadRGB32(IntPtr videoData)
        {
            byte* buff = (byte*)videoData;

            int stride = m_videoWidth * 4;

            m_ipBuffer.ForEachLine(delegate(int y)
            {
                for (int x = 0; x < m_videoWidth; x++)
                {
                    m_ipBuffer[y * m_stride + 3 * x] = buff[y * stride + 4 * x];
                    m_ipBuffer[y * m_stride + 3 * x + 1] = buff[y * stride + 4 * x + 1];
                    m_ipBuffer[y * m_stride + 3 * x + 2] = buff[y * stride + 4 * x + 2];
                }

            });
        }

        /// <summary>
        /// I420 is planar: a full-size Y plane followed by U and V planes of half width and half
        /// height, each chroma sample shared by a 2x2 block. For 640x480, uOffset is 307200 and
        /// vOffser is 307200 + 320*240 = 384000. Pixel (5, 3) takes U from 307200 + 1*320 + 2.
        /// </summary>
        private unsafe void ReadI420(IntPtr videoData)
        {
            byte* buff = (byte*)videoData;

            int strideY = m_videoWidth;
            int strideUV = m_videoWidth / 2;

            int uOffset = m_videoWidth * m_videoHeight;
            int vOffser = uOffset + m_videoWidth / 2 * (m_videoHeight / 2);
            m_ipBuffer.ForEachLine(delegate(int y)
            {
                int _y = y >> 1;
                for (int x = 0; x < m_videoWidth; x++)
                {

                    int _x = x >> 1;

                    m_ipBuffer[y * m_stride + 3 * x] = buff[y * (strideY) + x];
                    m_ipBuffer[y * m_stride + 3 * x + 2] = buff[uOffset + _y * (strideUV) + _x];
                    m_ipBuffer[y * m_stride + 3 * x + 1] = buff[vOffser + _y * (strideUV) + _x];
                }
            });
        }

        /// <summary>
        /// YUY2 packs two pixels into four bytes, Y0 U Y1 V, so the source stride is width*2. Pixel
        /// x=5 reads Y at byte 10 and shares group c=2, taking U from byte 9 and V from byte 11.
        /// </summary>
        private unsafe void ReadYUY2(IntPtr videoData)
        {
            byte* buff = (byte*)videoData;
            int stride = m_videoWidth * 2;
            m_ipBuffer.ForEachLine(delegate(int y)
             {
                 for (int x = 0; x < m_videoWidth; x++)
                 {
                     int c = x >> 1;
                     m_ipBuffer[y * m_stride + 3 * x] = buff[y * (stride) + x * 2];
                     m_ipBuffer[y * m_stride + 3 * x + 2] = buff[y * (stride) + c * 4 + 1];
                     m_ipBuffer[y * m_stride + 3 * x + 1] = buff[y * (stride) + c * 4 + 3];
                 }
             });
        }

        /// <summary>
        /// Applies the full-range YCbCr formulas used by JPEG, reading Y, V, U and writing B, G, R
        /// back into the same channels. For Y=100, U=128, V=150: R = 100 + 1.402*22 = 130.8, G =
        /// 100 - 0.71414*22 = 84.3, B = 100. This method does no clamping, so results can fall
        /// outside 0..255.
        /// </summary>
        private void YUV2RGB()
        {
            m_ipBuffer.ForEachLine(delegate(int line)
            {
                double r, g, b;
                double u, v, y;

                for (int col = 0; col < m_videoWidth; col++)
                {
                    y = m_ipBuffer[line * m_stride + 3 * col];
                    v = m_ipBuffer[line * m_stride + 3 * col + 1];
                    u = m_ipBuffer[line * m_stride + 3 * col + 2];

                    b = (y + 1.772 * (u - 128));
                    g = (y - 0.34414 * (u - 128) - 0.71414 * (v - 128));
                    r = (y + 1.402 * (v - 128));
                  
                    m_ipBuffer[line * m_stride + 3 * col] = b;
                    m_ipBuffer[line * m_stride + 3 * col + 1] = g;
                    m_ipBuffer[line * m_stride + 3 * col + 2] = r;


                }
            });
        }
        #endregion

        #region ICaptureSource Members

        /// <summary>
        /// Null allocates a buffer of the video size in FormatColor. Any other buffer must match
        /// width, height and format exactly.
        /// </summary>
        public ImageBuffer GetImage(ImageBuffer image)
        {
            if(image==null)
                image = new ImageBuffer(m_videoWidth, m_videoHeight, BufferFormat.FormatColor);
            else if (image.Width != m_videoWidth || image.Height != m_videoHeight || image.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("Destination ImageBuffer must have the size and format of the video");
            
            // Armed under m_sync so the callback sees the buffer and the flag together. Reset
            // discards a signal a callback may have left just after an earlier timeout.
            lock (m_sync)
            {
                m_ipBuffer = image;
                m_wantOne = true;
                m_event.Reset();
            }
            // Waits up to 1000 ms. On timeout m_wantOne is cleared under the lock, so a later
            // frame is not written into a buffer the caller has given up on.
            if (!m_event.WaitOne(1000, false))
            {
                lock (m_sync)
                    m_wantOne = false;
                throw new SharpVisionException("Timeout waiting to get picture");
            }
            return image;
        }

        public int Width
        {
            get { return m_videoWidth; }
        }

        public int Height
        {
            get { return m_videoHeight; }
        }

        public int Stride
        {
            get
            {
                return m_stride;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Capture is stopped before the source is released, as the import requires, and before the
        /// GC handle that callbacks resolve is freed. The library objects are then released in
        /// reverse order of acquisition, and m_disposed makes later calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed)
                return;
            if (m_videoSource != IntPtr.Zero)
                LibVidCapImports.vidcap_src_capture_stop(m_videoSource);
            m_captureCallback = null;
            if (m_selfGCHandle.IsAllocated)
                m_selfGCHandle.Free();
            if (m_videoSource != IntPtr.Zero)
                LibVidCapImports.vidcap_src_release(m_videoSource);
            if (m_captureDriver != IntPtr.Zero)
                LibVidCapImports.vidcap_sapi_release(m_captureDriver);
            if (m_vidCap != IntPtr.Zero)
                LibVidCapImports.vidcap_destroy(m_vidCap);
            m_disposed = true;
        }

        /// <summary>
        /// While m_selfGCHandle is allocated the instance stays reachable. So this runs only when
        /// the handle was never allocated or was already freed.
        /// </summary>
        ~LibVidCapReader()
        {
            if (!m_disposed)
            {
                Dispose();
            }
        }

        #endregion

        #region Static members
        
        /// <summary>
        /// Opens its own library state and default driver, copies each source's description and
        /// releases both before returning. Position i matches the list index the constructor uses
        /// for iDeviceNum.
        /// </summary>
        public static String[] EnumDevices()
        {
            //the second step is to acquire the driver for the capture system.
            IntPtr vidCap = LibVidCapImports.vidcap_initialize();
            if (vidCap == IntPtr.Zero)
            {
                throw new SharpVisionException("Error when initializing Libvidcap.");
            }
            IntPtr captureDriver = LibVidCapImports.vidcap_sapi_acquire(vidCap, IntPtr.Zero);
            if (captureDriver == IntPtr.Zero)
            {
                LibVidCapImports.vidcap_destroy(vidCap);
                throw new SharpVisionException("Error acquiring default sapi.");
            }

            int srcListLen = LibVidCapImports.vidcap_src_list_update(captureDriver);
            LibVidCapImports.vidcap_src_info[] srcList = new LibVidCapImports.vidcap_src_info[srcListLen];
            if (LibVidCapImports.vidcap_src_list_get(captureDriver, srcListLen, srcList) != 0)
            {
                LibVidCapImports.vidcap_sapi_release(captureDriver);
                LibVidCapImports.vidcap_destroy(vidCap);
                throw new SharpVisionException("Error get video sources list");
            }
            String[] names = new String[srcList.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = srcList[i].description;
            }
            LibVidCapImports.vidcap_sapi_release(captureDriver);
            LibVidCapImports.vidcap_destroy(vidCap);
            return names;
        }

        #endregion
    }
}
