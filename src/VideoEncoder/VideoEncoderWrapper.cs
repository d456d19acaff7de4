using System;
using System.Runtime.InteropServices;

namespace VideoEncoder
{
    /// <summary>
    /// Owns one native encoder handle created in the constructor. There is no Dispose, so the
    /// handle is released only when the finalizer runs; close() ends the file written since init.
    /// As in SvcWrapper, the calls pass a HandleRef so the wrapper is not finalized during one.
    /// </summary>
    class VideoEncoderWrapper
    {
        public const String kDllName = "lib\\VideoEncoder.dll";

        [DllImport(VideoEncoderWrapper.kDllName, EntryPoint = "EncNew")]
        static extern IntPtr EncNew();

        [DllImport(VideoEncoderWrapper.kDllName, EntryPoint = "EncDelete")]
        static extern void EncDelete(IntPtr handle);

        [DllImport(VideoEncoderWrapper.kDllName, EntryPoint = "EncInit")]
        static extern int EncInit(HandleRef handle, string path, int w, int h, int fps, int bitrate, int gop, int isDirectWrite, int format);

        [DllImport(VideoEncoderWrapper.kDllName, EntryPoint = "EncWriteVideoFrame")]
        static extern int EncWriteVideoFrame(HandleRef handle, byte[] buffer, int length, int format, int w, int h);

        [DllImport(VideoEncoderWrapper.kDllName, EntryPoint = "EncClose")]
        static extern int EncClose(HandleRef handle);

        private IntPtr mHandle = (IntPtr)0;

        public VideoEncoderWrapper()
        {
            mHandle = EncNew();
        }

        ~VideoEncoderWrapper()
        {
            if (mHandle != (IntPtr)0)
            {
                EncDelete(mHandle);
                mHandle = (IntPtr)0;
            }
        }

        /// <summary>
        /// format is a ConverterEngine.VideoFormat value: the file is written as AVI or MP4.
        /// </summary>
        public int init(string path, int w, int h, int fps, int bitrate, int gop, bool isDirectWrite, int format)
        {
            return EncInit(new HandleRef(this, mHandle), path, w, h, fps, bitrate, gop, isDirectWrite ? 1 : 0, format);
        }

        public int writeVideoFrame(byte[] buffer, int length, int format, int w, int h)
        {
            return EncWriteVideoFrame(new HandleRef(this, mHandle), buffer, length, format, w, h);
        }

        /// <summary>
        /// Closing an encoder that was never initialised does nothing.
        /// </summary>
        public int close()
        {
            return EncClose(new HandleRef(this, mHandle));
        }
    }
}
