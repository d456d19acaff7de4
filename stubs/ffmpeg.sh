#!/bin/sh
# Stand-in for lib\ffmpeg.exe, which ConverterEngine starts to remux the direct-write .H264 files:
# installed as lib/ffmpeg.exe, it turns the backslashes of the Windows paths in its arguments into
# slashes and runs Debian's ffmpeg with them.
for arg do
    shift
    set -- "$@" "$(printf '%s' "$arg" | tr '\\' '/')"
done
exec /usr/bin/ffmpeg -nostdin "$@"
