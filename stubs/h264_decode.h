/*
 * Part of the decoder stand-ins (VideoDecorder.c, GarraRex_Decoder_Dll.c): one H.264 decoder,
 * handed on to libavcodec, whose latest picture is turned into 24-bit BGR by libswscale.
 */
#ifndef H264_DECODE_H
#define H264_DECODE_H

#include <stdint.h>

typedef struct h264_decoder h264_decoder;

h264_decoder *h264_decoder_new(void);
void h264_decoder_delete(h264_decoder *dec);
/* 1 when the frame gave a new picture, 0 when it gave none, negative on a decode error. */
int h264_decoder_decode(h264_decoder *dec, const uint8_t *data, int size, int *width, int *height);
/* Writes the new picture as BGR rows, top row first, and returns its byte count; 0 when there is
 * no new picture or it does not fit. */
int h264_decoder_to_bgr(h264_decoder *dec, uint8_t *out, int out_size, int *width, int *height);
/* Picture size from the sequence parameter set in data; 1 when one was found. */
int h264_size_from_header(const uint8_t *data, int size, int *width, int *height);

#endif
