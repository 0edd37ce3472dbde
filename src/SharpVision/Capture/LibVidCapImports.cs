using System;
using System.Runtime.InteropServices;

namespace SharpVision.Capture
{
	/// <summary>
	/// P/Invoke declarations for libvidcap, all using the Cdecl convention. Native handles are kept
	/// as IntPtr. vidcap_fmt_info is a class, so it is passed as a pointer: null stands for a NULL
	/// argument, and [Out] copies the native writes back into its fields. vidcap_sapi_acquire takes
	/// an IntPtr rather than a struct so that IntPtr.Zero can request the default driver.
	/// vidcap_fourcc_string_get returns IntPtr because a string return type would make the
	/// marshaler free the library's static string. The vidcap_src_info array is not blittable
	/// because of its string fields, so [In, Out] is what copies the filled entries back to the
	/// caller. Delegates handed to vidcap_srcs_notify or vidcap_src_capture_start must stay
	/// referenced from managed code for as long as the library may call them, or the garbage
	/// collector can reclaim the thunk behind the function pointer.
	/// </summary>
	internal static class LibVidCapImports
	{
		#region MagicNumbers
		/// <summary>
		/// Must equal the native name buffer size. The info structs embed two such buffers inline
		/// (ByValTStr with the default Ansi charset, so 256 bytes each), and any other value shifts
		/// the field layout the library writes into.
		/// </summary>
		private const int VIDCAP_NAME_LENGTH = 256;		
		#endregion

		/// <summary>
		/// Structure that contains information about a VIDCAP SAPI
		/// </summary>
		public struct vidcap_sapi_info
		{
			/// <summary>
			/// The unique identifier for this SAPI.  It should always be the
			/// same from computer reset to computer reset
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = VIDCAP_NAME_LENGTH)]
			public string identifier; /* platform specific */
			/// <summary>
			/// This is a user-readable string to help users distinguish between
			/// drivers
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = VIDCAP_NAME_LENGTH)]
			public string description;
		}

		/// <summary>
		/// Structure for source information
		/// </summary>
		public struct vidcap_src_info
		{
			/// <summary>
			/// Unique identifier given to this source, it shouldn't change
			/// from computer reset to computer reset
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = VIDCAP_NAME_LENGTH)]
			public string identifier; /* platform specific */
			/// <summary>
			/// This is a user-readable string to help users distinguish between
			/// drivers
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = VIDCAP_NAME_LENGTH)]
			public string description;
		}
		/// <summary>
		/// Structure for format information
		/// </summary>		
		[StructLayout(LayoutKind.Sequential)]
		public class vidcap_fmt_info
		{
			/// <summary>
			/// Capture width (in pixels) this format is sourced at
			/// </summary>
			public int width;
			/// <summary>
			/// Capture height (in pixels) this format is sourced at
			/// </summary>
			public int height;
			/// <summary>
			/// FOURCC for this format
			/// </summary>
			public int fourcc;
			/// <summary>
			/// Frame rate (in frames per second)
			/// to capture at.  This is a ratio.
			/// This is the numerator
			/// </summary>
			public int fps_numerator;
			/// <summary>
			/// (Denomenator)
			/// </summary>
			public int fps_denominator;
		}

		/** Structure passed by vidcap_src_capture_callback
	 *  Contains the captured video buffer and related information
	 */
		public struct vidcap_capture_info
		{
			/// <summary>
			/// Points into a buffer that the capture system reuses after the callback returns, so
			/// its contents are read only inside the callback.
			/// </summary>
			public System.IntPtr video_data;
			/// <summary>
			/// Size in bytes of the data at video_data. The reader's decoders work from the bound
			/// width and height instead.
			/// </summary>
			public int video_data_size;
			public int error_status;

			/** Timestamp fields are the Unix standard
			 */
			public int capture_time_sec;
			/// <summary>
			/// Microseconds within the second given by capture_time_sec.
			/// </summary>
			public int capture_time_usec;
		}

		/// <summary>
		/// This enumeration defines the FOURCC codes that the driver currently
		/// supports when sending video buffers.
		/// 
		/// A FOURCC code is a four byte identifier that represents a pixel format
		/// for video data. They are usually represented as 'XYZ_' We can represent
		/// them as integers.
		/// 
		/// Note that the RGB FOURCC is 'RGB_' not 'RGB[NULL]'.
		/// </summary>
		public enum vidcap_fourccs : int
		{
			/// <summary>
			/// These three codes must stay consecutive integers with RGB32 highest. LibVidCapReader
			/// picks a format by starting at RGB32 and decrementing down to I420, so it tries 102,
			/// 101 and 100 in that order.
			/// </summary>
			VIDCAP_FOURCC_I420 = 100,
			VIDCAP_FOURCC_YUY2 = 101,
			/// <summary>
			/// "RGB32"  in Windows
			/// </summary>
			VIDCAP_FOURCC_RGB32 = 102
		}

		/// <summary>
		/// Log level vidcap is using for debugging
		/// </summary>
		public enum vidcap_log_level
		{
			/// <summary>
			/// No log statements
			/// </summary>
			VIDCAP_LOG_NONE = 0,
			/// <summary>
			/// Log errors, like fatal crashes
			/// </summary>
			VIDCAP_LOG_ERROR = 10,
			/// <summary>
			/// Normal operation but this as well
			/// </summary>
			VIDCAP_LOG_WARN = 20,
			/// <summary>
			/// Log microinfo, what it is doing
			/// </summary>
			VIDCAP_LOG_INFO = 30,
			/// <summary>
			/// Every partial step it's taking
			/// </summary>
			VIDCAP_LOG_DEBUG = 40
		}

		///<summary>
		/// Notifies the application if a video capture source has been added or removed
		/// The user_data param is just passed through by the driver. It may be NULL.
		/// 
		/// Return 0 for success, error code otherwise
		/// </summary>
		/// <param name="vidcap_sapi"></param>
		/// <param name="user_data"></param>
		/// <returns></returns>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate int vidcap_sapi_notify_callback(System.IntPtr vidcap_sapi, System.IntPtr user_data);
		
		/// <summary>
		/// Callback to for receiving captured video buffers.
		/// userData is the same userData argument given when vidcap_src_capture_start()
		/// is called.
		/// 
		/// Returns 0 if the buffer was handled, and non-zero if not. In either
		/// case the capture system will try to reuse the buffer.
		/// </summary>
		/// <param name="vidcap_src"></param>
		/// <param name="user_data"></param>
		/// <param name="cap_info"></param>
		/// <returns></returns>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate int vidcap_src_capture_callback(System.IntPtr vidcap_src, System.IntPtr user_data, ref vidcap_capture_info cap_info);

		/// <summary>
		/// Initializes the video capture driver system. Must be called before any
		/// other functions.
		/// On error, it returns NULL. On success it returns an opaque pointer.
		/// The pointer remains valid until after vidcap_destroy.
		/// 
		/// "void*" in C, we can return IntPtr.
		/// </summary>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr vidcap_initialize();

		/// <summary>
		/// Closes down the video capture driver, releasing all acquired resources.
		/// </summary>
		/// <param name="vidcap_state"></param>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void vidcap_destroy(System.IntPtr vidcap_state);

		/// <summary>
		/// Sets the log level for vidcap.  See enumerations.h for log_levels
		/// 
		/// "Returns zero on success and non-zero on failure"
		/// </summary>
		/// <param name="level"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_log_level_set(vidcap_log_level level);

		/// <summary>
		/// Returns the number of video capture drivers available
		/// </summary>
		/// <param name="vidcap_state"></param>
		/// <param name="index"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_sapi_enumerate(System.IntPtr vidcap_state, int index, out vidcap_sapi_info info);
		
		/// <summary>
		/// Acquires the given video capture driver.
		/// They are identified by a string unique to that computer. This
		/// source must already be available for enumeration (see above)
		/// </summary>
		/// <param name="vidcap_state"></param>
		/// <param name="info">a vidcap_sapi_info*, IntPtr.Zero for the default driver</param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr vidcap_sapi_acquire(System.IntPtr vidcap_state, System.IntPtr info);
		
		/// <summary>
		/// Releases a video capture driver and releases acquired resources
		/// </summary>
		/// <param name="vidcap_sapi"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_sapi_release(System.IntPtr vidcap_sapi);
		/// <summary>
		/// Retrieves information about this video capture driver
		/// </summary>
		/// <param name="vidcap_sapi"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_sapi_info_get(System.IntPtr vidcap_sapi, out vidcap_sapi_info info);
		/// <summary>
		/// Allows the application to receive a notification when the list of
		/// source capture devices changes.  This indicates that we should
		/// update with vidcap_update_sources_list
		/// 
		/// UserData is used by the SharpVision.Capture and will not be used by
		/// consumers
		/// </summary>
		/// <param name="vidcap_sapi"></param>
		/// <param name="callback"></param>
		/// <param name="user_data"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_srcs_notify(System.IntPtr vidcap_sapi, vidcap_sapi_notify_callback callback, System.IntPtr user_data);

		//"Retrieving a source list that has been updated with 	vidcap_update_sources_list
		//will give a *different* list than earlier calls to  	vidcap_get_sources_list.
		//Similarly, the source indexes returned by the notification callback
		//are only valid after a call to  vidcap_get_sources_list  is made."
		//They are not promised to be persistant to eachother

		/// <summary>
		/// This function causes the list of sources to be updated.  It does
		/// not return a list, just causes the available sources to change.
		/// This is required for getting an accurate result with vidcap_get_sources_list
		/// 
		/// Return zero on success, non-zero on failure
		/// </summary>
		/// <param name="vidcap_sapi"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_src_list_update(System.IntPtr vidcap_sapi);
		
		/// <summary>
		/// This function will fill the given userSrcList argument with video
		/// source capture device information up to the maximum, which should be
		/// more than any user would possibly need.
		/// 
		/// It returns the number of sources given on successful, negative on
		/// failure.
		/// 
		/// A minimum value of listLen is given by vidcap_get_sources_list_len
		/// </summary>
		/// <param name="vidcap_sapi"></param>
		/// <param name="list_len"></param>
		/// <param name="src_list"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_src_list_get(System.IntPtr vidcap_sapi, int list_len, [In, Out] vidcap_src_info[] src_list);

		/// <summary>
		/// Acquires a source capture device. Returns an identifier for the device
		/// on success (non-negative). On failure returns a negative integer.
		/// </summary>
		/// <param name="vidcap_sapi"></param>
		/// <param name="src_info"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr vidcap_src_acquire(System.IntPtr vidcap_sapi, [In, Out] ref vidcap_src_info src_info);
		/// <summary>
		/// Releases a video source. Returns zero on success, non-zero on failure.
		/// </summary>
		/// <param name="vidcap_src"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_src_release(System.IntPtr vidcap_src);
		/// <summary>
		/// Retrieves information about an opened video source.
		/// Returns zero on success, non-zero on failure.
		/// </summary>
		/// <param name="vidcap_src"></param>
		/// <param name="src_info"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_src_info_get(System.IntPtr vidcap_src, out vidcap_src_info src_info);
		
		/// <summary>
		/// Get the format list for the given source.
		/// The number of formats is returned, and the given format index is filled.
		/// If format index is greater than the amount of formats, the return
		/// value is negative (an error) or zero (n/a)
		/// </summary>
		/// <param name="vidcap_src"></param>
		/// <param name="index"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_format_enumerate(System.IntPtr vidcap_src, int index, [Out] vidcap_fmt_info info);
		
		/// <summary>
		/// Binds a format to the given video source.
		/// This also informs the video source of the callback to use for new frame notifications.
		/// Returns zero on success, negative on failure.
		/// </summary>
		/// <param name="vidcap_src"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_format_bind(System.IntPtr vidcap_src, [In] vidcap_fmt_info info);
		/// <summary>
		/// Pass null to vidcap_format_info_get to retrieve the device's default video format.
		/// Note: This may not be a valid video format for our purposes.
		/// </summary>
		/// <param name="vidcap_src"></param>
		/// <param name="mt_info"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_format_info_get(System.IntPtr vidcap_src, [Out] vidcap_fmt_info mt_info); /* pass NULL to retrieve default video format */

		/// <summary>
		/// Begins receiving asynchronous capture callbacks
		/// onthe given callback with the given user data.
		/// 
		/// Returns zero on success and non-zero on failure
		/// </summary>
		/// <param name="vidcap_src"></param>
		/// <param name="callback"></param>
		/// <param name="user_data"></param>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_src_capture_start(System.IntPtr vidcap_src, vidcap_src_capture_callback callback, System.IntPtr user_data);

		/// <summary>
		/// Stops receiving capture callbacks.
		/// Warning: Make sure to do this before releasing the video source!
		/// Returns zero on success, nonzero on failure
		/// </summary>
		/// <param name="vidcap_src"></param>
		/// <returns></returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int vidcap_src_capture_stop(System.IntPtr vidcap_src);
		/// <summary>
		/// Converts a fourcc number to its string format. This static string should
		/// not be modified or freed. It will be valid as selt as vidcap is
		/// initialized.
		/// </summary>
		/// <param name="fourcc"></param>
		/// <returns>the const char*, to read with Marshal.PtrToStringAnsi</returns>
		[DllImport("libvidcap.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr vidcap_fourcc_string_get(int fourcc);
	}
}
