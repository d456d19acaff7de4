/*
 * Wraps one native audio decoder instance from the GarraRex decoder library. The constructor
 * stores the instance handle, the PCM methods forward it with caller-supplied arguments, and
 * Dispose or the finalizer deletes it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace FootageVideoConverter
{
    class GarraRexDecoderAudioDll
    {
        const String kDllName = "lib\\GarraRex_Decoder_Dll.dll";
        /// <summary>
        /// Native instance handle, where zero means none is held, so the instance is deleted at
        /// most once.
        /// </summary>
        long mHandle;

        [DllImportAttribute(kDllName, EntryPoint = "getVersion")]
        public static extern string getVersion();

        [DllImportAttribute(kDllName, EntryPoint = "newAudioDecoderControlInstance")]
        static extern long newAudioDecoderControlInstance(int idx);

        [DllImportAttribute(kDllName, EntryPoint = "delAudioDecoderControlInstance")]
        static extern void delAudioDecoderControlInstance(long handle);

        [DllImportAttribute(kDllName, EntryPoint = "pcmSetDecodeRate")]
        static extern void pcmSetDecodeRate(long handle, int rate);

        [DllImportAttribute(kDllName, EntryPoint = "pcmDecodeAudio")]
        static extern int pcmDecodeAudio(long handle, Int64 inBufferPtr, int inBufferLen, Int64 outBufferPtr);

        public GarraRexDecoderAudioDll(int idx)
        {
            mHandle = newAudioDecoderControlInstance(idx);
        }

        ~GarraRexDecoderAudioDll()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (mHandle != 0)
            {
                delAudioDecoderControlInstance(mHandle);
                mHandle = 0;
            }
        }

        public void PcmSetDecodeRate(int rate)
        {
            pcmSetDecodeRate(mHandle, rate);
        }

        /// <summary>
        /// Buffers go over as raw 64-bit addresses, so managed memory behind them must stay pinned
        /// for the call; the native result is returned unchanged.
        /// </summary>
        public int PcmDecodeAudio(Int64 inBufferPtr, int inBufferLen, Int64 outBufferPtr)
        {
            return pcmDecodeAudio(mHandle, inBufferPtr, inBufferLen, outBufferPtr);
        }
    }
}
