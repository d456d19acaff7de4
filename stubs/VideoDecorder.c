/*
 * Stand-in for the decoder \lib\VideoDecorder.dll (VideoDecoder.SvcWrapper, codec 0), a native
 * Windows DLL that can't be had. Built as lib/VideoDecorder.so and reached through the dllmap in
 * App.config; the decoding is handed on to libavcodec and libswscale (h264_decode.c).
 */
#include <stdint.h>
#include <stdlib.h>
#include "h264_decode.h"

#define IMG_MODE_BGR 0

typedef struct {
    h264_decoder *dec;
    int width, height;
} svc_t;

void *SvcNew(void)
{
    svc_t *svc = calloc(1, sizeof(svc_t));
    if (svc && !(svc->dec = h264_decoder_new())) {
        free(svc);
        svc = NULL;
    }
    return svc;
}

void SvcDelete(void *handle)
{
    svc_t *svc = handle;
    if (!svc)
        return;
    h264_decoder_delete(svc->dec);
    free(svc);
}

/* The size the recorder reports; the decoder takes the real one from the stream. */
int SvcSetSize(void *handle, int w, int h)
{
    svc_t *svc = handle;
    if (!svc)
        return 0;
    svc->width = w;
    svc->height = h;
    return 1;
}

int SvcDecode(void *handle, const uint8_t *comp_data, int comp_data_len)
{
    svc_t *svc = handle;
    int w, h;
    if (!svc)
        return -1;
    return h264_decoder_decode(svc->dec, comp_data, comp_data_len, &w, &h);
}

/* Mode 0 only: 24-bit BGR, top row first. 1 with the picture's size when a new picture was made. */
int SvcMakeImageToBuffer(void *handle, int mode, uint8_t *out_img_buffer, int out_img_size, int *out_w, int *out_h)
{
    svc_t *svc = handle;
    if (!svc || mode != IMG_MODE_BGR)
        return 0;
    return h264_decoder_to_bgr(svc->dec, out_img_buffer, out_img_size, out_w, out_h) > 0 ? 1 : 0;
}
