/*
 * Opens a recording store through RecDllWrapper, reports its time range, serves preview frames,
 * and converts selected cameras into video files on a background thread. The caller moves the
 * engine through the states in mInfo: setFootageDir and setOutDir lead to inputReady,
 * preparePreview leads to previewing, and startConvert (from previewing or complete) sets
 * converting and starts processPerform, which ends in complete. processPerform makes one playback
 * pass per masked camera and pulls frames through getOneFrame. getOneFrame fills per-channel
 * native buffers and decoders and returns either decoded pixels or the raw bitstream. Decoded
 * frames get a text overlay and go to a VideoEncoderWrapper, while raw frames are appended to a
 * .H264 file and remuxed by ffmpeg after the pass. Progress and completion are reported through
 * the two delegates, called on the worker thread.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Drawing.Drawing2D;
using System.Threading;
using REC_DLL;
using FootageVideoConverter.Face;

namespace FootageVideoConverter
{
    /// <summary>
    /// Every per-channel array below is sized RecDllWrapper.MAX_RAW_CHANNEL_NUM and indexed by the
    /// channel id that the library reports with each frame, so an id at or above that count is
    /// rejected before any array is touched.
    /// </summary>
    public class ConverterEngine
    {
        /// <summary>
        /// The large overlay font is used when the frame width is above 388 pixels; kOsdFontSmall
        /// replaces it at 388 or below.
        /// </summary>
        private Font kOsdFont = new Font("Tahoma", 18, FontStyle.Bold);
        private Font kOsdFontSmall = new Font("Tahoma", 10, FontStyle.Bold);
        /// <summary>
        /// The label background is gray at alpha 200 out of 255, so the video under the label stays
        /// faintly visible.
        /// </summary>
        private SolidBrush kSemiTransBrush = new SolidBrush(Color.FromArgb(200, 180, 180, 180));
        /// <summary>
        /// Format code handed to GetVideo and writeVideoFrame for decoded pixel frames; in
        /// getOneFrame it is also used whenever direct write mode is off.
        /// </summary>
        private const int kSMACMConvertFormat = 3;// SmAcmConvertFormat.SmAcmConvertToAvi
        /// <summary>
        /// Passed by processPerform as the GetVideo format in direct write mode; in preview,
        /// kSMACMConvertFormat is passed in its place.
        /// </summary>
        private const int kH264ConvertFormat = 0;// GarraRexH264DecoderFor3G.H264_Convert;
        /// <summary>
        /// Encoder frame rate; together with kFrameDuration it sets the 40 ms step of the write
        /// clock that decides how many filler frames are written.
        /// </summary>
        private const int kFrameRate = 25;
        private const int kFrameDuration = 40;// (1000 / 25);
        private const int kCompBitRate = 5000000;
        /// <summary>
        /// Keyframe interval handed to every VideoEncoderWrapper.init call.
        /// </summary>
        private const int kGopSize = 12;
        /// <summary>
        /// Overlay margins in pixels: the time label sits 20 px from the bottom-right corner and
        /// the camera name sits 20 px from the bottom-left corner.
        /// </summary>
        private const int kOsdTimeBPos = 20;
        private const int kOsdTimeRPos = 20;
        private const int kOsdNameBPos = 20;
        private const int kOsdNameLPos = 20;
        /// <summary>
        /// The int value of VideoFormat is passed to the encoder, and avi chooses the .avi
        /// extension in prepareOutFileName while any other value gives .mp4.
        /// </summary>
        public enum VideoFormat { avi, mp4 };
        /// <summary>
        /// Aspect ratio changes are applied only when direct write mode is off; _NoChange keeps the
        /// decoded size.
        /// </summary>
        public enum VideoAspectRatio { _NoChange, _4To3, _16To9 };

        private Context mContext;
        /// <summary>
        /// Decoders for codec 2 and 4 frames, created lazily per channel id in getOneFrame and kept
        /// for later frames of the same channel.
        /// </summary>
        private GarraRexDecoderVideoDll [] mGarraRexDecoderVideoDll;
        /// <summary>
        /// Decoders for codec 0 frames, created lazily per channel id and resized with setSize
        /// before every decode.
        /// </summary>
        private VideoDecoder.SvcWrapper[] mSvcWrappers;
        private REC_DLL.RecDllWrapper mRecDllWrapper;
        /// <summary>
        /// Native compressed-frame buffers per channel. They only grow: a buffer is replaced only
        /// when it is missing or smaller than the next frame, and mCompDataBufSize holds its
        /// current capacity.
        /// </summary>
        private IntPtr[] mCompDataBufHandle;
        private int [] mCompDataBufSize;
        /// <summary>
        /// Native output buffer for GetVideo, freed and re-created for every decoded codec 2/4
        /// frame and released in the finalizer.
        /// </summary>
        private IntPtr mTempBuffer = IntPtr.Zero;
        /// <summary>
        /// Frame-info handle created on the first getOneFrame call and reused by every later call
        /// until the finalizer deletes it.
        /// </summary>
        private IntPtr mAvInfo;
        private Thread mProcessThread;
        /// <summary>
        /// Keeps the worker loop running; stopAndWaitProcessThread clears it from the calling
        /// thread, and the worker checks it before each frame and after each camera pass.
        /// </summary>
        private bool mProcessAlive;
        /// <summary>
        /// In the calls shown, img is always null and cam_id is the channel id of the frame being
        /// reported.
        /// </summary>
        public delegate void OnConvertProgress(int progress, DateTime time, float fps, Image img, int cam_id);// 0~99:working / 100:done
        public delegate void OnConvertDone();
        private OnConvertProgress mOnConvertProgress;
        private OnConvertDone mOnConvertDone;
        private Info mInfo;
        /// <summary>
        /// Receives the timestamp of every frame read, keyed by channel id, so it holds the latest
        /// frame time per channel.
        /// </summary>
        private DateTime[] mFirstFrameTime;
        /// <summary>
        /// Makes fastForward run once per camera pass, after the first frame is written;
        /// processPerform clears it at the start of each pass.
        /// </summary>
        private bool isFastForwarded = false;
        /// <summary>
        /// When true, codec 2/4 frames are saved as raw bitstream and remuxed without re-encoding.
        /// When false, frames are decoded, overlaid, resized if requested and re-encoded.
        /// </summary>
        private bool m_isDirectWriteMode = true;
        /// <summary>
        /// In console mode the output files go straight into mOutDir instead of a new
        /// per-conversion subfolder.
        /// </summary>
        private bool m_isConsole = false;
        private VideoFormat m_outputVideoFormat;
        private VideoAspectRatio m_outputVideoAspectRatio;
        /// <summary>
        /// Base folder for locating lib\ffmpeg.exe during the remux step.
        /// </summary>
        private string m_startupPath = "";

        /// <summary>
        /// Allocates the per-channel arrays, opens RecDllWrapper with a working folder under the
        /// roaming application data folder, and ends in the idle state through clear().
        /// </summary>
        public ConverterEngine()
        {
            mContext = new Context();
            mInfo = mContext.mInfo;
            mFirstFrameTime = new DateTime[REC_DLL.RecDllWrapper.MAX_RAW_CHANNEL_NUM];
            mSvcWrappers = new VideoDecoder.SvcWrapper[REC_DLL.RecDllWrapper.MAX_RAW_CHANNEL_NUM];
            mCompDataBufHandle = new IntPtr[REC_DLL.RecDllWrapper.MAX_RAW_CHANNEL_NUM];
            mCompDataBufSize = new int[REC_DLL.RecDllWrapper.MAX_RAW_CHANNEL_NUM];
            mGarraRexDecoderVideoDll = new GarraRexDecoderVideoDll[RecDllWrapper.MAX_RAW_CHANNEL_NUM];

            String appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            mRecDllWrapper = new REC_DLL.RecDllWrapper(appData + "\\FootageVideoConverter");
            mRecDllWrapper.setRecordingPathName("");
            this.clear();
        }
        /// <summary>
        /// Releases the native buffers and the frame-info handle obtained from RecDllWrapper. Each
        /// handle is zeroed after release, so a handle is never deleted twice.
        /// </summary>
        ~ConverterEngine()
        {
            for (int camNum = 0; camNum < RecDllWrapper.MAX_RAW_CHANNEL_NUM; camNum++)
            {
                if (mCompDataBufHandle[camNum] != IntPtr.Zero)
                {
                    REC_DLL.RecDllWrapper.delete_buffer(mCompDataBufHandle[camNum]);
                    mCompDataBufHandle[camNum] = IntPtr.Zero;
                }
            }
            if (mTempBuffer != IntPtr.Zero)
            {
                REC_DLL.RecDllWrapper.delete_buffer(mTempBuffer);
                mTempBuffer = IntPtr.Zero;
            }


            if (mAvInfo != IntPtr.Zero)
            {
                REC_DLL.RecDllWrapper.deleteAVInfo(mAvInfo);
                mAvInfo = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Appends the executable's folder plus dllSubPath to this process's PATH only, so later
        /// native library loads can search that folder; for example, "lib" under an executable in
        /// C:\App appends ";C:\App\lib".
        /// </summary>
        public static void addEnvPath(string dllSubPath)
        {
            string exe_path = ConverterEngine.getExePath();
            exe_path = exe_path + "\\" + dllSubPath;
            string currentPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            currentPath = currentPath + ";" + exe_path;
            Environment.SetEnvironmentVariable("PATH", currentPath);
        }
        /// <summary>
        /// Returns the folder of the entry assembly, without a trailing separator.
        /// </summary>
        private static String getExePath()
        {
            string myPath = Assembly.GetEntryAssembly().Location;
            string fileName = Path.GetDirectoryName(myPath);

            return fileName;
        }
        /// <summary>
        /// Resets the state to idle, detaches every footage drive and clears the error code; mInDir
        /// and mOutDir are left as they were.
        /// </summary>
        public void clear()
        {
            this.setState(Info.SysState.idle);
            mRecDllWrapper.removeAllDrive();
            this.setLastError(RecDllWrapper.DLL_ERR.ok);
        }
        private void setState(Info.SysState state)
        {
            mInfo.mState = state;
        }
        public int getLastError()
        {
            return mInfo.mLastError;
        }
        public Info getInfo()
        {
            return mInfo;
        }
        /// <summary>
        /// Detaches any previously opened footage and opens dir with the password. If that fails,
        /// mInDir is cleared and false is returned without setting mLastError. On success the state
        /// becomes inputReady only if an output folder is also set, and the range is read into
        /// beginTime and endTime. getRange returns true in every case, so success here means only
        /// that the folder opened.
        /// </summary>
        public bool setFootageDir(String dir, ref DateTime beginTime, ref DateTime endTime, String password)
        {
            mRecDllWrapper.removeAllDrive();

            int ret_val = mRecDllWrapper.setRecordingPathNameWithPassword(dir, "", password);
            mInfo.mInDir = dir;
            if (ret_val != RecDllWrapper.DLL_ERR.ok)
            {
                mRecDllWrapper.removeAllDrive();
                mInfo.mInDir = "";
                return false;
            }
            if(this.isInputReady())
            {
                this.setState(Info.SysState.inputReady);
            }

            return this.getRange(ref beginTime, ref endTime);
        }
        public bool setOutDir(String dir)
        {
            // The trailing backslash lets prepareOutAviDir concatenate names directly; "D:\out"
            // becomes "D:\out\".
            if (!dir.EndsWith("\\"))
            {
                dir += "\\";
            }
            mInfo.mOutDir = dir;
            if (this.isInputReady())
            {
                this.setState(Info.SysState.inputReady);
            }
            return true;
        }
        /// <summary>
        /// Input is ready only when both the footage folder and the output folder are non-empty.
        /// </summary>
        private bool isInputReady()
        {
            return mInfo.mInDir != "" && mInfo.mOutDir != "";
        }
        /// <summary>
        /// Acts only during a conversion. It marks the result as user-terminated, then clears
        /// mProcessAlive and waits up to five seconds for the worker to finish.
        /// </summary>
        public void stop() 
        {
            if (mInfo.mState == Info.SysState.converting)
            {
                mInfo.mResultIsUserTerminate = true;
                this.stopAndWaitProcessThread();
            }
        }
        /// <summary>
        /// Both outputs start at DateTime.MinValue. The library then fills two 30-character buffers
        /// with the first and last log times, which are parsed with the SDK date format. The result
        /// of requestRecordingLogRange is not checked, and the method returns true whatever it
        /// reports.
        /// </summary>
        private bool getRange(ref DateTime beginTime, ref DateTime endTime)
        {
            mInfo.mBeginTime = beginTime = DateTime.MinValue;
            mInfo.mEndTime = endTime = DateTime.MinValue;
            int maxStrLen = 30;
            StringBuilder beginTimeStr = new StringBuilder(maxStrLen);
            StringBuilder endTimeStr = new StringBuilder(maxStrLen);

            // The empty first argument is the same value passed as the recording path everywhere
            // else in this class.
            mRecDllWrapper.requestRecordingLogRange("", beginTimeStr, beginTimeStr.Capacity, endTimeStr, endTimeStr.Capacity);
            mInfo.mBeginTime = beginTime = EnvironmentManager.ConvertDateTimeStringToDateTime(beginTimeStr.ToString(), Global.REC_SDK_DATE_TIME_FORMAT);
            mInfo.mEndTime = endTime = EnvironmentManager.ConvertDateTimeStringToDateTime(endTimeStr.ToString(), Global.REC_SDK_DATE_TIME_FORMAT);

            return true;
        }

        /// <summary>
        /// Forwards to the library; processPerform also calls it once per camera pass after the
        /// first written frame.
        /// </summary>
        public void FastForward()
        {
            mRecDllWrapper.fastForward();
        }

        // preview
        public bool preparePreview()
        {
            if (mInfo.mState != Info.SysState.inputReady)
            {
                this.setLastError(RecDllWrapper.DLL_ERR.state_err);
                return false;
            }

            int ret_val = mRecDllWrapper.PlayByTimeWithNoSpeed("", EnvironmentManager.ConvertDateTimeToRECSDKDateTimeString(mInfo.mBeginTime), EnvironmentManager.ConvertDateTimeToRECSDKDateTimeString(mInfo.mEndTime.AddMinutes(1)), UInt16.MaxValue);
            if (ret_val != RecDllWrapper.DLL_ERR.ok)
            {
                this.setLastError(RecDllWrapper.DLL_ERR.start_not_called);
                return false;
            }
            ret_val = mRecDllWrapper.startPlayback();
            if (ret_val != RecDllWrapper.DLL_ERR.ok)
            {
                this.setLastError(RecDllWrapper.DLL_ERR.playback_not_started);
                return false;
            }
            this.setState(Info.SysState.previewing);
            return true;
        }
        /// <summary>
        /// Returns the next frame in playback order from whichever camera comes next, as a new
        /// 24-bit bitmap that the caller owns. Because isPreview is true, codec 2/4 frames are
        /// decoded even in direct write mode. kSMACMConvertFormat is passed as the direct-write
        /// format, so GetVideo gets that code in both modes.
        /// </summary>
        public Image getPreviewFrame()
        {
            if (mInfo.mState != Info.SysState.previewing)
            {
                this.setLastError(Info.kLastErrorPreviewNotReady);
                return null;
            }
            UInt16 id = 0;
            int w = 0;
            int h = 0;
            int frameCount = 0;
            StringBuilder siteName = new StringBuilder(50);
            StringBuilder camName = new StringBuilder(50);
            DateTime frameTime = DateTime.MinValue;
            byte[] frameBuffer = null;
            UInt16 codec = 0;
            uint AlarmEvents = 0;
            uint AlarmTamperEvents = 0;
            uint triggeredAlarmEvents = 0;
            uint triggeredAlarmTamperEvents = 0;
            uint MotionEvents = 0;
            uint triggeredMotionEvents = 0;
            uint VideoLossEvents = 0;
            uint triggeredVideoLossEvents = 0;
            uint otherRemarks = 0;

            int ret_val = getOneFrame(ref id, ref siteName, ref camName, ref frameTime, ref frameCount, ref frameBuffer, ref w, ref h, ref codec, kSMACMConvertFormat, true /*is preview*/,m_isDirectWriteMode ,m_outputVideoAspectRatio,
             ref AlarmEvents,
                                                    ref triggeredAlarmEvents,
                                                    ref AlarmTamperEvents,
                                                    ref triggeredAlarmTamperEvents,
                                                    ref MotionEvents,
                                                    ref triggeredMotionEvents,
                                                    ref VideoLossEvents,
                                                    ref triggeredVideoLossEvents,
                                                    ref otherRemarks,
                                                    mInfo.mBeginTime,
                                                    mInfo.mEndTime);
            // End of file also lands here, so the caller sees null with mLastError set to
            // end_of_file once playback runs out.
            if (ret_val != RecDllWrapper.DLL_ERR.ok)
            {
                this.setLastError(ret_val);
                return null;
            }
            // byteArrayToImage copies w*h*3 bytes into the new bitmap and returns null if the copy
            // throws.
            Rectangle rect = new Rectangle(0, 0, w, h);
            Bitmap img = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            return byteArrayToImage(frameBuffer, w, h, img, rect);

        }

        // convert
        public bool startConvert(int maxFileSizeInMB, DateTime extractBeginDT, DateTime extractEndDT, OnConvertProgress onConvertProgress, OnConvertDone onConvertDone)
        {
            if (mInfo.mState != Info.SysState.previewing
                && mInfo.mState != Info.SysState.complete)
            {
                this.setLastError(RecDllWrapper.DLL_ERR.state_err);
                return false;
            }
            mInfo.mMaxFileSizeInMB = maxFileSizeInMB;
            mInfo.mBeginTime = new DateTime(extractBeginDT.Year, extractBeginDT.Month, extractBeginDT.Day,  extractBeginDT.Hour, extractBeginDT.Minute, 0 );
            mInfo.mEndTime = new DateTime(extractEndDT.Year, extractEndDT.Month, extractEndDT.Day, extractEndDT.Hour, extractEndDT.Minute, 0);
            if (mInfo.mBeginTime.Equals(DateTime.MinValue)
                || mInfo.mEndTime.Equals(DateTime.MinValue))
            {
                setLastError(RecDllWrapper.DLL_ERR.invalid_param);
                return false;
            }
            mOnConvertProgress = onConvertProgress;
            mOnConvertDone = onConvertDone;
            stopAndWaitProcessThread();
            mProcessThread = new Thread(this.processPerform);
            mProcessAlive = true;
            // The state is set to converting before the thread starts, so a very short
            // conversion's complete state is not overwritten.
            this.setState(Info.SysState.converting);
            mProcessThread.Start();
            return true;
        }
        /// <summary>
        /// Packs the flags into a bit mask where index n sets bit n; {true, false, true} gives
        /// binary 101, which is 5.
        /// </summary>
        public void setCameraMask(bool[] arrMask)
        {
            uint camMask = 0;
            for (int camNum = 0; camNum < arrMask.Length; camNum++)
            {
                if (arrMask[camNum]) {
                    camMask |= (uint)(1 << camNum);
                }
            }
            mInfo.mCamMask = camMask;
        }
        /// <summary>
        /// With a non-empty name it picks the first folder that does not exist yet, trying "name\",
        /// then "name(0)\", "name(1)\" and so on. With an empty name it uses mOutDir itself.
        /// Directory.CreateDirectory does nothing when the folder already exists, so that case
        /// returns the existing folder.
        /// </summary>
        private String prepareOutAviDir(String dirName)
        {
            String outDir = mInfo.mOutDir + dirName + "\\";
            if (dirName != "")
            {
                int renameCnt = 0;
                while (Directory.Exists(outDir))
                {
                    outDir = mInfo.mOutDir + dirName + "(" + (renameCnt++) + ")\\";
                }
            }
                Directory.CreateDirectory(outDir);
            return outDir;
        }
        public void setIsConsoleApplication(bool isConsole)
        {
            m_isConsole = isConsole;
        }
        /// <summary>
        /// Only {0} appears in the format string, so the name depends only on the 1-based channel
        /// number: id 0 gives "01.H264" and camName has no effect.
        /// </summary>
        private String prepareOuth264FileName(String camName, int camNum)
        {
            return String.Format("{0:00}.H264", (camNum + 1), camName);
        }
        /// <summary>
        /// Callers pass renameCnt + 1, so the first file of channel id 2 is "03_1.avi" or
        /// "03_1.mp4", and a size split makes the next one "03_2".
        /// </summary>
        private String prepareOutFileName(String camName, int camNum,int parts)
        {
            String outFileName = "";
            if (m_outputVideoFormat == ConverterEngine.VideoFormat.avi)
            {
                outFileName = String.Format("{0:00}_{1}.avi", (camNum + 1), parts);
            }
            else {
                outFileName = String.Format("{0:00}_{1}.mp4", (camNum + 1), parts);
            
            }

            return outFileName;
        }
 
        /// <summary>
        /// Reads frame headers in a loop until one has ok data and a non-zero stream serial,
        /// copying each frame's compressed data into its channel's native buffer. It returns
        /// end_of_file when the library runs out or when the frame time reaches endDT. Codec 0 is
        /// decoded to BGR pixels through SvcWrapper. Codec 2/4 is either copied raw into
        /// frameBuffer (conversion in direct write mode) or decoded through
        /// GarraRexDecoderVideoDll. frameBuffer is reused across calls and is reallocated only when
        /// too small, or, on the raw path, when its length differs from the frame. frameCount goes
        /// up only on a successful return.
        /// </summary>
        private int getOneFrame(ref ushort id, ref StringBuilder siteName, ref StringBuilder camName, ref DateTime time, ref int frameCount, ref byte[] frameBuffer, ref int w, ref int h, ref ushort codec, int outputVideoFormatForH264, bool isPreview, bool isDirectWriteMode,  VideoAspectRatio videoAspectRatio,
             ref uint alarmEvents, 
                                ref uint triggeredAlarmEvents, 
                                ref uint alarmTamperEvents, 
                                ref uint triggeredAlarmTamperEvents, 
                                ref uint motionEvents, 
                                ref uint triggeredMotionEvents, 
                                ref uint videoLossEvents, 
                                ref uint triggeredVideoLossEvents, 
                                ref uint otherRemarks, 
                                DateTime beginDT, DateTime endDT)
        {
             int ret_val = 0;
             int dataSize = 0;
             ushort dimenDecoded = 0;
             ushort motionDetection = 0;
             ushort dataCompress = 0;
             ushort v = 0;
                    ushort m = 0;
                    ushort d = 0;
                    ushort hh = 0;
                    ushort mm = 0;
                    ushort ss = 0;
                    ushort ms = 0;
             ushort eventRemarks = 0;
             ushort extraInfo1 = 0;
             ushort extraInfo2 = 0;
             ushort extraInfo3 = 0;
             ushort videoFlag = 0;
             ushort extraInfo4 = 0;
             UInt32 streamSN = 0;
            // The event outputs are zeroed first, so a caller sees 0 for any counter the library
            // does not fill.
            alarmEvents = 0;
                    triggeredAlarmEvents = 0;
                    alarmTamperEvents = 0;
                    triggeredAlarmTamperEvents = 0;
                    motionEvents = 0;
                    triggeredMotionEvents = 0;
                    videoLossEvents = 0;
                    triggeredVideoLossEvents = 0;
                    otherRemarks = 0;
            ushort extraInfo5 = 0;
            codec = 0;
            if (mAvInfo == IntPtr.Zero)
            {
                mAvInfo = REC_DLL.RecDllWrapper.createAVInfo();
            }

            // An 11-byte native buffer receives the camera name. It is freed before the
            // end-of-file and bad-id returns inside the loop, and again after the loop.
            IntPtr pCamName = REC_DLL.RecDllWrapper.create_buffer(11);
            int retLen = 0;
            while (true)
            {
                ret_val = this.mRecDllWrapper.getFastFrameInfoEx(this.mAvInfo, siteName, 100, pCamName, ref retLen, ref id, ref streamSN, ref dimenDecoded, ref motionDetection, ref dataCompress, ref v, ref m, ref d, ref hh, ref mm, ref ss, ref ms, ref alarmEvents, ref triggeredAlarmEvents, ref alarmTamperEvents, ref triggeredAlarmTamperEvents, ref motionEvents, ref triggeredMotionEvents, ref videoLossEvents, ref triggeredVideoLossEvents, ref eventRemarks, ref otherRemarks, ref extraInfo1, ref extraInfo2, ref extraInfo3, ref videoFlag, ref codec, ref dataSize, ref extraInfo4, ref extraInfo5);
                if (ret_val == RecDllWrapper.DLL_ERR.end_of_file)
                {
                    REC_DLL.RecDllWrapper.delete_buffer(pCamName);
                    return RecDllWrapper.DLL_ERR.end_of_file;
                }
                // Both the id bound and a negative size are checked before id indexes the buffer
                // arrays.
                if (id >= RecDllWrapper.MAX_RAW_CHANNEL_NUM || dataSize < 0)
                {
                    REC_DLL.RecDllWrapper.delete_buffer(pCamName);
                    return Info.kLastErrorRecSDKGetFrameError;
                }
                // Buffers only grow. With a capacity of 50000, a 60000-byte frame replaces the
                // buffer with a 60000-byte one, and a later 40000-byte frame reuses it.
                if (this.mCompDataBufHandle[id] == IntPtr.Zero || dataSize > this.mCompDataBufSize[id])
                {
                    if (this.mCompDataBufHandle[id] != IntPtr.Zero)
                    {
                        RecDllWrapper.delete_buffer(this.mCompDataBufHandle[id]);
                        this.mCompDataBufSize[id] = 0;
                    }
                    this.mCompDataBufHandle[id] = RecDllWrapper.create_buffer(dataSize);
                    this.mCompDataBufSize[id] = dataSize;
                }

                if (ret_val == RecDllWrapper.DLL_ERR.ok)
                {
                    // The capacity is passed by reference together with the buffer of the channel
                    // that the header just reported.
                    ret_val = this.mRecDllWrapper.getFastFrameByCharPointer(this.mAvInfo, ref this.mCompDataBufSize[id], this.mCompDataBufHandle[id]);
                    // The name length is clamped to the 11-byte buffer: a reported length of 20
                    // copies 11 bytes, and a negative length copies none.
                    int nameLen = Math.Max(0, Math.Min(retLen, 11));
                    byte[] strBytes = new byte[nameLen];
                    Marshal.Copy(pCamName, strBytes, 0, nameLen);
                    camName = new StringBuilder(Encoding.UTF8.GetString(strBytes));
                    // Splitting on every invalid file name character and joining with "" removes
                    // those characters, so "Gate/1" becomes "Gate1" and the name can be used in
                    // paths.
                    camName = new StringBuilder(String.Join("", camName.ToString().Split(Path.GetInvalidFileNameChars())));
                    // A frame whose data is ok but whose stream serial is 0 is read and then
                    // skipped, and the loop reads the next header.
                    if (ret_val == RecDllWrapper.DLL_ERR.ok && streamSN != 0)
                    {
                        break;
                    }
                }
                else if (ret_val == RecDllWrapper.DLL_ERR.end_of_file)
                {
                    return RecDllWrapper.DLL_ERR.end_of_file;
                }
            }
            REC_DLL.RecDllWrapper.delete_buffer(pCamName);

            if (ret_val != RecDllWrapper.DLL_ERR.ok || id < 0 || id >= RecDllWrapper.MAX_RAW_CHANNEL_NUM)
            {
                return Info.kLastErrorRecSDKGetFrameError;
            }
            else
            {
                // Builds the frame time from the reported parts; DateTime throws
                // ArgumentOutOfRangeException if they do not form a valid date.
                DateTime frameDT = new DateTime(v, m, d, hh, mm, ss, ms);
                // check time range
                Boolean isOverRange = false;
                this.mFirstFrameTime[id] = frameDT;
                // 若超過抽取的結束時間, 結束此影片的讀取
                if (!isOverRange && frameDT.CompareTo(endDT) >= 0)
                {
                    isOverRange = true;
                }
                if (isOverRange)
                {
                    return RecDllWrapper.DLL_ERR.end_of_file;
                }

                time = frameDT;
                bool retB = true;
                // Codec 0 takes its resolution from the header mode. An unknown mode returns
                // kLastErrorUnknownResolution before any decoder is touched.
                if (codec == 0)
                { // H264
                    int resX = 0, resY = 0;
                    retB = RecDllWrapper.mode2Res(dimenDecoded, ref resX, ref resY);
                    if (!retB)
                    {
                        return Info.kLastErrorUnknownResolution;
                    }
                    VideoDecoder.SvcWrapper svcV2 = this.mSvcWrappers[id];
                    if (svcV2 == null)
                    {
                        svcV2 = this.mSvcWrappers[id] = new VideoDecoder.SvcWrapper();
                    }
                    ret_val = svcV2.setSize(resX, resY);
                    ret_val = svcV2.decode(mCompDataBufHandle[id], dataSize);
                    // The buffer must hold four bytes per pixel, so 1920x1080 needs 8,294,400
                    // bytes; w and h are then set by makeImageToBuffer, which must return 1 for
                    // success.
                    int bmpLen = resX * resY * 4;
                    if (frameBuffer == null || frameBuffer.Length < bmpLen)
                    {
                        frameBuffer = new byte[bmpLen];
                    }
                    ret_val = svcV2.makeImageToBuffer(VideoDecoder.SvcWrapper.kImgModeBGR, frameBuffer, frameBuffer.Length, ref w, ref h);
                    if (ret_val != 1)
                    {
                        return Info.kLastErrorMakeImageError;
                    }
                }
                else if (codec == 2 || codec == 4)// h264 3g
                {
                    int resX = 0, resY = 0;
                    // The resolution comes from the header mode except when dimenDecoded is 31,
                    // where resX and resY stay 0 unless the stream header supplies them below.
                    if (dimenDecoded != 31)
                    {
                        retB = RecDllWrapper.mode2Res(dimenDecoded, ref resX, ref resY);
                    }
                    GarraRexDecoderVideoDll teledec2 = this.mGarraRexDecoderVideoDll[id];
                    if (teledec2 == null)
                    {
                        teledec2 = this.mGarraRexDecoderVideoDll[id] = new GarraRexDecoderVideoDll(id);
                    }
                    // In direct write mode the stream header decides the size, and it overrides
                    // any value taken from the mode.
                    if (isDirectWriteMode == true)
                    {
                        teledec2.GetDecodedResolutionFromHeader((long)mCompDataBufHandle[id], dataSize, 2, ref resX, ref resY);
                    }
                    w = resX;
                    h = resY;

                    if (!isPreview && (isDirectWriteMode == true))
                    {
                        // frameBuffer is sized to this frame's dataSize, since processPerform
                        // appends the whole array to the raw .H264 file.
                        int bmpLen = dataSize;// is H264 Format
                        // The != test makes the array match the frame exactly, shrinking it as
                        // well as growing it.
                        if (frameBuffer == null || frameBuffer.Length != bmpLen)
                        {
                            frameBuffer = new byte[bmpLen];
                        }

                        Marshal.Copy(mCompDataBufHandle[id], frameBuffer, 0, bmpLen);
                    }
                    else
                    {

                        // The mode-derived size is kept separately because DecodeVideo may change
                        // resX and resY through its ref parameters.
                        int modeRes_w = resX;
                        int modeRes_h = resY;

                        byte[] frameData = new byte[dataSize];
                        Marshal.Copy(mCompDataBufHandle[id], frameData, 0, dataSize);
                        NetFrameFooterInfo footerInfo = new NetFrameFooterInfo();
                        // When UnPacket finds a footer (a positive result), its size is removed
                        // from dataSize so the decoder receives only the video payload.
                        int unpackRet = footerInfo.UnPacket(frameData, dataSize);
                        if (unpackRet > 0)
                        {
                            int footerSize = footerInfo.GetFooterSize();
                            dataSize -= footerSize;
                        }

                            ret_val = teledec2.DecodeVideo(motionDetection,
                                    ref resX,
                                    ref resY,
                                    modeRes_w,
                                    modeRes_h,
                                    (Byte)dataCompress, (byte)codec, (byte)videoFlag, (long)mCompDataBufHandle[id], dataSize);
                        

                        // A non-positive result from DecodeVideo is reported as
                        // kLastErrorDecodeError, which processPerform treats as a frame to skip.
                        if (ret_val <= 0)
                        {
                            return Info.kLastErrorDecodeError;
                        }
                        int bmpLen = resX * resY * 4;
                        if (frameBuffer == null || frameBuffer.Length < bmpLen)
                        {
                            frameBuffer = new byte[bmpLen];
                        }
                        // The native output buffer is re-created at four bytes per pixel for every
                        // frame. GetVideo writes into it and updates bmpLen with the byte count
                        // that is then copied into frameBuffer.
                        if (mTempBuffer != IntPtr.Zero)
                        {
                            REC_DLL.RecDllWrapper.delete_buffer(mTempBuffer);
                            mTempBuffer = IntPtr.Zero;
                        }
                        mTempBuffer = RecDllWrapper.create_buffer(bmpLen);
                        w = 0;
                        h = 0;
                        // The format code is outputVideoFormatForH264 in direct write mode and
                        // kSMACMConvertFormat otherwise.
                        ret_val = teledec2.GetVideo((long)mTempBuffer, ref w, ref h, frameBuffer.Length, ref bmpLen, false, (isDirectWriteMode == true) ? outputVideoFormatForH264 : kSMACMConvertFormat);
                        if (ret_val != 1)
                        {
                            return Info.kLastErrorMakeImageError;
                        }
                        Marshal.Copy(mTempBuffer, frameBuffer, 0, bmpLen);
                        
                    }
                }
            }
            // Only frames that get past every check are counted; the count includes frames from
            // channels that processPerform later drops through its camera mask.
            frameCount++;
            Console.WriteLine("frameCount=" + frameCount);
            return RecDllWrapper.DLL_ERR.ok;
        }
        /// <summary>
        /// processPerform reads these settings while it runs, several of them on every frame, so a
        /// change made during a conversion takes effect partway through it.
        /// </summary>
        public void setVideoFormat(VideoFormat format)
        {
            m_outputVideoFormat = format;
        }
        public void setAspectRatio(VideoAspectRatio ratio)
        {
            m_outputVideoAspectRatio = ratio;
        }
        public void setIsDirectWrite(bool isDirectWrite)
        {
            m_isDirectWriteMode = isDirectWrite;
        }
        public void setStartUpPath(string path)
        {
            m_startupPath = path;
        }
        /// <summary>
        /// Worker body started by startConvert. It makes one playback pass per masked camera: it
        /// requests playback for that camera's bit only, then writes frames until end of file, an
        /// error or a stop. Encoders, output paths and filler state are rebuilt for each pass,
        /// while beginTime and the output folder are set once per conversion. After each pass the
        /// encoders are closed and, in direct write mode, the raw streams are remuxed. Finally it
        /// stores the results in mInfo, sets complete and calls the done delegate.
        /// </summary>
        private void processPerform()
        {
            DateTime startTime = DateTime.Now;
            DateTime beginTime = DateTime.MinValue;
            DateTime timestamp = DateTime.MinValue;
            // save avi files
            String outAviDir = "";
            int convertedNum = 0;
            // get frames
            byte[] frameBuffer = null;
            // Preallocates 3840*2160*4 = 33,177,600 bytes, so decoded frames up to that size need
            // no reallocation in getOneFrame.
            int w = 3840, h = 2160;
            int bmpLen = w * h * 4;
            if (frameBuffer == null || frameBuffer.Length < bmpLen)
            {
                frameBuffer = new byte[bmpLen];
            }
            for (int camNum = 0; camNum < RecDllWrapper.MAX_RAW_CHANNEL_NUM; camNum++)
            {
                // Cameras whose bit is clear in mCamMask get no playback pass.
                if ((mInfo.mCamMask & (1 << camNum)) == 0)
                {
                    continue;
                }
                uint camBit = (uint)(1 << camNum);

                w = 0; h = 0;

                StringBuilder siteName = new StringBuilder(50);
                StringBuilder camName = new StringBuilder(50);
                UInt16 id = 0;
                // These per-channel arrays are recreated for each camera pass, so encoders, filler
                // frames and the write clock never carry over from one camera to the next.
                VideoEncoder.VideoEncoderWrapper[] vfws = new VideoEncoder.VideoEncoderWrapper[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                byte[][] aviFrame = new byte[RecDllWrapper.MAX_RAW_CHANNEL_NUM][];
                Size[] aviFrameSize = new Size[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                long[] aviWriteDTMs = new long[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                DateTime[] aviFrameDT = new DateTime[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                int lastProgress = 0;
                for (int i = 0; i < RecDllWrapper.MAX_RAW_CHANNEL_NUM; i++)
                {
                    aviWriteDTMs[i] = 0;
                    aviFrameDT[i] = DateTime.MinValue;
                }
                // The user-termination flag and the one-time fastForward are reset at the start of
                // every pass.
                this.mInfo.mResultIsUserTerminate = false;
                this.isFastForwarded = false;
                mRecDllWrapper.GetVersion();
                // The mask is just this camera's bit, so the pass reads only that camera's frames.
                int ret_val = mRecDllWrapper.PlayByTimeWithNoSpeed("", EnvironmentManager.ConvertDateTimeToRECSDKDateTimeString(mInfo.mBeginTime), EnvironmentManager.ConvertDateTimeToRECSDKDateTimeString(mInfo.mEndTime.AddMinutes(1)), camBit);

                if (ret_val != RecDllWrapper.DLL_ERR.ok)
                {
                    this.setLastError(RecDllWrapper.DLL_ERR.start_not_called);
                    // If playback cannot be requested for this camera, that camera is skipped. A
                    // failure in startPlayback instead ends the conversion with that error.
                    continue;
                }
                ret_val = mRecDllWrapper.startPlayback();
                if (ret_val != RecDllWrapper.DLL_ERR.ok)
                {
                    this.setLastError(RecDllWrapper.DLL_ERR.playback_not_started);
                    break;
                }
                // A pass whose playback starts clears any error left by an earlier pass, so the
                // final error state reflects the later passes.
                this.setLastError(RecDllWrapper.DLL_ERR.ok);
                // The requested span in seconds is used to scale progress; 10:00 to 10:30 gives
                // 1800.
                int duration = (int)(mInfo.mEndTime.Subtract(mInfo.mBeginTime).TotalSeconds);
                int frameCount = 0;

                DateTime lastProgressTime = DateTime.MinValue;
                string[] outFilePath_h264 = new string[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                string[] outFilePath_hd = new string[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                string[] outFilePath = new string[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                DateTime[] sizeCheckDT = new DateTime[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                for (int i = 0; i < RecDllWrapper.MAX_RAW_CHANNEL_NUM; i++)
                {
                    outFilePath_h264[i] = "";
                    outFilePath_hd[i] = "";
                    outFilePath[i] = "";
                    sizeCheckDT[i] = DateTime.MinValue;
                }
                int[] renameCnt = new int[RecDllWrapper.MAX_RAW_CHANNEL_NUM];
                for (int i = 0; i < RecDllWrapper.MAX_RAW_CHANNEL_NUM; i++)
                {
                    renameCnt[i] = 0;
                }
                // One-slot arrays addressed through gIndex 0 hold the drawing surface, which is
                // reused across frames until the frame size changes.
                Graphics[] g = new Graphics[1];
                Bitmap[] bmp = new Bitmap[1];
                Rectangle[] rect = new Rectangle[1];
                int gIndex = 0;
                rect[gIndex] = new Rectangle(0, 0, 0, 0);
                g[gIndex] = null;
                bmp[gIndex] = null;
                while (mProcessAlive)
                {
                    UInt16 codec = 0;
                    uint MotionEvents = 0;
                    uint VideoLossEvents = 0;
                    uint AlarmTamperEvents = 0;
                    uint triggeredVideoLossEvents = 0;
                    uint triggeredMotionEvents = 0;
         
                    uint AlarmEvents = 0;
                    uint triggeredAlarmEvents = 0;
                    uint triggeredAlarmTamperEvents = 0;
                    uint otherRemarks = 0;

                    ret_val = getOneFrame(
                                        ref id, ref siteName, ref camName, ref timestamp, ref frameCount, ref frameBuffer, ref w, ref h, ref codec, kH264ConvertFormat, false, this.m_isDirectWriteMode,m_outputVideoAspectRatio,
                                        ref AlarmEvents,
                                        ref triggeredAlarmEvents,
                                        ref AlarmTamperEvents,
                                        ref triggeredAlarmTamperEvents,
                                        ref MotionEvents,
                                        ref triggeredMotionEvents,
                                        ref VideoLossEvents,
                                        ref triggeredVideoLossEvents,
                                        ref otherRemarks,
                                        mInfo.mBeginTime,
                                        mInfo.mEndTime);
                    // Frames from channels outside this pass's mask are dropped; end of file and
                    // errors are handled below whatever id holds.
                    if (ret_val == RecDllWrapper.DLL_ERR.ok && (camBit & (1 << id)) == 0 )
                    {
                        continue;
                    }
                    if (ret_val == RecDllWrapper.DLL_ERR.ok)
                    {
                        
                        // The first timestamp of each channel is the origin of that channel's
                        // write clock in aviWriteDTMs.
                        if (aviFrameDT[id] == DateTime.MinValue)
                        {
                            aviFrameDT[id] = timestamp;
                        }
                        // Set once per conversion from the first frame of the first pass; it names
                        // the output folder, is the origin of progress, and is stored as
                        // mResultBegin.
                        if (beginTime == DateTime.MinValue)
                        {
                            beginTime = timestamp;
                        }

                        // save avi file
                        VideoEncoder.VideoEncoderWrapper vfw = vfws[id];
                        // The encoder and output paths are created on the first frame of a
                        // channel, and again after a size split has closed and cleared vfws[id].
                        if (vfw == null)
                        {
                            if (outAviDir == "")
                            {
                                // The folder is named by the minute of the first frame followed by
                                // "_" and the site name, unless console mode writes into mOutDir
                                // directly.
                                String folderTime = beginTime.ToString("yyyy-MM-dd_HH.mm");
                                if (m_isConsole == true)
                                    outAviDir = this.prepareOutAviDir("");
                                else
                                    outAviDir = this.prepareOutAviDir(folderTime +"_"+ siteName.ToString());
                            }
                            vfw = vfws[id] = new VideoEncoder.VideoEncoderWrapper();
                            // In direct write mode codec 2/4 frames get two paths: the raw .H264
                            // file that frames are appended to and the final file for ffmpeg. Both
                            // are deleted first if present. The encoder object is created but not
                            // initialized on this path.
                            if (m_isDirectWriteMode == true && (codec == 2 || codec == 4))
                            {
                                if (outFilePath_h264[id] == "")
                                {
                                    outFilePath_h264[id] = outAviDir + this.prepareOuth264FileName("", id);
                                    if (File.Exists(outFilePath_h264[id]))
                                    {
                                        File.Delete(outFilePath_h264[id]);
                                    }
                                }
                                if (outFilePath_hd[id] == "")
                                {
                                    outFilePath_hd[id] = outAviDir + this.prepareOutFileName("",id,renameCnt[id]+1);
                                    if (File.Exists(outFilePath_hd[id]))
                                    {
                                        File.Delete(outFilePath_hd[id]);
                                    }
                                }
                            }
                            else
                            {
                                if (outFilePath[id] == "")
                                {
                                    outFilePath[id] = outAviDir + this.prepareOutFileName("", id, renameCnt[id] + 1);
                                }
                                // The bitrate scales with output width: 1920 gives 4,500,000 and
                                // 704 gives 1,650,000.
                                double bitrateFactor = 2343.75;
                                int resizedWidth = w, resizedHeight = h;
                                if (m_isDirectWriteMode == false)
                                {
                                    //  resize video in shrinking mode
                                    if (m_outputVideoAspectRatio != VideoAspectRatio._NoChange)
                                    {
                                        if (m_outputVideoAspectRatio == VideoAspectRatio._16To9)
                                        {
                                            // The width is recomputed from the height when the
                                            // ratio is not exactly the target: 720x576 becomes
                                            // 1024x576 for 16:9 or 768x576 for 4:3, using integer
                                            // division.
                                            if ((double)w / h != 16.0 / 9.0)// 16:9
                                            {
                                                resizedWidth = (h * 16) / 9;
                                                resizedHeight = h;
                                            }
                                        }
                                        else
                                        {
                                            if ((double)w / h != 4.0 / 3.0)// 4:3
                                            {
                                                resizedWidth = (h * 4) / 3;
                                                resizedHeight = h;
                                            }
                                        }
                                    }
                                }
                                int Bitrate = (int)(resizedWidth * bitrateFactor);
                                vfw.init(outFilePath[id], resizedWidth, resizedHeight, kFrameRate, Bitrate, kGopSize, m_isDirectWriteMode, (int)m_outputVideoFormat);
                            }
                        }
                        // The 24-bit bitmap and its Graphics are replaced only when the frame size
                        // changes, and the old pair is disposed first.
                        if (g[gIndex] == null || (rect[gIndex].Width != w || rect[gIndex].Height != h))
                        {
                            if (g[gIndex] != null)
                            {
                                g[gIndex].Dispose();
                            }
                            if (bmp[gIndex] != null)
                            {
                                bmp[gIndex].Dispose();
                            }
                            rect[gIndex] = new Rectangle(0, 0, w, h);
                            bmp[gIndex] = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                            g[gIndex] = Graphics.FromImage(bmp[gIndex]);
                        }
                        // Overlays are drawn only when frames are re-encoded. Raw direct-write
                        // frames reach the file unchanged.
                        if (m_isDirectWriteMode == false)
                        {
                            if (m_outputVideoAspectRatio == VideoAspectRatio._NoChange)
                            {
                                if (!this.drawImgInfo(frameBuffer, w, h, camName.ToString(), timestamp, id, AlarmEvents, triggeredAlarmEvents, AlarmTamperEvents, triggeredAlarmTamperEvents, MotionEvents, triggeredMotionEvents, VideoLossEvents, triggeredVideoLossEvents, otherRemarks, g[gIndex], bmp[gIndex], rect[gIndex]))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (m_outputVideoAspectRatio == VideoAspectRatio._16To9)
                                {
                                    // When the ratio differs, the frame is stretched to the target
                                    // size and only the time and name are overlaid. The result is
                                    // written back into frameBuffer, and w and h become the
                                    // stretched size so the encoder writes the right dimensions.
                                    if ((double)w / h != 16.0 / 9.0)// 16:9
                                    {
                                        byteArrayToImage(frameBuffer, w, h, bmp[gIndex], rect[gIndex]);
                                        int resizeW = h * 16 / 9;
                                        int resizeH = h;
                                        Bitmap resizedBmp = new Bitmap(bmp[gIndex], new Size(resizeW, resizeH));
                                        using (Graphics resizedG = Graphics.FromImage(resizedBmp))
                                        {
                                            this.drawImgInfo(resizedBmp, frameBuffer, resizeW, resizeH, camName.ToString(), timestamp, resizedG, new Rectangle(0, 0, resizeW, resizeH));
                                        }
                                        resizedBmp.Dispose();
                                        w = resizeW;
                                        h = resizeH;
                                    }
                                    else
                                    {
                                        if (!this.drawImgInfo(frameBuffer, w, h, camName.ToString(),timestamp, id, AlarmEvents, triggeredAlarmEvents, AlarmTamperEvents, triggeredAlarmTamperEvents, MotionEvents, triggeredMotionEvents, VideoLossEvents, triggeredVideoLossEvents, otherRemarks, g[gIndex], bmp[gIndex], rect[gIndex]))
                                        {
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    if ((double)w / h != 4.0 / 3.0)// 4:3
                                    {
                                        byteArrayToImage(frameBuffer, w, h, bmp[gIndex], rect[gIndex]);
                                        int resizeW = h * 4 / 3;
                                        int resizeH = h;
                                        Bitmap resizedBmp = new Bitmap(bmp[gIndex], new Size(resizeW, resizeH));
                                        using (Graphics resizedG = Graphics.FromImage(resizedBmp))
                                        {
                                            this.drawImgInfo(resizedBmp, frameBuffer, resizeW, resizeH, camName.ToString(), timestamp, resizedG, new Rectangle(0, 0, resizeW, resizeH));
                                        }
                                        resizedBmp.Dispose();
                                        w = resizeW;
                                        h = resizeH;
                                    }
                                    else
                                    {
                                        if (!this.drawImgInfo(frameBuffer, w, h, camName.ToString(),timestamp, id, AlarmEvents, triggeredAlarmEvents, AlarmTamperEvents, triggeredAlarmTamperEvents, MotionEvents, triggeredMotionEvents, VideoLossEvents, triggeredVideoLossEvents, otherRemarks, g[gIndex], bmp[gIndex], rect[gIndex]))
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                        // The write clock keeps the output at 25 fps. While the clock is behind
                        // this frame's offset from the channel's first frame, the previous frame
                        // is repeated and the clock steps 40 ms. With the clock at 1000 and a
                        // frame at 1200, five fillers are written at 1000 through 1160, then the
                        // frame itself, leaving the clock at 1240. At a channel's first frame both
                        // values are 0, so no filler is written.
                        byte[] buf_ctemp = aviFrame[id];
                        Size size = aviFrameSize[id];
                        long ms = (long)(timestamp.Subtract(aviFrameDT[id]).TotalMilliseconds);
                        long msTemp = aviWriteDTMs[id];
                        while (aviWriteDTMs[id] < ms)// insert frame when there is only one frame in a second
                        {
                            if (codec == 0)
                            {
                            vfw.writeVideoFrame(buf_ctemp, buf_ctemp.Length, kSMACMConvertFormat, size.Width, size.Height);
                            }
                            else
                            {
                                if (m_isDirectWriteMode == true)
                                {
                                    using (FileStream fs_hd = new FileStream(outFilePath_h264[id], FileMode.Append, FileAccess.Write, FileShare.None))
                                    {
                                        using (BinaryWriter bw_hd = new BinaryWriter(fs_hd))
                                        {
                                            bw_hd.Write(frameBuffer);
                                        }
                                    }
                                }
                                else
                                {
                                   vfw.writeVideoFrame(buf_ctemp, buf_ctemp.Length, (m_isDirectWriteMode == true) ? kH264ConvertFormat : kSMACMConvertFormat , size.Width, size.Height);
                                }

                            
                            }
                            aviWriteDTMs[id] += kFrameDuration;
                            // Filler stops once more than 2000 ms of it has been added for one
                            // gap, which is 51 frames, and the rest of a longer gap is not filled.
                            if (aviWriteDTMs[id] - msTemp > 2000) break;
                        }
                        // Codec 0 frames are always encoded as decoded pixels with
                        // kSMACMConvertFormat, whatever the write mode.
                        if (codec == 0)
                        {
                            vfw.writeVideoFrame(frameBuffer, frameBuffer.Length, kSMACMConvertFormat, w, h);
                        }
                       
                        else
                        {
                            if (m_isDirectWriteMode == true)
                            {
                                    // Each raw frame opens the .H264 file in append mode, writes
                                    // the whole frameBuffer (sized to exactly one frame by
                                    // getOneFrame) and closes the file again.
                                    using (FileStream fs_hd = new FileStream(outFilePath_h264[id], FileMode.Append, FileAccess.Write, FileShare.None))
                                    {
                                        using (BinaryWriter bw_hd = new BinaryWriter(fs_hd))
                                        {
                                            bw_hd.Write(frameBuffer);
                                        }
                                    }
                            }
                            else
                            {
                                vfw.writeVideoFrame(frameBuffer, frameBuffer.Length, (m_isDirectWriteMode == true) ? kH264ConvertFormat : kSMACMConvertFormat, w, h);

                            }
                        }

                        // fastForward is requested once per camera pass, right after the first
                        // frame has been written.
                        if (!isFastForwarded)
                        {
                            isFastForwarded = true;
                            mRecDllWrapper.fastForward();
                        }
                        aviWriteDTMs[id] += kFrameDuration;
                        
                        // The frame and its size are kept as the source for filler frames before
                        // the next real frame of this channel.
                        aviFrame[id] = frameBuffer;
                        aviFrameSize[id].Width = w;
                        aviFrameSize[id].Height = h;
                        // callback to update progress
                        if (mOnConvertProgress != null)
                        {
                            // Progress is reported on the first frame and then whenever more than
                            // two seconds of footage time have passed, and never goes backwards.
                            // Dividing by duration + 1 keeps the value below 100 and avoids
                            // dividing by zero: 900 s into an 1800 s span gives 900*99/1801 = 49.
                            if (frameCount == 1 || timestamp.Subtract(lastProgressTime).TotalSeconds > 2)
                            {
                                lastProgressTime = timestamp;
                                int convertProgress = (int)(timestamp.Subtract(beginTime).TotalSeconds);
                                if (convertProgress >= lastProgress)
                                {
                                    int diffSec = (int)DateTime.Now.Subtract(startTime).TotalSeconds;
                                    // fps is frames read in this pass per second of wall time
                                    // since the conversion started, and is 0 during the first
                                    // second.
                                    float fps = (diffSec != 0) ? ((float)frameCount / diffSec) : 0;
                                    mOnConvertProgress(convertProgress * 99 / (duration + 1), timestamp, fps, null, id);
                                    lastProgress = convertProgress;
                                }
                            }
                        }
                    }
                    else if (ret_val == RecDllWrapper.DLL_ERR.end_of_file)
                    {
                        // End of file reports 100 for this camera and ends its pass; the next
                        // masked camera then starts from 0 again.
                        if (mOnConvertProgress != null)
                        {
                            mOnConvertProgress(100, timestamp, 0, null, id);
                        }
                        break;
                    }
                    else if (ret_val == Info.kLastErrorMakeImageError || ret_val == Info.kLastErrorDecodeError)
                    {
                        continue;
                    }
                    else
                    {
                        // Any other error is kept in mLastError and ends this camera's pass; the
                        // next camera still gets a pass.
                        this.setLastError(ret_val);
                        break;
                    }
                    // File size is checked only when frames are re-encoded, at most once every ten
                    // seconds per channel, with the first check on the first written frame. With a
                    // 100 MB limit the split happens at 104,857,600 bytes: the encoder is closed,
                    // and the next frame opens the file with the next part number.
                    if (m_isDirectWriteMode == false && (((DateTime.Now - sizeCheckDT[id]) >= TimeSpan.FromSeconds(10))))
                    {
                        FileInfo savedFile = new FileInfo(outFilePath[id]);
                        if (savedFile.Length >= (long)this.mInfo.mMaxFileSizeInMB * 1024 * 1024)
                        {
                            renameCnt[id]++;
                            outFilePath[id] = "";

                            if (vfws[id] != null)
                            {
                                vfws[id].close();
                                vfws[id] = null;
                            }
                        }
                        sizeCheckDT[id] = DateTime.Now;
                    }
                }
                // clear resource
                if (g[gIndex] != null)
                {
                    g[gIndex].Dispose();
                }
                if (bmp[gIndex] != null)
                {
                    bmp[gIndex].Dispose();
                }
                for (int j = 0; j < vfws.Length; j++)
                {
                    if (vfws[j] != null)
                    {
                        vfws[j].close();
                        convertedNum++;
                    }
                }
                mRecDllWrapper.stopPlayback();
                // For each channel with a raw stream, ffmpeg copies the video track into an MP4
                // container without re-encoding, and the .H264 file is deleted once ffmpeg exits.
                // If ffmpeg cannot be started, the raw file is kept and the next channel is tried.
                if (m_isDirectWriteMode == true)
                {
                    for (int i = 0; i < RecDllWrapper.MAX_RAW_CHANNEL_NUM; i++)
                    {
                        if (outFilePath_h264[i] != "" && outFilePath_hd[i] != "")
                        {
                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            startInfo.FileName = m_startupPath + "\\lib\\ffmpeg.exe";
                            startInfo.Arguments = "-i \"" + outFilePath_h264[i] + "\" -c:v copy -f mp4 \"" + outFilePath_hd[i] + "\"";
                            startInfo.RedirectStandardOutput = true;
                            startInfo.RedirectStandardError = true;
                            startInfo.UseShellExecute = false;
                            startInfo.CreateNoWindow = true;
                            Process process = new Process();
                            process.StartInfo = startInfo;
                            process.EnableRaisingEvents = true;
                            try
                            {
                                process.Start();
                            }
                            catch
                            {
                                continue;
                            }
                            process.WaitForExit();
                            File.Delete(outFilePath_h264[i]);
                        }

                    }
                }
                // After a stop, no further camera passes start.
                if (!mProcessAlive)
                {
                    break;// user interrupt
                }
            }
            TimeSpan spendTime = DateTime.Now.Subtract(startTime);

            // The result is an error termination if the last error recorded is not ok, and
            // mResultEnd is the timestamp of the last frame read.
            mInfo.mResultIsErrorTerminate = (mInfo.mLastError != RecDllWrapper.DLL_ERR.ok);
            mInfo.mResultBegin = beginTime;
            mInfo.mResultEnd = timestamp;
            mInfo.mResultConvertedNum = convertedNum;
            mInfo.mResultOutDir = outAviDir;
            mInfo.mResultDuration = spendTime;

            // The state is set to complete before the done delegate runs, so the callback and any
            // getInfo call already see complete.
            this.setState(Info.SysState.complete);
            if (mOnConvertDone != null)
            {
                mOnConvertDone();
            }
        }
        /// <summary>
        /// Clears the loop flag and waits up to five seconds. It returns false when the worker
        /// ended within that time, and true when there is no thread or it is still running.
        /// </summary>
        private bool stopAndWaitProcessThread()
        {
            if (mProcessThread != null)
            {
                mProcessAlive = false;
                if (mProcessThread.Join(5000))
                {
                    return false;
                }
            }
            return true;
        }
        private void setLastError(int lastError)
        {
            mInfo.mLastError = lastError;
        }
        /// <summary>
        /// Overlay used for stretched frames. It draws the time bottom-right and the name
        /// bottom-left on gray backgrounds, without event labels, then copies the bitmap's pixels
        /// into imgBuf. With w = 1024 and a 200-pixel-wide time string, the time label starts at x
        /// = 1024 - 20 - 200 = 804.
        /// </summary>
        private void drawImgInfo(Bitmap bmp, byte[] imgBuf, int w, int h, String name, DateTime time, Graphics g, Rectangle rect)
        {
            g.DrawImage(bmp, 0, 0);
            Font bigfont = kOsdFont;
            if (w <= 388)
            {
                bigfont = kOsdFontSmall;
            }
            SizeF drawtime = g.MeasureString(EnvironmentManager.ConvertDateTimeToSDKDateTimeString(time), bigfont);
            SizeF drawname = g.MeasureString(name, bigfont);
            float tw = w - kOsdTimeRPos - drawtime.Width;
            float th = h - kOsdTimeBPos - drawtime.Height;
            RectangleF rectTime = new RectangleF(tw, th, drawtime.Width, drawtime.Height);
            float nw = kOsdNameLPos;
            float nh = h - kOsdNameBPos - drawname.Height;
            RectangleF rectName = new RectangleF(nw, nh, drawname.Width, drawname.Height);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.FillRectangle(kSemiTransBrush, rectTime);
            g.DrawString(EnvironmentManager.ConvertDateTimeToSDKDateTimeString(time), bigfont, Brushes.Black, rectTime);
            g.FillRectangle(kSemiTransBrush, rectName);
            g.DrawString(name, bigfont, Brushes.Black, rectName);
            g.Flush();
            imageToByteArray(bmp, imgBuf, rect);
        }
        /// <summary>
        /// Loads imgBuf into bmp, draws the time and name labels, then stacks event labels down the
        /// top-right corner before copying the pixels back into imgBuf. It returns true in every
        /// case.
        /// </summary>
        private bool drawImgInfo(byte[] imgBuf, int w, int h, String name, DateTime time, int camNum, uint alarmEvents, uint triggeredAlarmEvents, uint alarmTamperEvents, uint triggeredAlarmTamperEvents, uint motionEvents, uint triggeredMotionEvents, uint videoLossEvents, uint triggeredVideoLossEvents, uint otherRemarks, Graphics g, Bitmap bmp, Rectangle rect)
        {
            byteArrayToImage(imgBuf, w, h, bmp, rect);
            g.DrawImage(bmp, 0, 0);
            Font bigfont = kOsdFont;
            if (w <= 388)
            {
                bigfont = kOsdFontSmall;
            }
            SizeF drawtime = g.MeasureString(EnvironmentManager.ConvertDateTimeToSDKDateTimeString(time), bigfont);
            SizeF drawname = g.MeasureString(name, bigfont);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;


            float tw = w - kOsdTimeRPos - drawtime.Width;
            float th = h - kOsdTimeBPos - drawtime.Height;
            RectangleF rectTime = new RectangleF(tw, th, drawtime.Width, drawtime.Height);
            g.FillRectangle(kSemiTransBrush, rectTime);
            g.DrawString(EnvironmentManager.ConvertDateTimeToSDKDateTimeString(time), bigfont, Brushes.Black, rectTime);

            float nw = kOsdNameLPos;
            float nh = h - kOsdNameBPos - drawname.Height;
            RectangleF rectName = new RectangleF(nw, nh, drawname.Width, drawname.Height);
            g.FillRectangle(kSemiTransBrush, rectName);
            g.DrawString(name, bigfont, Brushes.Black, rectName);

            float deltaH = 0.0f;
            string text = "";
            SizeF drawText = g.MeasureString(text, bigfont);
            float textW = 0.0f;
            float textH = 0.0f;
            float deltaW = 0.0f;
            // deltaW is both the 20-pixel margin from the right and top edges and the gap between
            // stacked labels. With labels 29 pixels high, Alarm sits at y 20, Motion at 69 and
            // Video Loss at 118.
            deltaW = 20.0f;
            // Alarm shows when any alarm or tamper value is non-zero, for any channel. It is red
            // when a non-triggered alarm or tamper value is set, and lime when only triggered
            // values are.
            if (alarmEvents != 0 || triggeredAlarmEvents != 0 || alarmTamperEvents != 0 || triggeredAlarmTamperEvents != 0)
            {
                text = "Alarm";
                drawText = g.MeasureString(text, bigfont);
                textW = w - deltaW - drawText.Width;
                textH = deltaW + deltaH;
                RectangleF t1 = new RectangleF(textW, textH, drawText.Width, drawText.Height);
                g.FillRectangle(kSemiTransBrush, t1);
                if (alarmEvents != 0 || alarmTamperEvents != 0)
                    g.DrawString(text, bigfont, Brushes.Red, t1);
                else
                    g.DrawString(text, bigfont, Brushes.Lime, t1);
                deltaH += deltaW + drawText.Height;
            }
            // Motion and Video Loss check only this camera's bit. Each is lime when the triggered
            // bit is set and red otherwise.
            if (motionEvents != 0 && (motionEvents & (1 << camNum)) > 0 || triggeredMotionEvents != 0 && (triggeredMotionEvents & (1 << camNum)) > 0)
            {
                text = "Motion";
                drawText = g.MeasureString(text, bigfont);
                textW = w - deltaW - drawText.Width;
                textH = deltaW + deltaH;
                RectangleF t2 = new RectangleF(textW, textH, drawText.Width, drawText.Height);
                g.FillRectangle(kSemiTransBrush, t2);
                if (triggeredMotionEvents != 0 && (triggeredMotionEvents & (1 << camNum)) > 0)
                    g.DrawString(text, bigfont, Brushes.Lime, t2);
                else
                    g.DrawString(text, bigfont, Brushes.Red, t2);

                deltaH += deltaW + drawText.Height;
            }
            if (videoLossEvents != 0 && (videoLossEvents & (1 << camNum)) > 0 || triggeredVideoLossEvents != 0 && (triggeredVideoLossEvents & (1 << camNum)) > 0)
            {
                text = "Video Loss";
                drawText = g.MeasureString(text, bigfont);
                textW = w - deltaW - drawText.Width;
                textH = deltaW + deltaH;
                RectangleF t3 = new RectangleF(textW, textH, drawText.Width, drawText.Height);
                g.FillRectangle(kSemiTransBrush, t3);
                if (triggeredVideoLossEvents != 0 && (triggeredVideoLossEvents & (1 << camNum)) > 0)
                    g.DrawString(text, bigfont, Brushes.Lime, t3);
                else
                    g.DrawString(text, bigfont, Brushes.Red, t3);

                deltaH += deltaW + drawText.Height;
            }
            g.Flush();
            imageToByteArray(bmp, imgBuf, rect);
            return true;
        }
        /// <summary>
        /// Locks rect as 24-bit RGB and copies Width*Height*3 bytes from Scan0 as one block into
        /// dstBuf. Any exception is swallowed, leaving dstBuf as it was or partly written.
        /// </summary>
        public static void imageToByteArray(Bitmap srcBmp, byte[] dstBuf, Rectangle rect)
        {
            try
            {
                if (srcBmp != null)
                {
                    int w = srcBmp.Width;
                    int h = srcBmp.Height;
                    BitmapData data = srcBmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    try
                    {
                        Marshal.Copy(data.Scan0, dstBuf, 0, w * h * 3);
                    }
                    finally
                    {
                        srcBmp.UnlockBits(data);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Copies w*h*3 bytes from byteArray into img's locked rect and returns the same bitmap. It
        /// returns null when byteArray is null or the copy throws, and writes the exception message
        /// to the console in that case.
        /// </summary>
        public static Bitmap byteArrayToImage(byte[] byteArray, int w, int h, Bitmap img, Rectangle rect)
        {
            try
            {

                if (byteArray != null)
                {
                    BitmapData data = img.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    try
                    {
                        Marshal.Copy(byteArray, 0, data.Scan0, w * h * 3);
                    }
                    finally
                    {
                        img.UnlockBits(data);
                    }
                    return img;
                }
                else
                {
                    return null;
                }
            }
            catch(Exception e)
            {

                Console.WriteLine("ex=" + e.Message);
                return null;
            }
        }
    }
}
