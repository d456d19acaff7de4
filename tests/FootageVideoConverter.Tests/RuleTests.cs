/*
 * Tests small rules across the program: the Preference store, the frame footer parser
 * NetFrameFooterInfo, date text conversion, the table mapping a mode to a resolution, and the bits
 * of a camera mask. frameWithFooter builds one frame by hand whose footer fields describe its
 * picture, face, plate and JSON sections. FooterErrorsComeFromTheirCause breaks one field at a
 * time to check each error code.
 */
using System;
using System.Globalization;
using System.Text;
using FootageVideoConverter.Face;
using REC_DLL;
using Xunit;

namespace FootageVideoConverter.Tests
{
    public class RuleTests
    {
        [Fact]
        public void PreferenceKeepsAValueForANewInstanceAndGivesTheDefaultForAMissingKey()
        {
            string key = "Test" + Guid.NewGuid().ToString("N");
            // A second Preference reads what the first wrote, so the value is kept outside the
            // object; the GUID key keeps runs apart.
            new Preference().setValue(key, @"C:\footage:1");

            Preference preference = new Preference();
            Assert.Equal(@"C:\footage:1", preference.getValue(key, "none"));
            Assert.Equal("none", preference.getValue(key + "x", "none"));
        }

        /// <summary>
        /// A frame of 101 picture bytes, padded to 104, then one mark, one face, one plate, JSON
        /// and the 52-byte footer.
        /// </summary>
        private static byte[] frameWithFooter()
        {
            byte[] json = Encoding.UTF8.GetBytes("{\"cam\":1}");
            // Layout: 104 picture bytes, 20 mark bytes, a 340-byte face record from 124, a 44-byte
            // plate record from 464, the JSON and the 52-byte footer.
            byte[] frame = new byte[104 + 20 + 340 + 44 + json.Length + 52];
            int face = 124, plate = face + 340;
            // Face record: int ID at 0, short age at 10, then 128-byte text fields with the name
            // at 12, the number at 140 and the phone at 268.
            BitConverter.GetBytes(42).CopyTo(frame, face);
            BitConverter.GetBytes((short)30).CopyTo(frame, face + 10);
            Encoding.UTF8.GetBytes("Chan Tai Man").CopyTo(frame, face + 12);
            Encoding.UTF8.GetBytes("A123456").CopyTo(frame, face + 140);
            Encoding.UTF8.GetBytes("91234567").CopyTo(frame, face + 268);
            byte[] text = Encoding.Unicode.GetBytes("ABC123");
            // Plate record: short byte length of the UTF-16 text at 0 and the text from 4; the
            // JSON follows the 44-byte record.
            BitConverter.GetBytes((short)text.Length).CopyTo(frame, plate);
            text.CopyTo(frame, plate + 4);
            json.CopyTo(frame, plate + 44);
            // Thirteen ints make the 52-byte footer: index 3 is the JSON length, 10 the picture
            // size of 101, 11 the total frame size and 12 a fixed value checked at the end.
            int[] footer = { 0, 0, 0, json.Length, 44, 44, 340, 340, 20, 20, 101, frame.Length, 0x31313131 };
            for (int i = 0; i < footer.Length; i++)
            {
                BitConverter.GetBytes(footer[i]).CopyTo(frame, frame.Length - 52 + i * 4);
            }
            return frame;
        }

        [Fact]
        public void FooterGivesThePictureSizeAndItsRecords()
        {
            byte[] frame = frameWithFooter();
            NetFrameFooterInfo info = new NetFrameFooterInfo();

            // UnPacket returns the footer's picture size, 101, not the padded 104.
            Assert.Equal(101, info.UnPacket(frame, frame.Length));
            Assert.Equal(42, info.mFace_info[0].mFaceID);
            Assert.Equal(30, info.mFace_info[0].mAge);
            Assert.Equal("Chan Tai Man A123456 91234567", info.mFace_info[0].mName + " " + info.mFace_info[0].mNumber + " " + info.mFace_info[0].mTel);
            Assert.Equal("ABC123", info.mANPR_info[0].mData);
            Assert.Equal("{\"cam\":1}", info.mJSON_data);
            // The footer size counts everything after the padded picture: 20 + 340 + 44 + 9 + 52 =
            // 465.
            Assert.Equal(frame.Length - 104, info.GetFooterSize());
        }

        [Theory]
        [InlineData("no buffer", -1)]
        [InlineData("shorter than the footer", -2)]
        [InlineData("broken postamble", -3)]
        [InlineData("total size of another frame", -4)]
        [InlineData("no mark, face, plate or JSON", -5)]
        public void FooterErrorsComeFromTheirCause(string cause, int expected)
        {
            byte[] frame = frameWithFooter();
            int size = frame.Length;
            int footer = frame.Length - 52;
            switch (cause)
            {
                case "no buffer": frame = null; break;
                case "shorter than the footer": size = 51; break;
                // Offset 48 is the last footer int, the fixed closing value.
                case "broken postamble": frame[footer + 48]++; break;
                // Offset 44 holds the total size; 4 more than the real length is refused.
                case "total size of another frame": BitConverter.GetBytes(size + 4).CopyTo(frame, footer + 44); break;
                case "no mark, face, plate or JSON":
                    // Zeroing the JSON length and one count each for plate, face and mark leaves
                    // the frame with no records.
                    foreach (int offset in new[] { 12, 16, 24, 32 })
                    {
                        BitConverter.GetBytes(0).CopyTo(frame, footer + offset);
                    }
                    break;
            }

            // Each case gets its own freshly built frame, so only one field is broken at a time.
            Assert.Equal(expected, new NetFrameFooterInfo().UnPacket(frame, size));
        }

        [Fact]
        public void DateTextRoundTripsAndBadTextGivesTheDocumentedValue()
        {
            DateTime time = new DateTime(2026, 12, 13, 9, 5, 7);

            Assert.Equal(time, Tools.DateTimeParse(time.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)));
            // Text missing its seconds or with month 13 gives DateTime.MinValue rather than
            // throwing.
            Assert.Equal(DateTime.MinValue, Tools.DateTimeParse("2026/12/13 09:05"));
            Assert.Equal(DateTime.MinValue, Tools.DateTimeParse("2026/13/13 09:05:07"));

            // SDK date text is day/month/year with a 24-hour time.
            Assert.Equal("13/12/2026 09:05:07", EnvironmentManager.ConvertDateTimeToSDKDateTimeString(time));
            Assert.Equal(time, EnvironmentManager.ConvertDateTimeStringToDateTime(
                EnvironmentManager.ConvertDateTimeToRECSDKDateTimeString(time), Global.REC_SDK_DATE_TIME_FORMAT));
            // RemoveSec drops both the seconds and the milliseconds.
            Assert.Equal(new DateTime(2026, 12, 13, 9, 5, 0), EnvironmentManager.RemoveSec(time.AddMilliseconds(900)));
            // Text with only hours and minutes gives the current time rather than 09:05, as the 5
            // s check shows.
            DateTime now = EnvironmentManager.ConvertDateTimeStringToDateTime("09:05", Global.REC_SDK_DATE_TIME_FORMAT);
            Assert.True(Math.Abs((now - DateTime.Now).TotalSeconds) < 5);
        }

        [Theory]
        [InlineData(15, true, 1920, 1080)]
        [InlineData(32, true, 3840, 2160)]
        [InlineData(33, false, 7, 7)]
        [InlineData(-1, false, 7, 7)]
        public void ModeGivesTheTableSizeOrLeavesTheSizeAlone(int mode, bool found, int w, int h)
        {
            // Both start at 7, so an unknown mode can be seen to leave them unchanged.
            int outW = 7, outH = 7;

            // Modes 15 and 32 are in the table; 33 and -1 are outside it and return false.
            Assert.Equal(found, RecDllWrapper.mode2Res(mode, ref outW, ref outH));
            Assert.Equal(w, outW);
            Assert.Equal(h, outH);
        }

        [Fact]
        public void CameraMaskSetsTheBitOfEachChosenCamera()
        {
            ConverterEngine engine = new ConverterEngine();
            bool[] mask = new bool[32];
            // Cameras 1, 3 and 32 set bits 0, 2 and 31: 1 + 4 + 0x80000000 = 0x80000005.
            mask[0] = mask[2] = mask[31] = true;

            engine.setCameraMask(mask);
            Assert.Equal(0x80000005u, engine.getInfo().mCamMask);
        }
    }
}
