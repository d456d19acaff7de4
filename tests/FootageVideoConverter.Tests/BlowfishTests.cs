using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FootageVideoConverter.Tests
{
    public class BlowfishTests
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
            blf.blf_key(ref ctx, ref key, (uint)key.Length);
            ulong[] data = { left, right };

            blf.blf_enc(ref ctx, ref data, 1);
            Assert.Equal(new[] { cipherLeft, cipherRight }, data);

            blf.blf_dec(ref ctx, ref data, 1);
            Assert.Equal(new[] { left, right }, data);
        }
    }
}
