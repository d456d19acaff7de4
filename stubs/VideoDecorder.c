/*
 * Stand-in for the decoder lib\VideoDecorder.dll (VideoDecoder.SvcWrapper, codec 0), a native
 * Windows DLL that can't be had. Built as lib/VideoDecorder.so and reached through the dllmap in
 * App.config; the decoding is handed on to libavcodec and libswscale (h264_decode.c).
 */
#include <stdint.h>
#include "h264_decode.h"

#define IMG_MODE_BGR 0

void *SvcNew(void)
{
    return h264_decoder_new();
}

void SvcDelete(void *handle)
{
    h264_decoder_delete(handle);
}

/* The size the recorder reports; the decoder takes the real one from the stream. */
int SvcSetSize(void *handle, int w, int h)
{
    return handle ? 1 : 0;
}

int SvcDecode(void *handle, const uint8_t *comp_data, int comp_data_len)
{
    int w, h;
    return h264_decoder_decode(handle, comp_data, comp_data_len, &w, &h);
}

/* Mode 0 only: 24-bit BGR, top row first. 1 with the picture's size when a new picture was made. */
int SvcMakeImageToBuffer(void *handle, int mode, uint8_t *out_img_buffer, int out_img_size, int *out_w, int *out_h)
{
    if (mode != IMG_MODE_BGR)
        return 0;
    return h264_decoder_to_bgr(handle, out_img_buffer, out_img_size, out_w, out_h) > 0 ? 1 : 0;
}
