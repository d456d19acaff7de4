/*
 * Stand-in for the encoder lib\VideoEncoder.dll (VideoEncoder.VideoEncoderWrapper), a native
 * Windows DLL that can't be had. Built as lib/VideoEncoder.so and reached through the dllmap in
 * App.config. The encoding is handed on to Debian's ffmpeg: the frames are piped into an ffmpeg
 * process started without a shell, which writes the AVI (MPEG-4 Part 2) or MP4 (H.264) file.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define FFMPEG_PATH "/usr/bin/ffmpeg"
#define VIDEO_FORMAT_AVI 0          /* ConverterEngine.VideoFormat.avi */
#define IMG_FORMAT_BGR24 3          /* the only frame format that processPerform passes */

extern char **environ;

typedef struct {
    pid_t pid;
    int fd;
    int width, height;
} encoder_t;

void *EncNew(void)
{
    encoder_t *enc = calloc(1, sizeof(encoder_t));
    if (enc)
        enc->fd = -1;
    return enc;
}

/* Ends the file written since EncInit; an encoder that was never initialised does nothing. */
int EncClose(void *handle)
{
    encoder_t *enc = handle;
    if (!enc || enc->fd < 0)
        return 1;
    close(enc->fd);
    enc->fd = -1;
    int status = 0;
    while (waitpid(enc->pid, &status, 0) < 0 && errno == EINTR)
        ;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 1 : 0;
}

void EncDelete(void *handle)
{
    EncClose(handle);
    free(handle);
}

int EncInit(void *handle, const char *path, int w, int h, int fps, int bitrate, int gop, int is_direct_write, int format)
{
    encoder_t *enc = handle;
    if (!enc || !path || w <= 0 || h <= 0 || fps <= 0 || enc->fd >= 0)
        return 0;
    char out_path[4096];
    snprintf(out_path, sizeof(out_path), "%s", path);
    for (char *p = out_path; *p; p++)
        if (*p == '\\')
            *p = '/';
    /* The file exists from here on, as ConverterEngine checks its size. */
    FILE *file = fopen(out_path, "wb");
    if (!file)
        return 0;
    fclose(file);

    char size[32], rate[16], bits[16], gop_size[16];
    snprintf(size, sizeof(size), "%dx%d", w, h);
    snprintf(rate, sizeof(rate), "%d", fps);
    snprintf(bits, sizeof(bits), "%d", bitrate);
    snprintf(gop_size, sizeof(gop_size), "%d", gop);
    int avi = (format == VIDEO_FORMAT_AVI);
    char *argv[] = { "ffmpeg", "-loglevel", "error", "-nostdin", "-y", "-f", "rawvideo", "-pix_fmt", "bgr24",
        "-s", size, "-r", rate, "-i", "pipe:0", "-c:v", avi ? "mpeg4" : "libx264", "-pix_fmt", "yuv420p",
        "-b:v", bits, "-g", gop_size, "-f", avi ? "avi" : "mp4", out_path, NULL };

    int fds[2];
    if (pipe2(fds, O_CLOEXEC) < 0)
        return 0;
    posix_spawn_file_actions_t actions;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_adddup2(&actions, fds[0], 0);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", O_WRONLY, 0);
    int ret = posix_spawn(&enc->pid, FFMPEG_PATH, &actions, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&actions);
    close(fds[0]);
    if (ret != 0) {
        close(fds[1]);
        return 0;
    }
    enc->fd = fds[1];
    enc->width = w;
    enc->height = h;
    return 1;
}

/* One 24-bit BGR frame, top row first, at the size given to EncInit. */
int EncWriteVideoFrame(void *handle, const uint8_t *buffer, int length, int format, int w, int h)
{
    encoder_t *enc = handle;
    if (!enc || enc->fd < 0 || !buffer || format != IMG_FORMAT_BGR24 || w != enc->width || h != enc->height)
        return 0;
    size_t total = (size_t)w * h * 3;
    if ((size_t)length < total)
        return 0;
    size_t done = 0;
    while (done < total) {
        ssize_t n = write(enc->fd, buffer + done, total - done);
        if (n < 0 && errno == EINTR)
            continue;
        if (n <= 0)
            return 0;
        done += (size_t)n;
    }
    return 1;
}
