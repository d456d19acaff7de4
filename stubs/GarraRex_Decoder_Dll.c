/*
 * Stand-in for the decoder lib\GarraRex_Decoder_Dll.dll (GarraRexDecoderVideoDll, codecs 2 and 4),
 * a native Windows DLL that can't be had. Built as lib/GarraRex_Decoder_Dll.so and reached through
 * the dllmap in App.config; the decoding is handed on to libavcodec and libswscale (h264_decode.c).
 * Only the video entry points that ConverterEngine reaches are here.
 */
#include <stdint.h>
#include <stdlib.h>
#include "h264_decode.h"

#define IMG_FORMAT_BGR24 3

int64_t newVideoDecoderControlInstance(int idx)
{
    return (int64_t)(intptr_t)h264_decoder_new();
}

void delVideoDecoderControlInstance(int64_t handle)
{
    h264_decoder_delete((h264_decoder *)(intptr_t)handle);
}

/* > 0 with the picture's size in raw_w and raw_h when the frame gave a picture. */
int decodeVideo(int64_t handle, int frame_type, int *raw_w, int *raw_h, int win_w, int win_h,
    uint8_t compression_type, uint8_t codec, uint8_t cam_type, int64_t in_buff_ptr, int in_buff_size)
{
    return h264_decoder_decode((h264_decoder *)(intptr_t)handle, (const uint8_t *)(intptr_t)in_buff_ptr,
        in_buff_size, raw_w, raw_h);
}

/* Format 3 only: 24-bit BGR, top row first. 1 with the size and byte count. */
int getVideo(int64_t handle, int *w, int *h, int64_t img_buffer_ptr, int in_img_buffer_len,
    int *out_img_buffer_len, int is_need_to_quad_decode, int dest_img_format)
{
    if (dest_img_format != IMG_FORMAT_BGR24)
        return 0;
    int bytes = h264_decoder_to_bgr((h264_decoder *)(intptr_t)handle, (uint8_t *)(intptr_t)img_buffer_ptr,
        in_img_buffer_len, w, h);
    if (bytes <= 0)
        return 0;
    *out_img_buffer_len = bytes;
    return 1;
}

int getDecodedResolutionFromHeader(int64_t in_buf_ptr, int in_buf_len, int codec, int *raw_w, int *raw_h)
{
    return h264_size_from_header((const uint8_t *)(intptr_t)in_buf_ptr, in_buf_len, raw_w, raw_h);
}
