/*
 * Runs end-to-end conversions on generated footage and checks the files the engine writes. The
 * static convert helper opens the footage through Footage.Open, prepares the preview, applies the
 * caller's options and starts a one-minute conversion. It then blocks on two events set from the
 * engine's progress and completion callbacks, so each test sees a finished run;
 * LongConversionTests reuses it. Each class fixture builds its footage once, and each test writes
 * into a fresh temporary folder. The checks cover file names per camera and part, size, frame
 * count, the drawn name and time, and the Info values a completion window reads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;

namespace FootageVideoConverter.Tests
{
    /// <summary>
    /// Conversions through the engine as the main window drives it, on stand-in footage.
    /// </summary>
    public class ConversionTests : IClassFixture<ConversionTests.Shared>
    {
        public class Shared
        {
            /// <summary>
            /// Four seconds of footage per camera, built once for the class by xUnit and handed to
            /// each test through the constructor.
            /// </summary>
            public Footage mFootage = new Footage(4);
        }

        /// <summary>
        /// Name of the subfolder the engine is expected to create: the footage start time in this
        /// format, followed by the site name written to SITE.DAT.
        /// </summary>
        private const string kFolder = "2026-12-13_10.00_" + Footage.kSite;
        private readonly Footage mFootage;

        public ConversionTests(Shared shared)
        {
            mFootage = shared.mFootage;
        }

        /// <summary>
        /// Holds what convert observed: the engine's Info after completion and the last progress
        /// value reported, where -1 means no progress callback ran.
        /// </summary>
        public class Result
        {
            public Info mInfo;
            public int mLastProgress = -1;
        }

        /// <summary>
        /// Opens the footage, previews, sets the options and converts the first minute.
        /// </summary>
        public static Result convert(Footage footage, string outDir, Action<ConverterEngine> options, int maxFileSizeInMB = 1000, Action<ConverterEngine> whileConverting = null)
        {
            // Open fills begin and end with the footage range through ref; only begin is used
            // below, so the conversion starts at the first frame.
            DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
            ConverterEngine engine = footage.Open(ref begin, ref end);
            engine.setOutDir(outDir);
            // preparePreview has to succeed before startConvert; FootageTests shows startConvert
            // refusing with the input/output message otherwise.
            Assert.True(engine.preparePreview());
            // Direct write is turned off here, before options runs, so a test that wants it can
            // turn it back on in its options.
            engine.setIsDirectWrite(false);
            options(engine);
            Result result = new Result();
            // These events carry the engine's callbacks to the test thread: progressed is set on
            // each progress report and done on completion.
            ManualResetEvent progressed = new ManualResetEvent(false);
            ManualResetEvent done = new ManualResetEvent(false);
            // The window is one minute from begin, wider than the short footage; the progress
            // callback keeps only the percentage and ignores time, fps, image and camera.
            Assert.True(engine.startConvert(maxFileSizeInMB, begin, begin.AddMinutes(1),
                (progress, time, fps, img, camId) => { result.mLastProgress = progress; progressed.Set(); },
                () => done.Set()));
            // whileConverting runs only after the first progress report, waiting up to 60 s, so a
            // call such as stop reaches an engine that is already converting.
            if (whileConverting != null)
            {
                Assert.True(progressed.WaitOne(60000));
                whileConverting(engine);
            }
            // Waits up to five minutes for completion, so a stuck conversion fails the test
            // instead of hanging it.
            Assert.True(done.WaitOne(300000));
            result.mInfo = engine.getInfo();
            return result;
        }

        /// <summary>
        /// Requires a large mean difference from the source where the text is drawn and a small one
        /// elsewhere. Both text boxes are 60x14 px and start 36 px above the bottom; for 352x288
        /// they span x 20..80 and x 272..332 at y 252..266. A top-half mean under 12 lets
        /// re-encoding noise pass but fails a shifted or rescaled frame.
        /// </summary>
        private static void assertOverlay(string output, byte[] source, int w, int h)
        {
            // Frame 50 is two seconds in at 25 fps and is compared with frame 50 of the source.
            byte[] frame = Footage.Frame(output, 50);
            // The name is drawn bottom-left and the time bottom-right, 20 px from the edges.
            Assert.True(Footage.Difference(frame, source, w, new Rectangle(20, h - 36, 60, 14)) > 30);
            Assert.True(Footage.Difference(frame, source, w, new Rectangle(w - 80, h - 36, 60, 14)) > 30);
            Assert.True(Footage.Difference(frame, source, w, new Rectangle(0, 0, w, h / 2)) < 12);
        }

        [Theory]
        [InlineData(ConverterEngine.VideoFormat.avi, "avi")]
        [InlineData(ConverterEngine.VideoFormat.mp4, "mp4")]
        public void ConvertsEachCameraIntoItsOwnFileWithTimeAndName(ConverterEngine.VideoFormat format, string extension)
        {
            string outDir = Footage.NewTempDir();
            Result result = convert(mFootage, outDir, engine =>
            {
                engine.setCameraMask(new[] { true, true });
                engine.setVideoFormat(format);
            });

            string dir = Path.Combine(outDir, kFolder);
            // Output names are the two-digit camera number, an underscore and the part number,
            // starting at 1.
            string file1 = Path.Combine(dir, "01_1." + extension), file2 = Path.Combine(dir, "02_1." + extension);
            Assert.Equal(2, Directory.GetFiles(dir).Length);
            // Probe gives width, height and frame count: each camera keeps its own size, and 100
            // frames are 4 s at 25 fps.
            Assert.Equal("352,288,100", Footage.Probe(file1));
            Assert.Equal("320,240,100", Footage.Probe(file2));
            assertOverlay(file1, Footage.Frame(mFootage.CameraFile(1), 50), 352, 288);
            assertOverlay(file2, Footage.Frame(mFootage.CameraFile(2), 50), 320, 240);

            // What ConvertDoneForm shows.
            Assert.False(result.mInfo.mResultIsUserTerminate || result.mInfo.mResultIsErrorTerminate);
            Assert.Equal(2, result.mInfo.mResultConvertedNum);
            Assert.Equal(Footage.kStart, result.mInfo.mResultBegin);
            // Camera 2 starts 1 s later and its 100 frames at 25 fps run from 0 to 3.96 s, so its
            // last frame is at 4.96 s after the start.
            Assert.Equal(Footage.kStart.AddSeconds(4.96), result.mInfo.mResultEnd);
            // The reported folder may use backslashes and end with a separator, so both are
            // normalised before the full paths are compared.
            Assert.Equal(Path.GetFullPath(dir), Path.GetFullPath(result.mInfo.mResultOutDir.Replace('\\', '/').TrimEnd('/')));
            Assert.Equal(100, result.mLastProgress);
        }

        [Fact]
        public void OnlySelectedCamerasGiveFilesAndASecondRunGetsItsOwnFolder()
        {
            string outDir = Footage.NewTempDir();
            // Two runs into the same output folder, the first with only camera 1 and the second
            // with only camera 2.
            convert(mFootage, outDir, engine => engine.setCameraMask(new[] { true, false }));
            convert(mFootage, outDir, engine => engine.setCameraMask(new[] { false, true }));

            Assert.Equal(new[] { "01_1.avi" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(outDir, kFolder)), Path.GetFileName));
            // The second run finds the first folder already present and gets the same name with
            // the suffix (0).
            Assert.Equal(new[] { "02_1.avi" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(outDir, kFolder + "(0)")), Path.GetFileName));
        }

        [Theory]
        [InlineData(ConverterEngine.VideoAspectRatio._4To3, 384)]
        [InlineData(ConverterEngine.VideoAspectRatio._16To9, 512)]
        public void AspectRatioResizesTheWidthAndKeepsTheOverlay(ConverterEngine.VideoAspectRatio ratio, int width)
        {
            string outDir = Footage.NewTempDir();
            convert(mFootage, outDir, engine =>
            {
                engine.setAspectRatio(ratio);
                engine.setCameraMask(new[] { true });
            });

            string file = Path.Combine(outDir, kFolder, "01_1.avi");
            Assert.Equal(width + ",288,100", Footage.Probe(file));
            // The reference is the camera 1 source scaled by ffmpeg to the same size and decoded
            // to 51 RGB frames, so that frame 50 can be cut out.
            byte[] source = Footage.Run("ffmpeg", "-v error -i \"" + mFootage.CameraFile(1) + "\" -vf scale=" + width
                + ":288 -frames:v 51 -f rawvideo -pix_fmt rgb24 -");
            // One RGB frame is width × 288 × 3 bytes, e.g. 331,776 bytes at width 384; frame 50
            // starts at 50 times that.
            byte[] frame50 = new byte[width * 288 * 3];
            Array.Copy(source, 50 * frame50.Length, frame50, 0, frame50.Length);
            assertOverlay(file, frame50, width, 288);
        }

        [Fact]
        public void DirectWriteRemuxesCodec2AndStillEncodesCodec0()
        {
            string outDir = Footage.NewTempDir();
            convert(mFootage, outDir, engine =>
            {
                engine.setCameraMask(new[] { true, true });
                engine.setVideoFormat(ConverterEngine.VideoFormat.mp4);
                // This overrides the false set in convert, because options runs after it.
                engine.setIsDirectWrite(true);
            });

            string dir = Path.Combine(outDir, kFolder);
            string[] files = Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName);
            // Directory.GetFiles gives no fixed order, so the names are sorted before they are
            // compared.
            Array.Sort(files);
            Assert.Equal(new[] { "01_1.mp4", "02_1.mp4" }, files);
            Assert.Equal("352,288,100", Footage.Probe(Path.Combine(dir, "01_1.mp4")));
            Assert.Equal("320,240,100", Footage.Probe(Path.Combine(dir, "02_1.mp4")));
            // Only each frame's own bytes are written before the remux.
            Assert.True(new FileInfo(Path.Combine(dir, "02_1.mp4")).Length < 2 * new FileInfo(mFootage.CameraFile(2)).Length);
        }
    
        [Fact]
        public void ConsoleModeWritesStraightIntoTheOutputFolder()
        {
            string outDir = Footage.NewTempDir();
            convert(mFootage, outDir, engine =>
            {
                engine.setIsConsoleApplication(true);
                engine.setCameraMask(new[] { true });
            });

            // In console mode no subfolder is created, so outDir must hold no directories and the
            // file sits directly in it.
            Assert.Empty(Directory.GetDirectories(outDir));
            Assert.Equal("352,288,100", Footage.Probe(Path.Combine(outDir, "01_1.avi")));
        }
    }

    /// <summary>
    /// Runs long enough for the engine's size check, made every 10 s, and for a stop.
    /// </summary>
    public class LongConversionTests : IClassFixture<LongConversionTests.Shared>
    {
        public class Shared
        {
            /// <summary>
            /// 60 s of footage with camera 1 at 1280x720, long and large enough to reach the
            /// periodic size check and to leave time for a stop.
            /// </summary>
            public Footage mFootage = new Footage(60, null, "1280x720");
        }

        private readonly Footage mFootage;

        public LongConversionTests(Shared shared)
        {
            mFootage = shared.mFootage;
        }

        [Fact]
        public void MaximumFileSizeSplitsTheFileIntoParts()
        {
            string outDir = Footage.NewTempDir();
            // A maximum file size of 1 MB; the first part must reach at least 1 MiB before part 2
            // is started.
            ConversionTests.convert(mFootage, outDir, engine => engine.setCameraMask(new[] { true }), 1);

            string dir = Path.Combine(outDir, "2026-12-13_10.00_" + Footage.kSite);
            Assert.True(File.Exists(Path.Combine(dir, "01_1.avi")));
            Assert.True(File.Exists(Path.Combine(dir, "01_2.avi")));
            Assert.True(new FileInfo(Path.Combine(dir, "01_1.avi")).Length >= 1024 * 1024);
        }

        [Fact]
        public void StopEndsTheConversionAsUserTerminatedWithItsFileClosed()
        {
            string outDir = Footage.NewTempDir();
            // engine.stop() runs from whileConverting, after the first progress report, while the
            // conversion is under way.
            ConversionTests.Result result = ConversionTests.convert(mFootage, outDir, engine => engine.setCameraMask(new[] { true }), 1000, engine => engine.stop());

            Assert.True(result.mInfo.mResultIsUserTerminate);
            Assert.Equal(Info.SysState.complete, result.mInfo.mState);
            string probe = Footage.Probe(Path.Combine(outDir, "2026-12-13_10.00_" + Footage.kSite, "01_1.avi"));
            // Probe throws on a non-zero ffprobe exit, so getting a result here shows the stopped
            // file can be read.
            Assert.StartsWith("1280,720,", probe);
            // A full run would give 1500 frames (60 s at 25 fps); fewer shows the stop cut the
            // conversion short.
            Assert.True(int.Parse(probe.Split(',')[2]) < 1500);
        }
    }
}
