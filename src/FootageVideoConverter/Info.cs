/*
 * Info holds the converter's shared status: a SysState stage, integer error codes with readable
 * messages in a static lookup table, the input and output settings, and fields describing a
 * finished run. The constructor calls clear(), which sets the stage, last error, directories, time
 * range, camera mask and size limit back to their defaults.
 */
using System;
using System.Collections.Generic;

namespace FootageVideoConverter
{
    public class Info {
        public enum SysState
        {
            idle = 0,
            inputReady = 1,
            previewing = 2,
            converting = 3,
            complete = 4,
        }

        /// <summary>
        /// Success is 1, not 0, so a zero test cannot detect success; 0 means end of footage and
        /// every negative code names a failure.
        /// </summary>
        public const int kLastErrorOK = 1;
        public const int kLastErrorEndOfFootage = 0;
        public const int kLastErrorUnknownResolution = -1;
        public const int kLastErrorDecodeError = -2;
        public const int kLastErrorMakeImageError = -3;
        public const int kLastErrorFootageNotFound = -4;
        /// <summary>
        /// This code sits outside the -1 to -12 run of the other codes.
        /// </summary>
        public const int kLastErrorRecSDKGetFrameError = -1006;
        public const int kLastErrorCompressionNotSupported = -7;
        public const int kLastErrorSearchByTimeError = -8;
        public const int kLastErrorStartVideoExtractError = -9;
        public const int kLastErrorInputNotReady = -10;
        public const int kLastErrorPreviewNotReady = -11;
        public const int kLastErrorInvalidParam = -12;

        /// <summary>
        /// Every code declared above has an entry here, but reading with the indexer throws
        /// KeyNotFoundException for any other value, such as an unlisted sub-error code;
        /// TryGetValue returns false instead.
        /// </summary>
        public static Dictionary<int, string> kLastError2Msg = new Dictionary<int, string>()
        {
            { Info.kLastErrorOK, "No error." },
            { Info.kLastErrorEndOfFootage, "End of footage." },
            { Info.kLastErrorUnknownResolution, "Unknown resolution." },
            { Info.kLastErrorDecodeError, "Decode error." },
            { Info.kLastErrorMakeImageError, "Make image error." },
            { Info.kLastErrorFootageNotFound, "Footage not found." },
            { Info.kLastErrorRecSDKGetFrameError, "Get video frame error." },
            { Info.kLastErrorCompressionNotSupported, "Compression not supported."},
            { Info.kLastErrorSearchByTimeError, "Search by time error."},
            { Info.kLastErrorStartVideoExtractError, "Start video extract error."},
            { Info.kLastErrorInputNotReady, "Input / output directory not ready."},
            { Info.kLastErrorPreviewNotReady, "Preview failed."},
            { Info.kLastErrorInvalidParam, "Invalid parameter."}
        };

        public SysState mState;
        public string mInDir;
        public string mOutDir;
        public int mLastError;
        public int mLastSubErrorCode;
        public DateTime mBeginTime;
        public DateTime mEndTime;
        /// <summary>
        /// clear() sets this to 1, so only the lowest bit is set by default.
        /// </summary>
        public uint mCamMask;
        public int mMaxFileSizeInMB;

        /// <summary>
        /// clear() does not reset these result fields, so they keep the previous run's values until
        /// they are assigned again.
        /// </summary>
        public bool mResultIsUserTerminate;
        public bool mResultIsErrorTerminate;
        public TimeSpan mResultDuration;
        public DateTime mResultBegin;
        public DateTime mResultEnd;
        public int mResultConvertedNum;
        public string mResultOutDir;

        public Info()
        {
            clear();
        }

        public void clear()
        {
            mState = SysState.idle;
            mLastError = Info.kLastErrorOK;
            mInDir = "";
            mOutDir = "";

            mBeginTime = DateTime.MinValue;
            mEndTime = DateTime.MinValue;
            mCamMask = 1;
            mMaxFileSizeInMB = 1000;
        }
    }
}
