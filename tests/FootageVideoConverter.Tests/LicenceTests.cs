/*
 * Tests the licence code: the Blowfish cipher against published vectors, refusal of a wrong
 * authorization code, and the file where AuthorizeCode and HardwareIdentity keep their data under
 * a model name and folder. Each file test uses a fresh temporary folder, so no earlier file is
 * read. The assembly attribute turns off parallel runs for every test class in the assembly, so
 * tests run one at a time.
 */
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FootageVideoConverter.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Eric Young's published Blowfish vectors, key and plain text big-endian as in
        /// AuthorizeCode and HardwareIdentity.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }, 0x00000000UL, 0x00000000UL, 0x4EF99745UL, 0x6198DD78UL)]
        [InlineData(new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF }, 0x11111111UL, 0x11111111UL, 0x61F9C380UL, 0x2281B096UL)]
        public void EncryptsThePublishedVectorAndDecryptsItBack(byte[] key, ulong left, ulong right, ulong cipherLeft, ulong cipherRight)
        {
            Blowfish blf = new Blowfish();
            blf_ctx ctx = new blf_ctx();
            // The key length is its byte count, 8 here; the two 32-bit halves of one 64-bit block
            // are each held in a ulong.
            blf.blf_key(ref ctx, ref key, (uint)key.Length);
            ulong[] data = { left, right };

            blf.blf_enc(ref ctx, ref data, 1);
            Assert.Equal(new[] { cipherLeft, cipherRight }, data);

            // Decrypting with the same keyed context must give back the plain text.
            blf.blf_dec(ref ctx, ref data, 1);
            Assert.Equal(new[] { left, right }, data);
        }
    
        [Fact]
        public void AWrongAuthorizationCodeIsRefused()
        {
            AuthorizeCode ac = new AuthorizeCode();
            // Arbitrary serial and hardware bytes must not authorize.
            byte[] serialNumber = { 0x10, 0x20, 0, 0, 0, 0, 0, 0, 0, 0, 0x31, 0x42, 0x53, 0x64, 0x75, 0x86 };
            byte[] encryptedHI = { 1, 2, 3, 4, 5, 6, 7, 8 };

            Assert.False(ac.Authorization(serialNumber, encryptedHI, new byte[8]));
        }

        [Fact]
        public void TheAuthorizationCodeFileRoundTrips()
        {
            AuthorizeCode ac = new AuthorizeCode();
            ac.SetModelName("FVC1", Footage.NewTempDir());
            byte[] code = new byte[16];
            for (int i = 0; i < code.Length; i++)
            {
                // Fills the code with 1, 8, 15 and so on, so a shifted or truncated read would not
                // match.
                code[i] = (byte)(i * 7 + 1);
            }

            Assert.True(ac.WriteAuthorizationCodeToFile(code));
            byte[] read = new byte[16];
            Assert.True(ac.ReadAuthorizationCodeFromFile(ref read));
            Assert.Equal(code, read);
        }

        /// <summary>
        /// The file holds a 32-byte header, then 8-byte entries.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 })]
        [InlineData(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 })]
        public void HardwareEntriesThatAreMissingEmptyOrFailTheChecksumAreRefused(byte[] entry)
        {
            string dir = Footage.NewTempDir();
            HardwareIdentity identity = new HardwareIdentity();
            identity.SetModelName("FVC1", dir);
            // With a null entry nothing is written, which covers the missing-file case.
            if (entry != null)
            {
                // AuthorizeCode keeps its code in the same file, whose first 32 bytes it writes.
                AuthorizeCode ac = new AuthorizeCode();
                ac.SetModelName("FVC1", dir);
                Assert.True(ac.WriteAuthorizationCodeToFile(new byte[16]));
                // The fresh folder holds only the file AuthorizeCode just wrote, and the entry is
                // appended after its header.
                using (FileStream file = new FileStream(Directory.GetFiles(dir)[0], FileMode.Append))
                {
                    file.Write(entry, 0, entry.Length);
                }
            }
            byte[] ehi = new byte[8];

            // Reading entry 0 of 8 bytes must fail and leave ehi as it was, all zeros.
            Assert.False(identity.GetEHIFromFile(ref ehi, 0, 8));
            Assert.Equal(new byte[8], ehi);
        }
    }
}
