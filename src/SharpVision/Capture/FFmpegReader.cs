using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.IO;

namespace SharpVision.Capture
{
	// Windows only
	public class FFmpegReader : ICaptureSource
	{
		private bool m_disposed;
		private FFmpegImports.FormatContext formatCtx;
		private FFmpegImports.CodecContext codecContext;
		private FFmpegImports.Codec codec;
		private FFmpegImports.Frame frame, frameRGB;
		private FFmpegImports.Packet packet;
		private int numBytes;
		private IntPtr buffer;
		private IntPtr img_convert_ctx;
		private int videoStreamIdx = -1;
		/// <summary>
		/// Registration runs once per process, before the first file is opened.
		/// </summary>
		private static bool allRegistered = false;

		public FFmpegReader(string fileName)
		{
			if(!allRegistered)
			{
				FFmpegImports.av_register_all();
				allRegistered = true;
			}

			// The native call fills formatCtx.ptr through the reference.
			if(FFmpegImports.av_open_input_file(ref formatCtx.ptr, fileName, IntPtr.Zero, 0, IntPtr.Zero) != 0)
				throw new SharpVisionException("Could not open file : " + fileName);

			if(FFmpegImports.av_find_stream_info(formatCtx.ptr) < 0)
				throw new SharpVisionException("Could not find stream information for file : " + fileName);

			FFmpegImports.Stream stream;
			// The first video stream wins, and later ones are ignored.
			for(int i = 0; i < formatCtx.nb_streams; i++)
			{
				stream.ptr = formatCtx.getStream(i);
				codecContext.ptr = stream.codec_context;
				if(codecContext.codec_type == FFmpegImports.CODEC_TYPE_VIDEO)
				{
					videoStreamIdx = i;
					break;
				}
			}
			if(videoStreamIdx == -1)
				throw new SharpVisionException("Could not find any video stream in file : " + fileName);

			stream.ptr = formatCtx.getStream(videoStreamIdx);
			codecContext.ptr = stream.codec_context;
			codec.ptr = FFmpegImports.avcodec_find_decoder(codecContext.codec_id);
			if(codec.ptr == IntPtr.Zero)
				throw new SharpVisionException("Could not find any decoder for file : " + fileName);

			if(FFmpegImports.avcodec_open(codecContext.ptr, codec.ptr) < 0)
				throw new SharpVisionException("Could not open codec for file : " + fileName);

			frame.ptr = FFmpegImports.avcodec_alloc_frame();
			if(frame.ptr == IntPtr.Zero)
				throw new SharpVisionException("Could not allocate frame");

			frameRGB.ptr = FFmpegImports.avcodec_alloc_frame();
			if(frameRGB.ptr == IntPtr.Zero)
				throw new SharpVisionException("Could not allocate frame");

			// avpicture_fill points frameRGB's planes into buffer, so buffer must live as long as
			// frameRGB. It is freed in Dispose.
			numBytes = FFmpegImports.avpicture_get_size(FFmpegImports.PIX_FMT_BGR24, codecContext.width, codecContext.height);
			buffer = Marshal.AllocHGlobal(numBytes);
			if(FFmpegImports.avpicture_fill(frameRGB.ptr, buffer, FFmpegImports.PIX_FMT_BGR24, codecContext.width, codecContext.height) < 0)
				throw new SharpVisionException("Could not fill picture with buffer");
		}

		public ImageBuffer GetImage(ImageBuffer image)
		{
			// A null destination gets a new color buffer. Otherwise it must already match the
			// video size and color format.
			if(image == null)
				image = new ImageBuffer(Width, Height, BufferFormat.FormatColor);
			else if(image.Width != Width || image.Height != Height || image.Format != BufferFormat.FormatColor)
				throw new SharpVisionException("Destination ImageBuffer must have the size and format of the video");
			bool getNewImage = false;

			// Packets are read until one complete frame decodes. Packets from other streams are
			// skipped, and every packet is freed at the end of its iteration.
			while(!getNewImage && FFmpegImports.av_read_frame(formatCtx.ptr, ref packet) >= 0)
			{
				if(packet.stream_index == videoStreamIdx) // important !
				{
					int frameFinished;
					FFmpegImports.avcodec_decode_video(codecContext.ptr, frame.ptr, out frameFinished, packet.data, packet.size);
					if(frameFinished != 0)
					{	// we've got one !
						// The conversion context is created on the first decoded frame and reused
						// for every later one.
						if(img_convert_ctx == IntPtr.Zero)
						{
							img_convert_ctx = FFmpegImports.sws_getContext(
								codecContext.width, codecContext.height, codecContext.pix_fmt,
								codecContext.width, codecContext.height, FFmpegImports.PIX_FMT_BGR24,
								FFmpegImports.SWS_POINT, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
							if(img_convert_ctx == IntPtr.Zero)
								throw new SharpVisionException("Could not initialize the conversion context!");
						}
						getNewImage = true;
						FFmpegImports.sws_scale(
							img_convert_ctx, frame.data, frame.line_size,
							0, codecContext.height, frameRGB.data, frameRGB.line_size);
					}
				}
				FFmpegImports.av_free_packet(ref packet);
			}

			// Reaching the end of the file without a complete frame ends the stream.
			if(!getNewImage)
				throw new EndOfStreamException();

			FillImage(image);
			return image;
		}

		unsafe private void FillImage(ImageBuffer image)
		{
			// Rows are addressed by the native stride from the first line size entry, not by 3 *
			// Width. Bytes come in B, G, R order.
			byte* buff = (byte*)(void*)(Marshal.ReadIntPtr(frameRGB.data));
			int stride = Marshal.ReadInt32(frameRGB.line_size);
			image.ForEachLine(y =>
			{
				for(int x = 0; x < image.Width; x++)
				{
					image[x, y, RGB.B] = buff[y * stride + 3 * x];
					image[x, y, RGB.G] = buff[y * stride + 3 * x + 1];
					image[x, y, RGB.R] = buff[y * stride + 3 * x + 2];
				}
			});
		}

		public int Width
		{
			get { return codecContext.width; }
		}

		public int Height
		{
			get { return codecContext.height; }
		}

		public int Stride
		{
			get { return 3 * codecContext.width; }
		}

		public void Dispose()
		{
			// Each release is guarded so that a reader whose constructor threw partway can still
			// be disposed or finalized.
			if(buffer != IntPtr.Zero)
				Marshal.FreeHGlobal(buffer);
			if(img_convert_ctx != IntPtr.Zero)
				FFmpegImports.sws_freeContext(img_convert_ctx);

			if(frame.ptr != IntPtr.Zero)
				FFmpegImports.av_free(frame.ptr);
			if(frameRGB.ptr != IntPtr.Zero)
				FFmpegImports.av_free(frameRGB.ptr);

			if(this.codecContext.ptr != IntPtr.Zero)
				FFmpegImports.avcodec_close(this.codecContext.ptr);

			if (this.formatCtx.ptr != IntPtr.Zero)
				FFmpegImports.av_close_input_file(this.formatCtx.ptr);

			m_disposed = true;
		}

		/// <summary>
		/// The finalizer frees native resources when Dispose was never called.
		/// </summary>
		~FFmpegReader()
		{
			if(!m_disposed)
				Dispose();
		}
	}
}
