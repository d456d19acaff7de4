/*
 * Wraps a native recorder SDK library through P/Invoke so managed code can configure recording
 * storage, query recording logs, run playback and pull frames, audio and other data. The
 * constructor creates one native instance from a settings path and keeps its handle in mHandle.
 * Every instance method passes that handle as the first argument and returns the native result
 * unchanged for the caller to check. A few static members work without an instance: AV-info and
 * buffer allocation, and mode2Res, which maps a resolution mode index to a width and height from
 * two parallel tables.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace REC_DLL
{
	/// <summary>
	/// Owns one native instance handle for its whole lifetime. It has no Dispose, so the native
	/// instance is released only when the garbage collector runs the finalizer.
	/// </summary>
	internal class RecDllWrapper
	{
		/// <summary>
		/// A relative path, so the library is looked up in lib beside the executable.
		/// </summary>
		public const string kDllName = @"lib\REC_SDK_Footage.dll";

		/// <summary>
		/// One channel per bit of the 32-bit camera mask.
		/// </summary>
		public const int MAX_RAW_CHANNEL_NUM = 32;

		/// <summary>
		/// Results of the native calls, stored by ConverterEngine as Info.mLastError, so each
		/// code is one of Info's and has its message in Info.kLastError2Msg.
		/// </summary>
		public static class DLL_ERR
		{
			public const int ok = FootageVideoConverter.Info.kLastErrorOK;
			public const int end_of_file = FootageVideoConverter.Info.kLastErrorEndOfFootage;
			public const int state_err = FootageVideoConverter.Info.kLastErrorInputNotReady;
			public const int start_not_called = FootageVideoConverter.Info.kLastErrorSearchByTimeError;
			public const int playback_not_started = FootageVideoConverter.Info.kLastErrorStartVideoExtractError;
			public const int invalid_param = FootageVideoConverter.Info.kLastErrorInvalidParam;
		}

		/// <summary>
		/// Two public static compression values, 0 and 1. They are fields rather than constants, so
		/// their values are read at run time.
		/// </summary>
		public static int kVideoCompressionGarraRex = 0;
		public static int kVideoCompressionGarraRex1 = 1;

		/// <summary>
		/// The marshaler copies the char pointer returned by the native call into a managed string.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "get_version")]
		private static extern string get_version();

		/// <summary>
		/// Returns the native instance handle that every other instance call takes first. Strings
		/// passed to these imports use the default DllImport character set.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "new_instance")]
		private static extern IntPtr new_instance(string setting_path);

		/// <summary>
		/// Called only from the finalizer, and only when the handle is non-zero.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "delete_instance")]
		private static extern void delete_instance(IntPtr handle);

		[DllImport(kDllName, EntryPoint = "set_recording_path_name")]
		private static extern int set_recording_path_name(IntPtr handle, string path_name);

		/// <summary>
		/// setRecordingPathNameWithPassword is the only caller. It sends a path, a serial number
		/// and a password in one call.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "set_playback_path_name_and_password")]
		private static extern int set_playback_path_name_and_password(IntPtr handle, string path_name, string serial_num, string password);

		/// <summary>
		/// The last argument is an int flag. The addDrive wrapper always passes 0 for it.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "add_drive")]
		private static extern int add_drive(IntPtr handle, string drive_path, int size_mb, int need_to_save_to_ini);

		[DllImport(kDllName, EntryPoint = "remove_all_drive")]
		private static extern int remove_all_drive(IntPtr handle);

		[DllImport(kDllName, EntryPoint = "num_of_drive")]
		private static extern int num_of_drive(IntPtr handle);

		/// <summary>
		/// Fills two caller-supplied StringBuilders. Each has a length argument that should not
		/// exceed that builder's capacity, so the native side does not write past it.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "request_recording_log_range")]
		private static extern int request_recording_log_range(IntPtr handle, string serial_num, StringBuilder out_start_time, int out_start_time_len, StringBuilder out_end_time, int out_end_time_len);
		
		/// <summary>
		/// Takes the same arguments as play_by_time_with_no_speed_control: a serial number, start
		/// and end time strings, and a 32-bit camera mask with one bit per channel, up to
		/// MAX_RAW_CHANNEL_NUM.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "play_by_time32")]
		private static extern int play_by_time32(IntPtr handle, string serial_num, String start_time, String end_time, UInt32 camera_mask);

		[DllImport(kDllName, EntryPoint = "stop_playback")]
		private static extern int stop_playback(IntPtr handle);

		[DllImport(kDllName, EntryPoint = "start_playback")]
		private static extern int start_playback(IntPtr handle);

		/// <summary>
		/// create_av_info and delete_av_info take no instance handle, so their wrappers are static.
		/// The AV info handle they manage is then passed to the fast-frame calls.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "create_av_info")]
		private static extern IntPtr create_av_info();

		[DllImport(kDllName, EntryPoint = "delete_av_info")]
		private static extern void delete_av_info(IntPtr av_info_handle);

		[DllImport(kDllName, EntryPoint = "play_by_time_with_no_speed_control")]
		private extern static int play_by_time_with_no_speed_control(IntPtr handle, String serial_num, String start_time, String end_time, UInt32 camera_mask);

		/// <summary>
		/// Each MP4 container is keyed by cam_idx on this instance. Open, write and close for one
		/// cam_idx use the same index.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "open_mp4_container")]
		private static extern int open_mp4_container(IntPtr handle, string path_name, int cam_idx, int width, int height, int fps, int durationInSec);

		/// <summary>
		/// Writes in_buffer_size bytes from native memory that the caller owns.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "write_data_to_mp4_container")]
		private static extern int write_data_to_mp4_container(IntPtr handle, int cam_idx, IntPtr in_buffer_ptr, int in_buffer_size);

		[DllImport(kDllName, EntryPoint = "close_mp4_container")]
		private static extern int close_mp4_container(IntPtr handle, int cam_idx);

		/// <summary>
		/// The camera mask and event fields are 32-bit here. The camera name goes into a
		/// StringBuilder of fixed size.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "get_fast_frame_info_32")]
		private static extern int get_fast_frame_info_32(IntPtr handle, IntPtr av_info_handle, StringBuilder c_site_name, int size_of_site_name, StringBuilder c_camera_name, int size_of_camera_name, ref UInt16 camera_num, ref UInt32 camera_mask, ref UInt16 resolution, ref UInt16 video_intra_flag, ref UInt16 video_compression, ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec, ref UInt32 alarm_events, ref UInt32 triggered_alarm_events, ref UInt32 alarm_tamper_events, ref UInt32 triggered_alarm_tamper_events, ref UInt32 motion_events, ref UInt32 triggered_motion_events, ref UInt32 video_loss_events, ref UInt32 triggered_video_loss_events, ref UInt16 other_events, ref UInt32 other_remarks, ref UInt16 audio_num, ref UInt16 audio_mask, ref UInt16 audio_compression, ref UInt16 cam_type, ref UInt16 codec, ref int av_size, ref UInt16 stream_id, ref UInt16 fish_eye_install_mode);

		/// <summary>
		/// Differs from get_fast_frame_info_32 only in the camera name argument. It is a raw
		/// pointer, and its size is passed by ref, so the native side can write a length back.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "get_fast_frame_info_32_ex")]
		private static extern int get_fast_frame_info_32_ex(IntPtr handle, IntPtr av_info_handle, StringBuilder c_site_name, int size_of_site_name, IntPtr c_camera_name, ref int size_of_camera_name, ref UInt16 camera_num, ref UInt32 camera_mask, ref UInt16 resolution, ref UInt16 video_intra_flag, ref UInt16 video_compression, ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec, ref UInt32 alarm_events, ref UInt32 triggered_alarm_events, ref UInt32 alarm_tamper_events, ref UInt32 triggered_alarm_tamper_events, ref UInt32 motion_events, ref UInt32 triggered_motion_events, ref UInt32 video_loss_events, ref UInt32 triggered_video_loss_events, ref UInt16 other_events, ref UInt32 other_remarks, ref UInt16 audio_num, ref UInt16 audio_mask, ref UInt16 audio_compression, ref UInt16 cam_type, ref UInt16 codec, ref int av_size, ref UInt16 stream_id, ref UInt16 fish_eye_install_mode);

		/// <summary>
		/// Copies frame data for the given AV info into a caller-owned native buffer. av_size is
		/// passed by ref, so the native side can update it.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "get_fast_frame_by_char_pointer")]
		private static extern int get_fast_frame_by_char_pointer(IntPtr handle, IntPtr av_info_handle, ref int av_size, IntPtr out_buffer_handle);

		/// <summary>
		/// Unlike the fast-frame calls, this takes a timeout and returns metadata and frame data in
		/// one call. The camera mask and every event field are 16-bit, and the data goes into a
		/// caller buffer bounded by out_buffer_size.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "get_frame_by_char_pointer")]
		private static extern int get_frame_by_char_pointer(IntPtr handle, int time_out_msec,
			StringBuilder c_site_name, int size_of_site_name, StringBuilder c_camera_name, int size_of_camera_name,
			ref UInt16 camera_num, ref UInt16 camera_mask, ref UInt16 resolution, ref UInt16 video_intra_flag, ref UInt16 video_compression,
			ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec,
			ref UInt16 alarm_events, ref UInt16 triggered_alarm_events,
			ref UInt16 alarm_tamper_events, ref UInt16 triggered_alarm_tamper_events,
			ref UInt16 motion_events, ref UInt16 triggered_motion_events,
			ref UInt16 video_loss_events, ref UInt16 triggered_video_loss_events,
			ref UInt16 other_events, ref UInt16 other_remarks,
			ref UInt16 audio_num, ref UInt16 audio_mask, ref UInt16 audio_compression,
			ref int av_size, IntPtr out_buffer_handle, int out_buffer_size,
			ref UInt16 cam_type, ref UInt16 codec
			);

		/// <summary>
		/// Public and called directly. The size goes in by ref and can be changed by the native
		/// side. Each buffer from it is paired with delete_frame_buffer.
		/// </summary>
		[DllImport(kDllName)]
		public static extern IntPtr create_frame_buffer(ref int size);

		[DllImport(kDllName)]
		public static extern void delete_frame_buffer(IntPtr handle);

		/// <summary>
		/// Allocates a plain native buffer of the given size. It is paired with delete_buffer.
		/// </summary>
		[DllImport(kDllName)]
		public static extern IntPtr create_buffer(int size);

		[DllImport(kDllName)]
		public static extern void delete_buffer(IntPtr handle);

		[DllImport(kDllName, EntryPoint = "set_playback_path_name")]
		private static extern int set_playback_path_name(IntPtr handle, string path_name);

		/// <summary>
		/// This is the only import that returns a 64-bit result. Log text is written into
		/// out_buffer, limited by out_buffer_len.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "request_recording_log")]
		private static extern Int64 request_recording_log(IntPtr handle, String serial_num, String start_time, UInt16 log_type, UInt16 num_of_logs, StringBuilder out_buffer, int out_buffer_len);

		[DllImport(kDllName, EntryPoint = "pause_playback")]
		private static extern int pause_playback(IntPtr handle);

		[DllImport(kDllName, EntryPoint = "fast_forward")]
		private static extern int fast_forward(IntPtr handle);

		[DllImport(kDllName, EntryPoint = "fast_backward")]
		private static extern int fast_backward(IntPtr handle);

		/// <summary>
		/// Comes from the system OLE automation library. getNail and getText use it to release what
		/// a native VARIANT holds before freeing the VARIANT block itself.
		/// </summary>
		[DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int VariantClear(IntPtr pvarg);
		
		/// <summary>
		/// The start date and time parts are passed by ref, so the native side can write them back.
		/// The end parts go by value. The channel is passed as a pointer-sized integer.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "search_nail")]
		private static extern IntPtr search_nail(IntPtr handle, string serial_num,
			ref UInt16 syear, ref UInt16 smonth, ref UInt16 sday, ref UInt16 shour, ref UInt16 sminute, ref UInt16 ssecond, ref UInt16 smsec,
			UInt16 eyear, UInt16 emonth, UInt16 eday, UInt16 ehour, UInt16 eminute, UInt16 esecond, UInt16 emsec,
			IntPtr channel_id);

		/// <summary>
		/// Returns a pointer to a native VARIANT, and reports a status through return_code and a
		/// size through size. The caller of this import must free the VARIANT, as getNail does.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "get_nail", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr get_nail(IntPtr handle, ref IntPtr return_code, string serial_num,
			ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec,
			IntPtr channel_id, ref IntPtr size);

		/// <summary>
		/// The audio fields and the size written are returned by ref. Data goes into a caller
		/// buffer bounded by max_audio_size.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "get_audio_by_char_pointer")]
		private static extern IntPtr get_audio_by_char_pointer(IntPtr handle, ref IntPtr return_code, IntPtr time_out_msec,
			ref UInt16 audio_num, ref UInt16 audio_mask, ref UInt16 audio_compression,
			ref IntPtr audio_size, IntPtr audio_data, IntPtr max_audio_size);

		[DllImport(kDllName, EntryPoint = "playback_select_audio")]
		private static extern IntPtr playback_select_audio(IntPtr handle, uint audio_mask);

		/// <summary>
		/// Has the same shape as search_nail, but takes a channel mask and a type instead of one
		/// channel.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "search_data_text")]
		private static extern IntPtr search_data_text(IntPtr handle, string serial_num,
			ref UInt16 syear, ref UInt16 smonth, ref UInt16 sday, ref UInt16 shour, ref UInt16 sminute, ref UInt16 ssecond, ref UInt16 smsec,
			UInt16 eyear, UInt16 emonth, UInt16 eday, UInt16 ehour, UInt16 eminute, UInt16 esecond, UInt16 emsec,
			IntPtr channelMask, IntPtr type);

		/// <summary>
		/// The text counterpart of get_nail. It also returns a VARIANT pointer that the wrapper
		/// must convert and free.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "get_data_text", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr get_data_text(IntPtr handle, ref IntPtr return_code, string serial_num,
			ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec,
			IntPtr channel_id, ref IntPtr size, IntPtr type);
		
		/// <summary>
		/// REC_DATETIME is passed by value for the search point. The [Out] REC_DATETIME array and
		/// the blittable Int32 and IntPtr arrays are filled by the native side, and their contents
		/// are visible to the caller after the call.
		/// </summary>
		[DllImport(kDllName, EntryPoint="get_nail_array_by_char_pointer")]
		private static extern int get_nail_array_by_char_pointer(IntPtr handle, string c_serial_num, REC_DATETIME search_datetime, Int32 channel_mask, [Out] REC_DATETIME[] datetime, Int32[] channel_id, IntPtr[] c_data, Int32[] size, Int32[] type, Int32 max_size, Int32 max_array, Int32 search_type);

		/// <summary>
		/// The four rebuild imports take only the instance handle, apart from rebuild_log, which
		/// also takes a serial number.
		/// </summary>
		[DllImport(kDllName, EntryPoint="rebuild_all_log")] 
		private static extern int rebuild_all_log( IntPtr handle );

		[DllImport(kDllName, EntryPoint="rebuild_log")] 
		private static extern int rebuild_log( IntPtr handle, string serial_num );

		[DllImport(kDllName, EntryPoint="rebuild_stop")] 
		private static extern int rebuild_stop( IntPtr handle );

		[DllImport(kDllName, EntryPoint="get_rebuild_status")] 
		private static extern int get_rebuild_status( IntPtr handle );

		/// <summary>
		/// The extra-stream import below has the same signature: a camera number and an int enable
		/// flag.
		/// </summary>
		[DllImport(kDllName, EntryPoint = "playback_second_stream")]
		private static extern int playback_second_stream(IntPtr handle, int camera_num, int enable);

		[DllImport(kDllName, EntryPoint = "playback_extra_stream")]
		private static extern int playback_extra_stream(IntPtr handle, int camera_num, int enable);

		/// <summary>
		/// Starts at zero. The finalizer checks against zero to tell whether there is a native
		/// instance to delete.
		/// </summary>
		private IntPtr mHandle = new IntPtr(0);
		
		/// <summary>
		/// Stores whatever new_instance returns without checking it. Later calls pass that value
		/// through as is.
		/// </summary>
		public RecDllWrapper(string settingPath)
		{
			mHandle = new_instance(settingPath);
		}

		/// <summary>
		/// Deletes the native instance once, then resets the handle to zero. A repeated run
		/// therefore finds zero and skips the delete.
		/// </summary>
		~RecDllWrapper()
		{
			// delete handle
			if(mHandle != new IntPtr(0))
			{
				// Must run before the reset on the next line, or the handle would be lost before
				// it is freed.
				delete_instance(mHandle);
				mHandle = new IntPtr(0);
			}
		}

		/// <summary>
		/// Static in nature: the version call takes no instance handle.
		/// </summary>
		public string GetVersion()
		{
			return get_version();
		}

		public int setRecordingPathName(string path_name)
		{
			return set_recording_path_name(mHandle, path_name);
		}

		/// <summary>
		/// Despite its name, this forwards to the native set_playback_path_name_and_password entry.
		/// </summary>
		public int setRecordingPathNameWithPassword(string path_name, string serialNum, string password)
		{
			return set_playback_path_name_and_password(mHandle, path_name, serialNum, password);
		}

		/// <summary>
		/// Always passes 0 for the need_to_save_to_ini flag.
		/// </summary>
		public int addDrive(String drivePath, int sizeMb)
		{
			return add_drive(mHandle, drivePath, sizeMb, 0);
		}

		public int removeAllDrive()
		{
			return remove_all_drive(mHandle);
		}

		public int numOfDrive()
		{
			return num_of_drive(mHandle);
		}

		/// <summary>
		/// The caller owns both StringBuilders and their capacities. For example, builders created
		/// with capacity 32 should be passed with lengths of at most 32.
		/// </summary>
		public int requestRecordingLogRange(String serialNum, StringBuilder outStartTime, int outStartTimeLen, StringBuilder outEndTime, int outEndTimeLen)
		{
			return request_recording_log_range(mHandle, serialNum, outStartTime, outStartTimeLen, outEndTime, outEndTimeLen);
		}

		/// <summary>
		/// Returns the native 64-bit result unchanged. The log text lands in outBuffer.
		/// </summary>
		public Int64 requestRecordingLog(String serialNum, String startTime, UInt16 logType, UInt16 numOfLogs, StringBuilder outBuffer, int outBufferLen)
		{
			return request_recording_log(mHandle, serialNum, startTime, logType, numOfLogs, outBuffer, outBufferLen);
		}

		/// <summary>
		/// Uses play_by_time32, which has speed control. PlayByTimeWithNoSpeed is the variant
		/// without it.
		/// </summary>
		public int playByTime(String serialNum, String startTime, String endTime, UInt32 cameraMask)
		{
			return play_by_time32(mHandle, serialNum, startTime, endTime, cameraMask);
		}

		public int stopPlayback()
		{
			return stop_playback(mHandle);
		}

		public int startPlayback()
		{
			return start_playback(mHandle);
		}

		/// <summary>
		/// Creates an AV info object independent of any instance. The same handle is passed to
		/// getFastFrameInfo or getFastFrameInfoEx and to getFastFrameByCharPointer, and it is
		/// released with deleteAVInfo.
		/// </summary>
		public static IntPtr createAVInfo()
		{
			return create_av_info();
		}

		public static void deleteAVInfo(IntPtr avInfoHandle)
		{
			delete_av_info(avInfoHandle);
		}

		/// <summary>
		/// Widths indexed by resolution mode. It holds 33 entries and must stay the same length as
		/// mode2H, because the bounds check only measures this array.
		/// </summary>
		private static int[] mode2W = {
											   360, 720,
											   360, 720,
											   160, 256, 320, 640,
											   160, 320, 480, 640,
											   960, 1280, 1600, 1920,
											   1280, 768, 704, 640,
											   720, 720, 704,
											   352, 352,
											   960, 960, 928,
											   2880, 2560,
											   2592,
											   3840,
											   3840
		   };
		/// <summary>
		/// Heights paired with mode2W by index. For example, index 0 gives 360 by 240 and index 15
		/// gives 1920 by 1080.
		/// </summary>
		private static int[] mode2H = {
											   240, 480,
											   288, 576,
											   120, 192, 240, 480,
											   90, 180, 270, 360,
											   540, 720, 900, 1080,
											   960, 576, 480, 368,
											   288, 240, 576,
											   288, 240,
											   576, 480, 576,
											   1620, 1440,
											   1944,
											   2160,
											   2160
		   };

		/// <summary>
		/// Looks up a mode in both tables and returns true. For mode 1 it sets outW to 720 and outH
		/// to 480. For mode 32 it sets 3840 and 2160.
		/// </summary>
		public static bool mode2Res(int mode, ref int outW, ref int outH)
		{
			// A negative mode or one of 33 or more returns false. outW and outH then keep whatever
			// values the caller passed in.
			if(mode < 0 || mode >= mode2W.Length)
				return false;
			outW = mode2W[mode];
			outH = mode2H[mode];
			return true;
		}

		/// <summary>
		/// A pure pass-through to get_fast_frame_info_32 with the instance handle prepended. Each
		/// ref argument receives the native value for the frame in avInfoHandle, and avSize reports
		/// the data size.
		/// </summary>
		public int getFastFrameInfo(
			IntPtr avInfoHandle, StringBuilder siteName, int sizeOfSiteName, 
			StringBuilder cameraName, int sizeOfCameraName, 
			ref UInt16 cameraNum, ref UInt32 cameraMask, ref UInt16 resolution,
			ref UInt16 videoIntraFlag, ref UInt16 videoCompression, 
			ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec,
			ref UInt32 alarmEvents, ref UInt32 triggeredAlarmEvents,
			ref UInt32 alarmTamperEvents, ref UInt32 triggeredAlarmTamperEvents,
			ref UInt32 motionEvents, ref UInt32 triggeredMotionEvents,
			ref UInt32 videoLossEvents, ref UInt32 triggeredVideoLossEvents,
			ref UInt16 otherEvents, ref UInt32 otherRemarks,
			ref UInt16 audioNum, ref UInt16 audioMask, ref UInt16 audioCompression,
			ref UInt16 cam_type, ref UInt16 codec,
			ref int avSize, ref UInt16 streamId, ref UInt16 fish_eye_install_mode)
		{
			return get_fast_frame_info_32(
				mHandle, avInfoHandle, siteName, sizeOfSiteName, 
				cameraName, sizeOfCameraName, 
				ref  cameraNum, ref cameraMask, ref resolution,
				ref  videoIntraFlag, ref videoCompression, 
				ref year, ref  month, ref day, ref hour, ref minute, ref second, ref msec,
				ref alarmEvents, ref triggeredAlarmEvents,
				ref alarmTamperEvents, ref triggeredAlarmTamperEvents,
				ref motionEvents, ref triggeredMotionEvents,
				ref videoLossEvents, ref triggeredVideoLossEvents,
				ref otherEvents, ref otherRemarks,
				ref audioNum, ref audioMask, ref audioCompression,
				ref cam_type, ref codec,
				ref avSize, ref streamId, ref fish_eye_install_mode);
		}

		/// <summary>
		/// Same as getFastFrameInfo, except the camera name goes into raw native memory.
		/// sizeOfCameraName is passed by ref, so the native side can change it.
		/// </summary>
		public int getFastFrameInfoEx(
			IntPtr avInfoHandle, StringBuilder siteName, int sizeOfSiteName,
			IntPtr cameraName, ref int sizeOfCameraName,
			ref UInt16 cameraNum, ref UInt32 cameraMask, ref UInt16 resolution,
			ref UInt16 videoIntraFlag, ref UInt16 videoCompression,
			ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec,
			ref UInt32 alarmEvents, ref UInt32 triggeredAlarmEvents,
			ref UInt32 alarmTamperEvents, ref UInt32 triggeredAlarmTamperEvents,
			ref UInt32 motionEvents, ref UInt32 triggeredMotionEvents,
			ref UInt32 videoLossEvents, ref UInt32 triggeredVideoLossEvents,
			ref UInt16 otherEvents, ref UInt32 otherRemarks,
			ref UInt16 audioNum, ref UInt16 audioMask, ref UInt16 audioCompression,
			ref UInt16 cam_type, ref UInt16 codec,
			ref int avSize, ref UInt16 streamId, ref UInt16 fish_eye_install_mode)
		{
			return get_fast_frame_info_32_ex(
				mHandle, avInfoHandle, siteName, sizeOfSiteName,
				cameraName, ref sizeOfCameraName, 
				ref cameraNum, ref cameraMask, ref resolution,
				ref videoIntraFlag, ref videoCompression,
				ref year, ref month, ref day, ref hour, ref minute, ref second, ref msec,
				ref alarmEvents, ref triggeredAlarmEvents,
				ref alarmTamperEvents, ref triggeredAlarmTamperEvents,
				ref motionEvents, ref triggeredMotionEvents,
				ref videoLossEvents, ref triggeredVideoLossEvents,
				ref otherEvents, ref otherRemarks,
				ref audioNum, ref audioMask, ref audioCompression,
				ref cam_type, ref codec,
				ref avSize, ref streamId, ref fish_eye_install_mode);
		}

		/// <summary>
		/// Passes avSize by ref, so any size the native side writes is visible to the caller
		/// afterwards.
		/// </summary>
		public int getFastFrameByCharPointer(
			IntPtr avInfoHandle, ref int avSize, IntPtr outBufferHandle)
		{
			return get_fast_frame_by_char_pointer(mHandle, avInfoHandle, ref avSize, outBufferHandle);
		}

		/// <summary>
		/// Fetches metadata and frame data in one call, waiting up to timeOutMsec. Here cameraMask
		/// and the event fields are 16-bit, unlike the fast-frame methods.
		/// </summary>
		public int getFrameByCharPointer(
			int timeOutMsec,

			StringBuilder siteName, int sizeOfSiteName, 
			StringBuilder cameraName, int sizeOfCameraName,
			
			ref UInt16 cameraNum, ref UInt16 cameraMask, ref UInt16 resolution, 
			ref UInt16 videoIntraFlag, ref UInt16 videoCompression, 
			
			ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec,
			
			ref UInt16 alarmEvents, ref UInt16 triggeredAlarmEvents,
			ref UInt16 alarmTamperEvents, ref UInt16 triggeredAlarmTamperEvents,
			ref UInt16 motionEvents, ref UInt16 triggeredMotionEvents,
			ref UInt16 videoLossEvents, ref UInt16 triggeredVideoLossEvents,
			ref UInt16 otherEvents, ref UInt16 otherRemarks,
			
			ref UInt16 audioNum, ref UInt16 audioMask, ref UInt16 audioCompression,
			
			ref int avSize, IntPtr outBufferHandle, int outBufferSize, ref UInt16 cam_type,ref UInt16 codec
		)
		{
			return get_frame_by_char_pointer(mHandle, timeOutMsec, siteName, sizeOfSiteName,
					cameraName, sizeOfCameraName,
					ref cameraNum, ref cameraMask, ref resolution,
					ref videoIntraFlag, ref videoCompression,
					ref year, ref month, ref day, ref hour, ref minute, ref second, ref msec,
					ref alarmEvents, ref triggeredAlarmEvents,
					ref alarmTamperEvents, ref triggeredAlarmTamperEvents,
					ref motionEvents, ref triggeredMotionEvents,
					ref videoLossEvents, ref triggeredVideoLossEvents,
					ref otherEvents, ref otherRemarks,
					ref audioNum, ref audioMask, ref audioCompression,
					ref avSize, outBufferHandle, outBufferSize, ref cam_type, ref codec);
		}

		public int setPlaybackPathName(String path_name)
		{
			return set_playback_path_name(mHandle, path_name);
		}

		public int pausePlayback()
		{
			return pause_playback(mHandle);
		}

		public int fastForward()
		{
			return fast_forward(mHandle);
		}

		public int fastBackward()
		{
			return fast_backward(mHandle);
		}

		public IntPtr searchNail(String serial_num, ref UInt16 syear, ref UInt16 smonth, ref UInt16 sday, ref UInt16 shour, ref UInt16 sminute, ref UInt16 ssecond, ref UInt16 smsec, UInt16 eyear, UInt16 emonth, UInt16 eday, UInt16 ehour, UInt16 eminute, UInt16 esecond, UInt16 emsec, IntPtr channel_id)
		{
			return search_nail(mHandle, serial_num, ref syear, ref smonth, ref sday, ref shour, ref sminute, ref ssecond, ref smsec, eyear, emonth, eday, ehour, eminute, esecond, emsec, channel_id);
		}

		/// <summary>
		/// Converts the native VARIANT returned by get_nail into a managed object and frees the
		/// native copy before returning. return_code and size are written through ref.
		/// </summary>
		public Object getNail(ref IntPtr return_code, String serial_num, ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec, IntPtr channel_id, ref IntPtr size)
		{
			IntPtr p = get_nail(mHandle, ref return_code, serial_num, ref year, ref month, ref day, ref hour, ref minute, ref second, ref msec, channel_id, ref size);
			// Has to run before VariantClear, which empties the VARIANT. The returned managed
			// object is independent of the native memory.
			Object o = Marshal.GetObjectForNativeVariant(p);
			// Releases whatever the VARIANT holds, so it is not leaked when the block is freed.
			VariantClear(p);
			// Frees the VARIANT block itself, which this method treats as allocated with the COM
			// task allocator. After this, p must not be used, so it is set to zero.
			Marshal.FreeCoTaskMem(p);
			p = IntPtr.Zero;
			return o;
		}

		/// <summary>
		/// Returns the native result as a pointer-sized value. The audio data goes into caller
		/// memory bounded by max_audio_size.
		/// </summary>
		public IntPtr GetAudioByCharPointer(ref IntPtr return_code, IntPtr time_out_msec, ref UInt16 audio_num, ref UInt16 audio_mask, ref UInt16 audio_compression, ref IntPtr audio_size, IntPtr audio_data, IntPtr max_audio_size)
		{
			return get_audio_by_char_pointer(mHandle, ref return_code, time_out_msec, ref audio_num, ref audio_mask, ref audio_compression, ref audio_size, audio_data, max_audio_size);
		}

		public IntPtr PlaybackSelectAudio(uint audio_mask)
		{
			return playback_select_audio(mHandle, audio_mask);
		}

		/// <summary>
		/// Start time parts are passed by ref, so any values the native side writes back reach the
		/// caller.
		/// </summary>
		public IntPtr searchText(String serial_num, ref UInt16 syear, ref UInt16 smonth, ref UInt16 sday, ref UInt16 shour, ref UInt16 sminute, ref UInt16 ssecond, ref UInt16 smsec, UInt16 eyear, UInt16 emonth, UInt16 eday, UInt16 ehour, UInt16 eminute, UInt16 esecond, UInt16 emsec, IntPtr channelMask, IntPtr type)
		{
			return search_data_text(mHandle, serial_num, ref syear, ref smonth, ref sday, ref shour, ref sminute, ref ssecond, ref smsec, eyear, emonth, eday, ehour, eminute, esecond, emsec, channelMask, type);
		}

		/// <summary>
		/// Follows the same convert, clear and free order as getNail, applied to get_data_text.
		/// </summary>
		public Object getText(ref IntPtr return_code, String serial_num, ref UInt16 year, ref UInt16 month, ref UInt16 day, ref UInt16 hour, ref UInt16 minute, ref UInt16 second, ref UInt16 msec, IntPtr channel_id, ref IntPtr size, IntPtr type)
		{			
			IntPtr p = get_data_text(mHandle, ref return_code, serial_num, ref year, ref month, ref day, ref hour, ref minute, ref second, ref msec, channel_id, ref size, type);
			Object o = Marshal.GetObjectForNativeVariant(p);
			// Clears the VARIANT only after GetObjectForNativeVariant has already made the managed
			// object.
			VariantClear(p);
			Marshal.FreeCoTaskMem(p);
			p = IntPtr.Zero;
			return o;
		}

		/// <summary>
		/// A direct pass-through. The caller allocates every output array and the native side fills
		/// them.
		/// </summary>
		public int getNailArrayByCharPointer(String c_serial_num, REC_DATETIME search_datetime, Int32 channel_mask, REC_DATETIME[] datetime, Int32[] channel_id, IntPtr[] c_data, Int32[] size, Int32[] type, Int32 max_size, Int32 max_array, Int32 search_type)
		{
			return
				get_nail_array_by_char_pointer(mHandle, c_serial_num, search_datetime, channel_mask, datetime, channel_id, c_data, size, type, max_size, max_array, search_type);
		}

		/// <summary>
		/// This and the three methods below forward only the instance handle, plus a serial number
		/// for Rebuild_log, and return the native int.
		/// </summary>
		public int Rebuild_all_log()
		{
			return rebuild_all_log(mHandle);
		}

		public int Rebuild_log(string serial_num)
		{
			return rebuild_log(mHandle, serial_num);
		}

		public int Rebuild_stop()
		{
			return rebuild_stop(mHandle);
		}

		/// <summary>
		/// Returns the native status value unchanged. Its meaning is defined by the library.
		/// </summary>
		public int Get_rebuild_status()
		{
			return get_rebuild_status(mHandle);
		}
		
		/// <summary>
		/// enable is passed as an int, not a bool, to match the native signature.
		/// Playback_extra_stream below works the same way.
		/// </summary>
		public int Playback_second_stream(int camera_num, int enable)
		{
			return playback_second_stream(mHandle, camera_num, enable);
		}

		public int Playback_extra_stream(int camera_num, int enable)
		{
			return playback_extra_stream(mHandle, camera_num, enable);
		}

		/// <summary>
		/// Same arguments as playByTime, sent to the entry without speed control.
		/// </summary>
		public int PlayByTimeWithNoSpeed(String serialNum, String startTime, String endTime, UInt32 cameraMask)
		{
			return play_by_time_with_no_speed_control(mHandle, serialNum, startTime, endTime, cameraMask);
		}

		/// <summary>
		/// Opens the container for cam_idx with the given frame size, frame rate and duration.
		/// Writes and close for that index follow on the same instance.
		/// </summary>
		public int OpenMp4Container(String path_name, int cam_idx, int width, int height, int fps, int durationInSec)
		{
			return open_mp4_container(mHandle, path_name, cam_idx, width, height, fps, durationInSec);
		}

		/// <summary>
		/// The caller keeps ownership of in_buffer_ptr, and in_buffer_size gives the byte count to
		/// write.
		/// </summary>
		public int WriteDataToMp4Container(int cam_idx, IntPtr in_buffer_ptr, int in_buffer_size)
		{
			return write_data_to_mp4_container(mHandle, cam_idx, in_buffer_ptr, in_buffer_size);
		}

		public int CloseMp4Container(int cam_idx)
		{
			return close_mp4_container(mHandle, cam_idx);
		}

		/// <summary>
		/// Uses the default sequential layout, so the native side sees an Int32 followed by a
		/// UInt16. With default packing, the struct occupies 8 bytes.
		/// </summary>
		public struct REC_DATETIME
		{
			/// <summary>
			/// Passed as a 32-bit integer. Its encoding is defined by the native library.
			/// </summary>
			public Int32 date_time;
			/// <summary>
			/// Two bytes that follow date_time in the layout.
			/// </summary>
			public UInt16 millisecondsX10;
		}
	}
}
