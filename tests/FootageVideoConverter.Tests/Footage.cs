/*
 * Generates test footage with ffmpeg and gives the tests helpers to run external tools and compare
 * pixels. The constructor writes Central/SITE.DAT with the site, an optional password and two
 * camera lines, then records one raw H.264 stream per camera into CAM01 and CAM02, each named by
 * its start time. Probe and Frame call ffprobe and ffmpeg through Run, and Difference measures how
 * far two RGB byte frames differ over a rectangle. Open builds a ConverterEngine pointed at the
 * program's folder, opens this footage and throws if the engine refuses it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;

namespace FootageVideoConverter.Tests
{
    /// <summary>
    /// Stand-in footage made with ffmpeg, as the README describes it: camera 1 "Front Door" is
    /// codec 0 at 352x288 from 10:00:00, camera 2 "Back Yard" is codec 2 at 320x240 from 10:00:01.
    /// </summary>
    public class Footage
    {
        public static readonly DateTime kStart = new DateTime(2026, 12, 13, 10, 0, 0);
        public const string kSite = "Test Site";

        public readonly string mDir;

        public Footage(int seconds = 4, string password = null, string size1 = "352x288")
        {
            mDir = NewTempDir();
            Directory.CreateDirectory(Path.Combine(mDir, "Central"));
            // Each line is key=value; the password line is written only when a password is given,
            // and each camera line holds its name and codec number.
            File.WriteAllText(Path.Combine(mDir, "Central", "SITE.DAT"), "site=" + kSite + "\n"
                + (password != null ? "password=" + password + "\n" : "")
                + "cam1=Front Door,0\ncam2=Back Yard,2\n");
            Record(1, "testsrc", size1, kStart, seconds);
            Record(2, "testsrc2", "320x240", kStart.AddSeconds(1), seconds);
        }

        public string CameraFile(int cam)
        {
            // Takes the first file in the camera's folder; the constructor records one file per
            // camera.
            return Directory.GetFiles(Path.Combine(mDir, string.Format("CAM{0:00}", cam)))[0];
        }

        private void Record(int cam, string source, string size, DateTime start, int seconds)
        {
            string dir = Path.Combine(mDir, string.Format("CAM{0:00}", cam));
            Directory.CreateDirectory(dir);
            // Encodes with x264 ultrafast, a keyframe every 25 frames, no B-frames and headers
            // repeated at each keyframe, as a raw .264 stream; -t sets the length, e.g. 4 s at 25
            // fps gives 100 frames.
            Run("ffmpeg", string.Format("-v error -y -f lavfi -i {0}=size={1}:rate=25 -t {2} -c:v libx264 -preset ultrafast -pix_fmt yuv420p"
                + " -g 25 -bf 0 -x264-params repeat-headers=1 -f h264 \"{3}\"", source, size, seconds,
                Path.Combine(dir, start.ToString("yyyyMMddHHmmss") + ".264")));
        }

        public static string NewTempDir()
        {
            // A GUID in the name keeps each folder distinct from those of other tests and runs.
            string dir = Path.Combine(Path.GetTempPath(), "fvc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The folder of the program's assembly, which holds lib/ with the stand-ins.
        /// </summary>
        public static string BinDir()
        {
            return Path.GetDirectoryName(typeof(ConverterEngine).Assembly.Location);
        }

        public static byte[] Run(string exe, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(exe, args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            using (MemoryStream output = new MemoryStream())
            {
                // Standard output is drained before WaitForExit, so large output such as raw video
                // cannot fill the pipe and stall the process.
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                // A non-zero exit throws with the full command line, which fails the calling test.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(exe + " " + args + " exited with " + process.ExitCode);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Width, height and frame count of a video file's first stream, e.g. "352,288,100".
        /// </summary>
        public static string Probe(string file)
        {
            // -count_frames makes ffprobe decode the stream so nb_read_frames is a real count;
            // csv=p=0 prints the three values comma-separated, without a section name.
            byte[] text = Run("ffprobe", "-v error -select_streams v:0 -count_frames -show_entries"
                + " stream=width,height,nb_read_frames -of csv=p=0 \"" + file + "\"");
            return System.Text.Encoding.ASCII.GetString(text).Trim();
        }

        /// <summary>
        /// Frame index of a video file as RGB bytes, top row first.
        /// </summary>
        public static byte[] Frame(string file, int index)
        {
            byte[] frames = Run("ffmpeg", "-v error -i \"" + file + "\" -frames:v " + (index + 1)
                + " -f rawvideo -pix_fmt rgb24 -");
            // Decodes frames 0 to index and keeps the last; the frame size is the total divided by
            // the count, e.g. 51 frames of 352x288 RGB give 304,128 bytes each.
            int size = frames.Length / (index + 1);
            byte[] frame = new byte[size];
            Array.Copy(frames, index * size, frame, 0, size);
            return frame;
        }

        /// <summary>
        /// Mean absolute difference of two RGB frames of width w over a rectangle.
        /// </summary>
        public static double Difference(byte[] a, byte[] b, int w, Rectangle area)
        {
            long sum = 0;
            for (int y = area.Top; y < area.Bottom; y++)
            {
                for (int x = area.Left * 3; x < area.Right * 3; x++)
                {
                    // x already counts bytes, three per pixel, so a row adds y × w × 3.
                    int i = y * w * 3 + x;
                    sum += Math.Abs(a[i] - b[i]);
                }
            }
            // Divides by the number of bytes compared, so the result is a per-channel mean between
            // 0 and 255.
            return (double)sum / (area.Width * area.Height * 3);
        }

        public static byte[] Rgb(Bitmap bmp)
        {
            // Writes R, G, B in the same order as ffmpeg's rgb24 output, so a bitmap can be
            // compared with Frame's bytes.
            byte[] rgb = new byte[bmp.Width * bmp.Height * 3];
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    int i = (y * bmp.Width + x) * 3;
                    rgb[i] = c.R;
                    rgb[i + 1] = c.G;
                    rgb[i + 2] = c.B;
                }
            }
            return rgb;
        }

        /// <summary>
        /// An engine as the main window sets it up, with this footage opened.
        /// </summary>
        public ConverterEngine Open(ref DateTime begin, ref DateTime end)
        {
            ConverterEngine engine = new ConverterEngine();
            engine.setStartUpPath(BinDir());
            // The folder is given with a trailing separator and an empty password.
            if (!engine.setFootageDir(mDir + Path.DirectorySeparatorChar, ref begin, ref end, ""))
            {
                throw new InvalidOperationException("footage not opened");
            }
            return engine;
        }
    }
}
