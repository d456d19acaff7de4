/*
 * Tests how ConverterEngine opens password-protected footage and what it refuses, using one
 * footage built per class. Most tests open through the local open helper, which passes the
 * matching password, then check the reported range, the stored input folder, preview frames and
 * the error code left for getLastError. Order matters: an output folder must be set, then
 * preparePreview must succeed before startConvert is accepted.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace FootageVideoConverter.Tests
{
    public class FootageTests : IClassFixture<FootageTests.Shared>
    {
        public class Shared
        {
            /// <summary>
            /// Four seconds of footage with a password, so each open also goes through the password
            /// check.
            /// </summary>
            public Footage mFootage = new Footage(4, "secret");
        }

        private readonly Footage mFootage;

        public FootageTests(Shared shared)
        {
            mFootage = shared.mFootage;
        }

        private ConverterEngine open(ref DateTime begin, ref DateTime end)
        {
            ConverterEngine engine = new ConverterEngine();
            // Unlike Footage.Open, no start-up path is set here, and the folder ends with '/'.
            Assert.True(engine.setFootageDir(mFootage.mDir + "/", ref begin, ref end, "secret"));
            return engine;
        }

        [Fact]
        public void OpeningFootageGivesTheRangeOverAllCameras()
        {
            DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
            ConverterEngine engine = open(ref begin, ref end);

            Assert.Equal(Footage.kStart, begin);
            // Camera 2 starts a second later, so its last frame, at 4.96 s, ends the range.
            Assert.Equal(Footage.kStart.AddSeconds(4), end);
            // The engine keeps the folder exactly as given, trailing slash included.
            Assert.Equal(mFootage.mDir + "/", engine.getInfo().mInDir);
        }

        [Fact]
        public void WrongPasswordAndPlainFolderAreRefused()
        {
            DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
            ConverterEngine engine = new ConverterEngine();

            // Both a wrong password and a camera folder with no Central/SITE.DAT are refused, and
            // a refused open leaves the input folder empty.
            Assert.False(engine.setFootageDir(mFootage.mDir + "/", ref begin, ref end, "wrong"));
            Assert.False(engine.setFootageDir(Path.Combine(mFootage.mDir, "CAM01") + "/", ref begin, ref end, "secret"));
            Assert.Equal("", engine.getInfo().mInDir);
        }

        [Fact]
        public void PreviewBeforeTheOutputFolderFailsWithTheInputOutputMessage()
        {
            DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
            ConverterEngine engine = open(ref begin, ref end);

            // No output folder has been set, so preview fails.
            Assert.False(engine.preparePreview());
            Assert.Equal("Input / output directory not ready.", Info.kLastError2Msg[engine.getLastError()]);
        }

        [Fact]
        public void PreviewShowsTheFirstFrameOfEachCodecAtItsSize()
        {
            DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
            ConverterEngine engine = open(ref begin, ref end);
            engine.setOutDir(Footage.NewTempDir());
            Assert.True(engine.preparePreview());

            Bitmap first0 = null, first2 = null;
            // Frames of either camera may arrive in any order, so up to 60 are pulled until one of
            // each width has been seen.
            for (int i = 0; i < 60 && (first0 == null || first2 == null); i++)
            {
                Bitmap frame = (Bitmap)engine.getPreviewFrame();
                Assert.NotNull(frame);
                if (frame.Width == 352 && first0 == null)
                {
                    first0 = frame;
                }
                else if (frame.Width == 320 && first2 == null)
                {
                    first2 = frame;
                }
            }

            Assert.Equal(new Size(352, 288), first0.Size);
            Assert.Equal(new Size(320, 240), first2.Size);
            // A mean difference under 8 over the whole picture allows decoding differences but not
            // a different frame.
            Assert.True(Footage.Difference(Footage.Rgb(first0), Footage.Frame(mFootage.CameraFile(1), 0), 352, new Rectangle(0, 0, 352, 288)) < 8);
            Assert.True(Footage.Difference(Footage.Rgb(first2), Footage.Frame(mFootage.CameraFile(2), 0), 320, new Rectangle(0, 0, 320, 240)) < 8);
        }
    
        [Fact]
        public void ConversionIsRefusedBeforePreviewAndWithoutATimeRange()
        {
            DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
            ConverterEngine engine = open(ref begin, ref end);
            engine.setOutDir(Footage.NewTempDir());

            // Before preview, startConvert fails with the input/output error even with a valid
            // range and null callbacks.
            Assert.False(engine.startConvert(1000, begin, end, null, null));
            Assert.Equal("Input / output directory not ready.", Info.kLastError2Msg[engine.getLastError()]);

            Assert.True(engine.preparePreview());
            // After preview, a begin of DateTime.MinValue is refused as an invalid parameter.
            Assert.False(engine.startConvert(1000, DateTime.MinValue, end, null, null));
            Assert.Equal("Invalid parameter.", Info.kLastError2Msg[engine.getLastError()]);
        }
    }
}
