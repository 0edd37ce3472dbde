/*
 * Declares P/Invoke entry points into the FFmpeg format, codec, utility and scaling libraries,
 * plus light wrappers that read native structure fields at fixed byte offsets. The wrappers lead
 * from a format context to its stream pointers, from a stream to its codec context, and from a
 * frame to its plane-pointer and line-size arrays, which sws_scale takes as source arguments.
 * Every offset and the Packet layout must match the loaded native build.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SharpVision.Capture
{
	// Windows only
	internal static class FFmpegImports
	{
		/// <summary>
		/// Raw integers passed where the native calls expect a codec type, pixel format or scaler
		/// flag; they must agree with the loaded library's enums.
		/// </summary>
		public const int CODEC_TYPE_VIDEO = 0;
		public const int PIX_FMT_BGR24 = 3;
		public const int SWS_POINT = 16;

		[DllImport("avformat-52.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void av_register_all();

		/// <summary>
		/// The opened context is written back through pFormatContext; the call returns a negative
		/// value on failure.
		/// </summary>
		[DllImport("avformat-52.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int av_open_input_file(ref IntPtr pFormatContext,
			[MarshalAs(UnmanagedType.LPStr)]string filename, IntPtr fmt, int buf_size, IntPtr ap);

		[DllImport("avformat-52.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int av_find_stream_info(IntPtr pFormatContext);

		[DllImport("avformat-52.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void av_close_input_file(IntPtr pFormatContext);

		[DllImport("avformat-52.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int av_read_frame(IntPtr pFormatContext, ref Packet packet);

		[DllImport("avcodec-52.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr avcodec_find_decoder(int id);

		[DllImport("avcodec-52.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int avcodec_open(IntPtr pAVCodecContext, IntPtr pAVCodec);

		[DllImport("avcodec-52.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr avcodec_alloc_frame();

		[DllImport("avcodec-52.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int avpicture_get_size(int format, int width, int height);

		[DllImport("avcodec-52.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int avpicture_fill(IntPtr picture, IntPtr ptr, int pix_fmt, int width, int height);

		/// <summary>
		/// got_picture is nonzero only when a whole picture came out, so a packet can be consumed
		/// without yielding a frame.
		/// </summary>
		[DllImport("avcodec-52.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int avcodec_decode_video(IntPtr pAVCodecContext, IntPtr picture, out int got_picture, IntPtr buf, int buf_size);

		[DllImport("avcodec-52.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int avcodec_close(IntPtr pAVCodecContext);

		[DllImport("avutil-50.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void av_free(IntPtr ptr);

		[DllImport("swscale-0.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr sws_getContext(int srcW, int srcH, int srcFormat,
			int dstW, int dstH, int dstFormat, int flags,
			IntPtr srcFilter, IntPtr dstFilter, IntPtr param);

		[DllImport("swscale-0.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int sws_scale(IntPtr swsContext, IntPtr srcSlice, IntPtr srcStride,
			int srcSliceY, int srcSliceH, IntPtr dst, IntPtr dstStride);

		[DllImport("swscale-0.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void sws_freeContext(IntPtr swsContext);

		/// <summary>
		/// Frees a packet from managed code by calling its own native destructor through
		/// destruct_ptr, if one is set. It then zeroes data and size so the struct no longer points
		/// at the released buffer. A packet without a destructor is only cleared.
		/// </summary>
		internal static void av_free_packet(ref Packet packet)
		{
			if(packet.destruct_ptr != IntPtr.Zero)
			{
				PacketDestructor destructor = (PacketDestructor)Marshal.GetDelegateForFunctionPointer(packet.destruct_ptr, typeof(PacketDestructor));
				destructor(ref packet);
			}

			packet.data = IntPtr.Zero;
			packet.size = 0;
		}

		/// <summary>
		/// Holds a native format context pointer; each property reads at a fixed byte offset into
		/// it.
		/// </summary>
		public struct FormatContext
		{
			public IntPtr ptr;

			public FormatContext(IntPtr ptr)
			{
				this.ptr = ptr;
			}

			public int nb_streams
			{
				get { return Marshal.ReadInt32(ptr, 20); }
			}

			public IntPtr getStream(int index)
			{
				// Accepts only indexes 0 to 19 and does not consult nb_streams. Stream pointers
				// start at byte 24, one pointer-size slot each; for example, index 2 in a 32-bit
				// process reads offset 24 + 2 * 4 = 32.
				if(index < 0 || index >= 20)
					throw new IndexOutOfRangeException();
				return Marshal.ReadIntPtr(ptr, 24 + index * Marshal.SizeOf(typeof(IntPtr)));
			}
		}

		public struct Stream
		{
			public IntPtr ptr;

			public Stream(IntPtr ptr)
			{
				this.ptr = ptr;
			}

			public IntPtr codec_context
			{
				get { return Marshal.ReadIntPtr(ptr, 8); }
			}
		}

		public struct CodecContext
		{
			public IntPtr ptr;

			public CodecContext(IntPtr ptr)
			{
				this.ptr = ptr;
			}

			public int codec_id
			{
				get { return Marshal.ReadInt32(ptr, 224); }
			}

			public int codec_type
			{
				get { return Marshal.ReadInt32(ptr, 220); }
			}

			public int width
			{
				get { return Marshal.ReadInt32(ptr, 40); }
			}

			public int height
			{
				get { return Marshal.ReadInt32(ptr, 44); }
			}

			public IntPtr codec
			{
				get { return Marshal.ReadIntPtr(ptr, 132); }
			}

			public int pix_fmt
			{
				get { return Marshal.ReadInt32(ptr, 52); }
			}
		}

		public struct Codec
		{
			public IntPtr ptr;

			public Codec(IntPtr ptr)
			{
				this.ptr = ptr;
			}
		}

		/// <summary>
		/// data is the frame's own address, where its plane pointer array begins, and line_size is
		/// the address 16 bytes further on, where the stride array sits. Both are handed on as
		/// array addresses and are not read here.
		/// </summary>
		public struct Frame
		{
			public IntPtr ptr;

			public Frame(IntPtr ptr)
			{
				this.ptr = ptr;
			}

			public IntPtr data
			{
				get { return ptr; }
			}

			public IntPtr line_size
			{
				get { return ptr + 16; }
			}
		}

		/// <summary>
		/// Passed by ref to av_read_frame, so field order and sizes must mirror the native packet
		/// struct exactly.
		/// </summary>
		public struct Packet
		{
			public long pts;
			public long dts;
			public IntPtr data;
			public int size;
			public int stream_index;
			public uint flags;
			public int duration;
			public IntPtr destruct_ptr;
			public IntPtr priv;
			public long pos;
			public long convergence_duration;
		}

		/// <summary>
		/// Cdecl delegate shape used by av_free_packet to invoke a packet's native destruct
		/// function.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void PacketDestructor(ref Packet packet);
	}
}
