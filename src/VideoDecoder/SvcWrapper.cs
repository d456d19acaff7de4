/*
 * Wraps one native video decoder instance behind a pointer handle. The constructor creates the
 * instance with SvcNew, and the finalizer frees it with SvcDelete. Every public method forwards
 * its arguments, along with a HandleRef to the handle, to a native export of the same name, and
 * returns that export's integer result unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace VideoDecoder
{
    class SvcWrapper
    {
        /// <summary>
        /// A relative path given to DllImport. Every extern below loads its entry point from this
        /// library.
        /// </summary>
        public const String kDllName = "lib\\VideoDecorder.dll";

        /// <summary>
        /// Values passed as the mode argument of the two makeImage calls.
        /// </summary>
        public const int kImgModeBGR = 0;                                       // std. bitmap 3 plain
        public const int kImgModeBGRA = 1;                                      // std. bitmap 4 plain
        public const int kImgModeYUY2 = 2;                                      // YUY2

        [DllImport(SvcWrapper.kDllName, EntryPoint = "SvcNew")]
        static extern IntPtr SvcNew();

        [DllImport(SvcWrapper.kDllName, EntryPoint = "SvcDelete")]
        static extern void SvcDelete(IntPtr handle);

        [DllImport(SvcWrapper.kDllName, EntryPoint = "SvcReset")]
        static extern int SvcReset(HandleRef handle);

        [DllImport(SvcWrapper.kDllName, EntryPoint = "SvcSetSize")]
        static extern int SvcSetSize(HandleRef handle, int w, int h);

        [DllImport(SvcWrapper.kDllName, EntryPoint = "SvcDecode")]
        static extern int SvcDecode(HandleRef handle, IntPtr compDataHandle, int compDataLen);

        [DllImport(SvcWrapper.kDllName, EntryPoint = "SvcMakeImageToBuffer")]
        static extern int SvcMakeImageToBuffer(HandleRef handle, int mode, byte[] outImgBuffer, int outImgSize, ref int outW, ref int outH);

        [DllImport(SvcWrapper.kDllName, EntryPoint = "SvcMakeImageToHandle")]
        static extern int SvcMakeImageToHandle(HandleRef handle, int mode, Int64 outImgHandle, int outImgSize, ref int outW, ref int outH);

        /// <summary>
        /// Zero means no native instance. It is set once in the constructor and cleared after
        /// deletion.
        /// </summary>
        private IntPtr mHandle = (IntPtr)0;

        public SvcWrapper()
        {
            mHandle = SvcNew();
        }

        /// <summary>
        /// Runs on the finalizer thread. Zeroing the handle after SvcDelete means that a second
        /// pass through this method does not delete the same handle again.
        /// </summary>
        ~SvcWrapper()
        {
            if ( mHandle != (IntPtr)0 )
            {
                SvcDelete(mHandle);
                mHandle = (IntPtr)0;
            }
        }

        /// <summary>
        /// These calls pass mHandle without checking it, even when it is zero. The HandleRef keeps
        /// this wrapper, and so its handle, from being finalized while a call runs.
        /// </summary>
        public int reset()
        {
            return SvcReset(new HandleRef(this, mHandle));
        }

        public int setSize(int w, int h)
        {
            return SvcSetSize(new HandleRef(this, mHandle), w, h);
        }

        public int decode(IntPtr compDataHandle, int compDataLen)
        {
            return SvcDecode(new HandleRef(this, mHandle), compDataHandle, compDataLen);
        }

        /// <summary>
        /// The byte array is marshalled to the native call, and outImgSize is passed alongside it
        /// as its size. Because outW and outH are passed by reference, the native side can write
        /// back to them.
        /// </summary>
        public int makeImageToBuffer( int imgMode, byte[] outImgBuffer, int outImgSize, ref int outW, ref int outH )
        {
            return SvcMakeImageToBuffer(new HandleRef(this, mHandle), imgMode, outImgBuffer, outImgSize, ref outW, ref outH);
        }

        /// <summary>
        /// The destination is passed as a 64-bit address rather than a managed array, so that
        /// memory is not kept alive or pinned by this call.
        /// </summary>
        public int makeImageToHandle(int imgMode, Int64 outImgHandle, int outImgSize, ref int outW, ref int outH)
        {
            return SvcMakeImageToHandle(new HandleRef(this, mHandle), imgMode, outImgHandle, outImgSize, ref outW, ref outH);
        }
    }
}
