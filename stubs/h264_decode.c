/*
 * Part of the decoder stand-ins: see h264_decode.h.
 */
#include <string.h>
#include <libavcodec/avcodec.h>
#include <libswscale/swscale.h>
#include "h264_decode.h"

struct h264_decoder {
    AVCodecContext *ctx;
    AVFrame *frame;     /* the latest picture */
    AVFrame *received;
    AVPacket *pkt;
    struct SwsContext *sws;
    int has_picture;
};

h264_decoder *h264_decoder_new(void)
{
    const AVCodec *codec = avcodec_find_decoder(AV_CODEC_ID_H264);
    h264_decoder *dec = calloc(1, sizeof(h264_decoder));
    if (!codec || !dec)
        goto fail;
    dec->ctx = avcodec_alloc_context3(codec);
    dec->frame = av_frame_alloc();
    dec->received = av_frame_alloc();
    dec->pkt = av_packet_alloc();
    if (!dec->ctx || !dec->frame || !dec->received || !dec->pkt)
        goto fail;
    /* One picture out for each frame in, as a recorder's decoder gives them. */
    dec->ctx->thread_count = 1;
    dec->ctx->flags |= AV_CODEC_FLAG_LOW_DELAY;
    if (avcodec_open2(dec->ctx, codec, NULL) < 0)
        goto fail;
    return dec;
fail:
    h264_decoder_delete(dec);
    return NULL;
}

void h264_decoder_delete(h264_decoder *dec)
{
    if (!dec)
        return;
    avcodec_free_context(&dec->ctx);
    av_frame_free(&dec->frame);
    av_frame_free(&dec->received);
    av_packet_free(&dec->pkt);
    sws_freeContext(dec->sws);
    free(dec);
}

int h264_decoder_decode(h264_decoder *dec, const uint8_t *data, int size, int *width, int *height)
{
    if (!dec || !data || size <= 0)
        return -1;
    if (av_new_packet(dec->pkt, size) < 0)
        return -1;
    memcpy(dec->pkt->data, data, size);
    int ret = avcodec_send_packet(dec->ctx, dec->pkt);
    av_packet_unref(dec->pkt);
    if (ret < 0)
        return -1;
    int got = 0;
    while (avcodec_receive_frame(dec->ctx, dec->received) == 0) {
        av_frame_unref(dec->frame);
        av_frame_move_ref(dec->frame, dec->received);
        got = 1;
    }
    if (got) {
        dec->has_picture = 1;
        *width = dec->frame->width;
        *height = dec->frame->height;
    }
    return got;
}

int h264_decoder_to_bgr(h264_decoder *dec, uint8_t *out, int out_size, int *width, int *height)
{
    if (!dec || !dec->has_picture || !out)
        return 0;
    int w = dec->frame->width, h = dec->frame->height;
    if (out_size < w * h * 3)
        return 0;
    dec->sws = sws_getCachedContext(dec->sws, w, h, dec->frame->format, w, h, AV_PIX_FMT_BGR24,
        SWS_BILINEAR, NULL, NULL, NULL);
    if (!dec->sws)
        return 0;
    uint8_t *dst[4] = { out, NULL, NULL, NULL };
    int dst_stride[4] = { w * 3, 0, 0, 0 };
    sws_scale(dec->sws, (const uint8_t *const *)dec->frame->data, dec->frame->linesize, 0, h, dst, dst_stride);
    dec->has_picture = 0;
    *width = w;
    *height = h;
    return w * h * 3;
}

/* 1 when data holds a sequence parameter set (NAL unit type 7) after a start code. */
static int has_sps(const uint8_t *data, int size)
{
    for (int i = 0; i + 3 < size; i++)
        if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1 && (data[i + 3] & 0x1F) == 7)
            return 1;
    return 0;
}

int h264_size_from_header(const uint8_t *data, int size, int *width, int *height)
{
    if (!data || !has_sps(data, size))
        return 0;
    const AVCodec *codec = avcodec_find_decoder(AV_CODEC_ID_H264);
    AVCodecParserContext *parser = av_parser_init(AV_CODEC_ID_H264);
    AVCodecContext *ctx = codec ? avcodec_alloc_context3(codec) : NULL;
    int found = 0;
    if (parser && ctx) {
        uint8_t *out;
        int out_size;
        av_parser_parse2(parser, ctx, &out, &out_size, data, size, AV_NOPTS_VALUE, AV_NOPTS_VALUE, 0);
        av_parser_parse2(parser, ctx, &out, &out_size, NULL, 0, AV_NOPTS_VALUE, AV_NOPTS_VALUE, 0);
        if (parser->width > 0 && parser->height > 0) {
            *width = parser->width;
            *height = parser->height;
            found = 1;
        }
    }
    av_parser_close(parser);
    avcodec_free_context(&ctx);
    return found;
}
