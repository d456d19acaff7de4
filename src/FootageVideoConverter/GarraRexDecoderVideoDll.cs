/*
 * Wraps one native video decoder instance from the same library, holding its handle from
 * construction until Dispose or the finalizer deletes it. DecodeVideo passes a compressed buffer
 * by address and lets the native code write rawW and rawH, and GetVideo fills a caller image
 * buffer and reports the length used. Format conversion and header resolution lookup are static,
 * so they need no instance.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace FootageVideoConverter
{
    class GarraRexDecoderVideoDll
    {
        const String kDllName = "lib\\GarraRex_Decoder_Dll.dll";
        /// <summary>
        /// Native instance handle, where zero means no instance is held; Dispose checks this before
        /// deleting.
        /// </summary>
        long mHandle;

        [DllImportAttribute(kDllName, EntryPoint = "getVersion")]
        static extern string getVersion();

        [DllImportAttribute(kDllName, EntryPoint = "newVideoDecoderControlInstance")]
        static extern long newVideoDecoderControlInstance(int idx);

        [DllImportAttribute(kDllName, EntryPoint = "delVideoDecoderControlInstance")]
        static extern void delVideoDecoderControlInstance(long handle);

        [DllImportAttribute(kDllName, EntryPoint = "decodeVideo")]
        static extern int decodeVideo(long handle
        , int frameType
        , ref int rawW
        , ref int rawH
        , int winW
        , int winH
        , Byte compressionType
        , Byte codec
        , Byte camType
        , Int64 inBuffPtr
        , int inBuffSize);

        [DllImportAttribute(kDllName, EntryPoint = "getVideo")]
        static extern int getVideo(long handle
        , ref int w
        , ref int h
        , Int64 imgBufferPtr
        , int inImgBufferLen
        , ref int outImgBufferLen
        , int isNeedToQuadDecode
        , int destImgFormat);

        /// <summary>
        /// Public and static, so callers can convert between image formats without creating a
        /// decoder.
        /// </summary>
        [DllImportAttribute(kDllName, EntryPoint = "convertImgFormat")]
        public static extern int convertImgFormat(
        Int64 inImgBufPtr
        , Int64 outImgBufPtr
        , int srcImgFormat
        , int destImgFormat
        , int rawW
        , int rawH
        , int destW
        , int destH);

        [DllImportAttribute(kDllName, EntryPoint = "getDecodedResolutionFromHeader")]
        public static extern int getDecodedResolutionFromHeader(Int64 inBufPtr
        , int inBufLen
        , int codec
        , ref int rawW
        , ref int rawH);

        public GarraRexDecoderVideoDll(int idx)
        {
            mHandle = newVideoDecoderControlInstance(idx);
        }

        ~GarraRexDecoderVideoDll()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (mHandle != 0)
            {
                delVideoDecoderControlInstance(mHandle);
                // Zeroing the handle means a finalizer run after an explicit Dispose skips a
                // second delete.
                mHandle = 0;
            }
        }

        public string GetVersion()
        {
            return getVersion();
        }

        public int DecodeVideo(int frameType
        , ref int rawW
        , ref int rawH
        , int winW
        , int winH
        , Byte compressionType
        , Byte codec
        , Byte camType
        , Int64 inBuffPtr
        , int inBuffSize)
        {
            // rawW and rawH are passed by reference so the native decoder can overwrite them with
            // the frame's dimensions.
            return decodeVideo(mHandle, frameType, ref rawW, ref rawH, winW, winH, compressionType, codec, camType, inBuffPtr, inBuffSize);
        }

        public int GetVideo(Int64 imgBufferPtr
        , ref int w
        , ref int h
        , int inImgBufferLen
        , ref int outImgBufferLen
        , bool isNeedToQuadDecode
        , int destImgFormat)
        {
            // The native parameter is an int, so the flag is sent as 1 or 0; w, h and
            // outImgBufferLen come back through their references.
            return getVideo(mHandle, ref w, ref h, imgBufferPtr, inImgBufferLen, ref outImgBufferLen, isNeedToQuadDecode ? 1 : 0, destImgFormat);
        }

        public int GetDecodedResolutionFromHeader(Int64 inBufPtr
      , int inBufLen
      , int codec
      , ref int rawW
      , ref int rawH)
        {
            // This wrapper forwards to a static import and never uses mHandle, so it gives the
            // same result on any instance.
            return getDecodedResolutionFromHeader(inBufPtr, inBufLen, codec, ref rawW, ref rawH);
        }
    }
}
