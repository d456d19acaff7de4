/*
 * Stand-in for the recording library lib\REC_SDK_Footage.dll (REC_DLL.RecDllWrapper), a native
 * Windows DLL that can't be had. Built as lib/REC_SDK_Footage.so and reached through the dllmap
 * in App.config. Only the entry points that ConverterEngine reaches are here.
 *
 * It reads footage in this layout:
 *   <footage>/Central/SITE.DAT   text, one key=value a line: site=<name>, optional
 *                                password=<password>, cam<N>=<camera name>,<codec> (N = 1..32)
 *   <footage>/CAM<NN>/<yyyyMMddHHmmss>.264   raw H.264 (Annex B), 25 frames a second,
 *                                starting at that local time
 * Demuxing is handed on to libavformat. Return codes are RecDllWrapper.DLL_ERR's values.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <libavformat/avformat.h>

#define MAX_CHANNEL 32
#define FRAME_MS 40
#define CAMERA_NAME_MAX 11

#define DLL_OK 1
#define DLL_END_OF_FILE 0
#define DLL_STATE_ERR (-10)
#define DLL_INVALID_PARAM (-12)

/* RecDllWrapper's mode tables: a frame's resolution is the index of its width and height. */
static const int kModeW[] = { 360, 720, 360, 720, 160, 256, 320, 640, 160, 320, 480, 640, 960, 1280,
    1600, 1920, 1280, 768, 704, 640, 720, 720, 704, 352, 352, 960, 960, 928, 2880, 2560, 2592, 3840,
    3840 };
static const int kModeH[] = { 240, 480, 288, 576, 120, 192, 240, 480, 90, 180, 270, 360, 540, 720,
    900, 1080, 960, 576, 480, 368, 288, 240, 576, 288, 240, 576, 480, 576, 1620, 1440, 1944, 2160,
    2160 };

typedef struct {
    int64_t time_ms;   /* local time as milliseconds since 1970, counted as if it were UTC */
    int64_t pos;
    int size;
    int key;
    int file;
    int width, height;
} frame_t;

typedef struct {
    char name[64];
    int codec;
    frame_t *frames;
    int count, capacity;
} camera_t;

typedef struct {
    int opened;
    char site[128];
    char **files;
    int file_count;
    camera_t cams[MAX_CHANNEL];
    uint32_t selected;
    int64_t end_ms;
    int cursor[MAX_CHANNEL];
    int playing;
} rec_t;

typedef struct {
    int valid;
    int channel;
    int index;
} av_info_t;

static void to_slashes(char *dst, const char *src, size_t size)
{
    snprintf(dst, size, "%s", src ? src : "");
    for (char *p = dst; *p; p++)
        if (*p == '\\')
            *p = '/';
    size_t len = strlen(dst);
    while (len > 1 && dst[len - 1] == '/')
        dst[--len] = '\0';
}

static void close_footage(rec_t *rec)
{
    for (int i = 0; i < MAX_CHANNEL; i++) {
        free(rec->cams[i].frames);
        memset(&rec->cams[i], 0, sizeof(camera_t));
    }
    for (int i = 0; i < rec->file_count; i++)
        free(rec->files[i]);
    free(rec->files);
    rec->files = NULL;
    rec->file_count = 0;
    rec->opened = 0;
    rec->site[0] = '\0';
    rec->selected = 0;
    rec->playing = 0;
}

/* "yyyyMMddHHmmss" at the start of a file name, as milliseconds. */
static int parse_file_time(const char *name, int64_t *ms)
{
    struct tm tm;
    memset(&tm, 0, sizeof(tm));
    if (strlen(name) < 14 || sscanf(name, "%4d%2d%2d%2d%2d%2d", &tm.tm_year, &tm.tm_mon, &tm.tm_mday,
            &tm.tm_hour, &tm.tm_min, &tm.tm_sec) != 6)
        return 0;
    tm.tm_year -= 1900;
    tm.tm_mon -= 1;
    *ms = (int64_t)timegm(&tm) * 1000;
    return 1;
}

/* "HH:mm:ss dd/MM/yyyy", as milliseconds. */
static int parse_sdk_time(const char *text, int64_t *ms)
{
    struct tm tm;
    memset(&tm, 0, sizeof(tm));
    if (!text || sscanf(text, "%d:%d:%d %d/%d/%d", &tm.tm_hour, &tm.tm_min, &tm.tm_sec, &tm.tm_mday,
            &tm.tm_mon, &tm.tm_year) != 6)
        return 0;
    tm.tm_year -= 1900;
    tm.tm_mon -= 1;
    *ms = (int64_t)timegm(&tm) * 1000;
    return 1;
}

static void format_sdk_time(int64_t ms, char *out, int size)
{
    time_t seconds = (time_t)(ms / 1000);
    struct tm tm;
    gmtime_r(&seconds, &tm);
    if (out && size > 0)
        strftime(out, size, "%H:%M:%S %d/%m/%Y", &tm);
}

static int add_frame(camera_t *cam, const frame_t *frame)
{
    if (cam->count == cam->capacity) {
        int capacity = cam->capacity ? cam->capacity * 2 : 1024;
        frame_t *frames = realloc(cam->frames, capacity * sizeof(frame_t));
        if (!frames)
            return 0;
        cam->frames = frames;
        cam->capacity = capacity;
    }
    cam->frames[cam->count++] = *frame;
    return 1;
}

static int compare_names(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Indexes one recording file: every packet becomes a frame 40 ms after the one before. */
static void index_file(rec_t *rec, camera_t *cam, const char *path, int64_t start_ms)
{
    AVFormatContext *fmt = NULL;
    if (avformat_open_input(&fmt, path, av_find_input_format("h264"), NULL) < 0)
        return;
    if (avformat_find_stream_info(fmt, NULL) < 0 || fmt->nb_streams < 1) {
        avformat_close_input(&fmt);
        return;
    }
    char **files = realloc(rec->files, (rec->file_count + 1) * sizeof(char *));
    if (!files) {
        avformat_close_input(&fmt);
        return;
    }
    rec->files = files;
    rec->files[rec->file_count] = strdup(path);
    frame_t frame;
    memset(&frame, 0, sizeof(frame));
    frame.file = rec->file_count++;
    frame.width = fmt->streams[0]->codecpar->width;
    frame.height = fmt->streams[0]->codecpar->height;
    AVPacket *pkt = av_packet_alloc();
    int n = 0;
    while (av_read_frame(fmt, pkt) >= 0) {
        frame.time_ms = start_ms + (int64_t)n * FRAME_MS;
        frame.pos = pkt->pos;
        frame.size = pkt->size;
        frame.key = (pkt->flags & AV_PKT_FLAG_KEY) ? 1 : 0;
        if (frame.pos >= 0 && add_frame(cam, &frame))
            n++;
        av_packet_unref(pkt);
    }
    av_packet_free(&pkt);
    avformat_close_input(&fmt);
}

static void index_camera(rec_t *rec, const char *footage, int channel)
{
    char dir_path[1200];
    snprintf(dir_path, sizeof(dir_path), "%s/CAM%02d", footage, channel + 1);
    DIR *dir = opendir(dir_path);
    if (!dir)
        return;
    char **names = NULL;
    int count = 0;
    struct dirent *entry;
    while ((entry = readdir(dir)) != NULL) {
        const char *dot = strrchr(entry->d_name, '.');
        int64_t ms;
        if (!dot || strcmp(dot, ".264") != 0 || !parse_file_time(entry->d_name, &ms))
            continue;
        char **more = realloc(names, (count + 1) * sizeof(char *));
        if (!more)
            break;
        names = more;
        names[count++] = strdup(entry->d_name);
    }
    closedir(dir);
    qsort(names, count, sizeof(char *), compare_names);
    for (int i = 0; i < count; i++) {
        char path[1500];
        int64_t start_ms;
        snprintf(path, sizeof(path), "%s/%s", dir_path, names[i]);
        parse_file_time(names[i], &start_ms);
        index_file(rec, &rec->cams[channel], path, start_ms);
        free(names[i]);
    }
    free(names);
}

static char *trim(char *text)
{
    while (*text == ' ' || *text == '\t')
        text++;
    size_t len = strlen(text);
    while (len > 0 && strchr(" \t\r\n", text[len - 1]))
        text[--len] = '\0';
    return text;
}

void *new_instance(const char *setting_path)
{
    return calloc(1, sizeof(rec_t));
}

void delete_instance(void *handle)
{
    if (!handle)
        return;
    close_footage(handle);
    free(handle);
}

char *get_version(void)
{
    return strdup("REC_SDK_Footage stand-in 1.0");
}

/* The folder the recorder records into: playback never reads it. */
int set_recording_path_name(void *handle, const char *path_name)
{
    return handle ? DLL_OK : DLL_INVALID_PARAM;
}

int remove_all_drive(void *handle)
{
    if (!handle)
        return DLL_INVALID_PARAM;
    close_footage(handle);
    return DLL_OK;
}

int set_playback_path_name_and_password(void *handle, const char *path_name, const char *serial_num,
    const char *password)
{
    rec_t *rec = handle;
    if (!rec)
        return DLL_INVALID_PARAM;
    close_footage(rec);
    char footage[1024], site_path[1100];
    to_slashes(footage, path_name, sizeof(footage));
    snprintf(site_path, sizeof(site_path), "%s/Central/SITE.DAT", footage);
    FILE *site = fopen(site_path, "r");
    if (!site)
        return DLL_INVALID_PARAM;
    char line[512];
    char *site_password = NULL;
    int codecs[MAX_CHANNEL];
    for (int i = 0; i < MAX_CHANNEL; i++)
        codecs[i] = -1;
    while (fgets(line, sizeof(line), site)) {
        char *eq = strchr(line, '=');
        if (!eq)
            continue;
        *eq = '\0';
        char *key = trim(line), *value = trim(eq + 1);
        int cam;
        if (strcmp(key, "site") == 0) {
            snprintf(rec->site, sizeof(rec->site), "%s", value);
        } else if (strcmp(key, "password") == 0) {
            free(site_password);
            site_password = strdup(value);
        } else if (sscanf(key, "cam%d", &cam) == 1 && cam >= 1 && cam <= MAX_CHANNEL) {
            char *comma = strrchr(value, ',');
            if (!comma)
                continue;
            *comma = '\0';
            snprintf(rec->cams[cam - 1].name, sizeof(rec->cams[cam - 1].name), "%s", trim(value));
            codecs[cam - 1] = atoi(comma + 1);
        }
    }
    fclose(site);
    int refused = site_password && strcmp(site_password, password ? password : "") != 0;
    free(site_password);
    if (refused)
        return DLL_INVALID_PARAM;
    for (int i = 0; i < MAX_CHANNEL; i++) {
        rec->cams[i].codec = codecs[i];
        if (codecs[i] >= 0)
            index_camera(rec, footage, i);
    }
    rec->opened = 1;
    return DLL_OK;
}

int request_recording_log_range(void *handle, const char *serial_num, char *out_start_time,
    int out_start_time_len, char *out_end_time, int out_end_time_len)
{
    rec_t *rec = handle;
    if (!rec || !rec->opened)
        return DLL_STATE_ERR;
    int found = 0;
    int64_t first = 0, last = 0;
    for (int i = 0; i < MAX_CHANNEL; i++) {
        camera_t *cam = &rec->cams[i];
        if (cam->count == 0)
            continue;
        if (!found || cam->frames[0].time_ms < first)
            first = cam->frames[0].time_ms;
        if (!found || cam->frames[cam->count - 1].time_ms > last)
            last = cam->frames[cam->count - 1].time_ms;
        found = 1;
    }
    if (!found)
        return DLL_INVALID_PARAM;
    format_sdk_time(first, out_start_time, out_start_time_len);
    format_sdk_time(last, out_end_time, out_end_time_len);
    return DLL_OK;
}

int play_by_time_with_no_speed_control(void *handle, const char *serial_num, const char *start_time,
    const char *end_time, uint32_t camera_mask)
{
    rec_t *rec = handle;
    int64_t start_ms, end_ms;
    if (!rec || !rec->opened)
        return DLL_STATE_ERR;
    rec->selected = 0;
    rec->playing = 0;
    if (!parse_sdk_time(start_time, &start_ms) || !parse_sdk_time(end_time, &end_ms))
        return DLL_INVALID_PARAM;
    for (int i = 0; i < MAX_CHANNEL; i++) {
        camera_t *cam = &rec->cams[i];
        if (!(camera_mask & (1u << i)))
            continue;
        int in_range = 0, cursor = 0;
        for (int n = 0; n < cam->count; n++) {
            int64_t t = cam->frames[n].time_ms;
            if (t >= start_ms && t < end_ms)
                in_range = 1;
            if (t <= start_ms && cam->frames[n].key)
                cursor = n;
        }
        if (in_range) {
            rec->selected |= 1u << i;
            rec->cursor[i] = cursor;
        }
    }
    rec->end_ms = end_ms;
    return rec->selected ? DLL_OK : DLL_INVALID_PARAM;
}

int start_playback(void *handle)
{
    rec_t *rec = handle;
    if (!rec || !rec->selected)
        return DLL_STATE_ERR;
    rec->playing = 1;
    return DLL_OK;
}

int stop_playback(void *handle)
{
    rec_t *rec = handle;
    if (!rec)
        return DLL_INVALID_PARAM;
    rec->playing = 0;
    return DLL_OK;
}

/* Playback is never paced here, so it already runs as fast as it can. */
int fast_forward(void *handle)
{
    return handle ? DLL_OK : DLL_INVALID_PARAM;
}

void *create_av_info(void)
{
    return calloc(1, sizeof(av_info_t));
}

void delete_av_info(void *av_info_handle)
{
    free(av_info_handle);
}

void *create_buffer(int size)
{
    return malloc(size > 0 ? (size_t)size : 1);
}

void delete_buffer(void *handle)
{
    free(handle);
}

/* The next frame in time order over the selected cameras. */
int get_fast_frame_info_32_ex(void *handle, void *av_info_handle, char *c_site_name, int size_of_site_name,
    char *c_camera_name, int *size_of_camera_name, uint16_t *camera_num, uint32_t *camera_mask,
    uint16_t *resolution, uint16_t *video_intra_flag, uint16_t *video_compression, uint16_t *year,
    uint16_t *month, uint16_t *day, uint16_t *hour, uint16_t *minute, uint16_t *second, uint16_t *msec,
    uint32_t *alarm_events, uint32_t *triggered_alarm_events, uint32_t *alarm_tamper_events,
    uint32_t *triggered_alarm_tamper_events, uint32_t *motion_events, uint32_t *triggered_motion_events,
    uint32_t *video_loss_events, uint32_t *triggered_video_loss_events, uint16_t *other_events,
    uint32_t *other_remarks, uint16_t *audio_num, uint16_t *audio_mask, uint16_t *audio_compression,
    uint16_t *cam_type, uint16_t *codec, int *av_size, uint16_t *stream_id, uint16_t *fish_eye_install_mode)
{
    rec_t *rec = handle;
    av_info_t *info = av_info_handle;
    if (!rec || !info)
        return DLL_INVALID_PARAM;
    info->valid = 0;
    if (!rec->playing)
        return DLL_END_OF_FILE;
    int channel = -1;
    for (int i = 0; i < MAX_CHANNEL; i++) {
        camera_t *cam = &rec->cams[i];
        if (!(rec->selected & (1u << i)) || rec->cursor[i] >= cam->count
            || cam->frames[rec->cursor[i]].time_ms >= rec->end_ms)
            continue;
        if (channel < 0 || cam->frames[rec->cursor[i]].time_ms
                < rec->cams[channel].frames[rec->cursor[channel]].time_ms)
            channel = i;
    }
    if (channel < 0)
        return DLL_END_OF_FILE;
    camera_t *cam = &rec->cams[channel];
    const frame_t *frame = &cam->frames[rec->cursor[channel]];
    info->valid = 1;
    info->channel = channel;
    info->index = rec->cursor[channel]++;

    if (c_site_name && size_of_site_name > 0)
        snprintf(c_site_name, size_of_site_name, "%s", rec->site);
    int name_len = (int)strlen(cam->name);
    if (name_len > CAMERA_NAME_MAX)
        name_len = CAMERA_NAME_MAX;
    if (c_camera_name)
        memcpy(c_camera_name, cam->name, name_len);
    *size_of_camera_name = name_len;
    *camera_num = (uint16_t)channel;
    *camera_mask = 1u << channel;
    *resolution = 0xFFFF;
    for (int i = 0; i < (int)(sizeof(kModeW) / sizeof(kModeW[0])); i++) {
        if (kModeW[i] == frame->width && kModeH[i] == frame->height) {
            *resolution = (uint16_t)i;
            break;
        }
    }
    *video_intra_flag = (uint16_t)frame->key;
    *video_compression = 0;
    time_t seconds = (time_t)(frame->time_ms / 1000);
    struct tm tm;
    gmtime_r(&seconds, &tm);
    *year = (uint16_t)(tm.tm_year + 1900);
    *month = (uint16_t)(tm.tm_mon + 1);
    *day = (uint16_t)tm.tm_mday;
    *hour = (uint16_t)tm.tm_hour;
    *minute = (uint16_t)tm.tm_min;
    *second = (uint16_t)tm.tm_sec;
    *msec = (uint16_t)(frame->time_ms % 1000);
    *alarm_events = *triggered_alarm_events = *alarm_tamper_events = *triggered_alarm_tamper_events = 0;
    *motion_events = *triggered_motion_events = *video_loss_events = *triggered_video_loss_events = 0;
    *other_events = 0;
    *other_remarks = 0;
    *audio_num = *audio_mask = *audio_compression = 0;
    *cam_type = 0;
    *codec = (uint16_t)cam->codec;
    *av_size = frame->size;
    *stream_id = 0;
    *fish_eye_install_mode = 0;
    return DLL_OK;
}

/* Copies the bytes of the frame that get_fast_frame_info_32_ex returned last. */
int get_fast_frame_by_char_pointer(void *handle, void *av_info_handle, int *av_size, void *out_buffer_handle)
{
    rec_t *rec = handle;
    av_info_t *info = av_info_handle;
    if (!rec || !info || !info->valid || !rec->opened || !out_buffer_handle)
        return DLL_INVALID_PARAM;
    const frame_t *frame = &rec->cams[info->channel].frames[info->index];
    if (*av_size < frame->size)
        return DLL_INVALID_PARAM;
    FILE *file = fopen(rec->files[frame->file], "rb");
    if (!file)
        return DLL_INVALID_PARAM;
    int read = fseeko(file, frame->pos, SEEK_SET) == 0
        && fread(out_buffer_handle, 1, frame->size, file) == (size_t)frame->size;
    fclose(file);
    if (!read)
        return DLL_INVALID_PARAM;
    *av_size = frame->size;
    return DLL_OK;
}
