/*
 * Implements the Blowfish block cipher over a blf_ctx whose P and S boxes hold 32-bit words in
 * ulongs. blf_key must run before blf_enc or blf_dec. It loads the boxes from pi with initState,
 * XORs the key into P, then replaces every P and S entry by repeatedly enciphering one running
 * block. blf_enc and blf_dec pass each two-word block through eachBlock to encipher or decipher
 * and overwrite data in place. The pi words are computed once, with BigInteger, when the class is
 * first used.
 */
using System;
using System.Numerics;

namespace FootageVideoConverter
{
    /// <summary>
    /// Blowfish over the words of a blf_ctx: each 32-bit word is held in a ulong. blf_key sets up
    /// the boxes from a key, and blf_enc and blf_dec work in place on blocks of two words, the
    /// left half first.
    /// </summary>
    class Blowfish
    {
        /// <summary>
        /// Sixteen rounds use P[1..16], plus P[0] and P[17] for the outer whitening, so P holds
        /// kRounds + 2 words.
        /// </summary>
        private const int kRounds = 16;
        /// <summary>
        /// Words live in ulongs, so every sum is masked back to 32 bits to keep the arithmetic
        /// modulo 2^32.
        /// </summary>
        private const ulong kWordMask = 0xFFFFFFFF;

        /// <summary>
        /// The boxes start as the hexadecimal digits of pi after the point: 18 words of P, then
        /// 4 x 256 words of S.
        /// </summary>
        private static readonly uint[] sPiWords = piWords();

        public void blf_key(ref blf_ctx c, ref byte[] k, uint len)
        {
            initState(c);
            int j = 0;
            // Each P word takes the next four key bytes, most significant first, wrapping to the
            // key's start; a 5-byte key k0..k4 gives P[0] from k0 k1 k2 k3 and P[1] from k4 k0 k1
            // k2.
            for (int i = 0; i < kRounds + 2; i++)
            {
                ulong word = 0;
                for (int b = 0; b < 4; b++)
                {
                    word = (word << 8) | k[j];
                    // len must be at least 1 and no more than k.Length; the modulo is what repeats
                    // a short key.
                    j = (j + 1) % (int)len;
                }
                c.P[i] ^= word;
            }
            // data starts as two zero words and is never reset, so each pair written is the
            // encryption of the previous pair; all of P is replaced first, then S[0] through S[3]
            // in order.
            ulong[] data = new ulong[2];
            for (int i = 0; i < kRounds + 2; i += 2)
            {
                encipher(c, data);
                c.P[i] = data[0];
                c.P[i + 1] = data[1];
            }
            for (int i = 0; i < 4; i++)
            {
                for (int n = 0; n < 256; n += 2)
                {
                    encipher(c, data);
                    c.S[i][n] = data[0];
                    c.S[i][n + 1] = data[1];
                }
            }
        }

        public void blf_enc(ref blf_ctx c, ref ulong[] data, int blocks)
        {
            eachBlock(c, data, blocks, encipher);
        }

        public void blf_dec(ref blf_ctx c, ref ulong[] data, int blocks)
        {
            eachBlock(c, data, blocks, decipher);
        }

        private static void eachBlock(blf_ctx c, ulong[] data, int blocks, Action<blf_ctx, ulong[]> cipher)
        {
            ulong[] block = new ulong[2];
            for (int i = 0; i < blocks; i++)
            {
                block[0] = data[2 * i];
                block[1] = data[2 * i + 1];
                cipher(c, block);
                data[2 * i] = block[0];
                data[2 * i + 1] = block[1];
            }
        }

        private static ulong f(blf_ctx c, ulong x)
        {
            // The four bytes of x, high byte first, pick one entry from each S box: (S0 + S1) XOR
            // S2, then + S3, each step modulo 2^32.
            ulong h = (c.S[0][(x >> 24) & 0xFF] + c.S[1][(x >> 16) & 0xFF]) & kWordMask;
            return ((h ^ c.S[2][(x >> 8) & 0xFF]) + c.S[3][x & 0xFF]) & kWordMask;
        }

        private static void encipher(blf_ctx c, ulong[] block)
        {
            // Each loop pass does two rounds, alternating halves, so no swap is needed inside the
            // loop; the closing swap comes from writing r to block[0].
            ulong l = (block[0] & kWordMask) ^ c.P[0];
            ulong r = block[1] & kWordMask;
            for (int i = 1; i <= kRounds; i += 2)
            {
                r ^= f(c, l) ^ c.P[i];
                l ^= f(c, r) ^ c.P[i + 1];
            }
            block[0] = r ^ c.P[kRounds + 1];
            block[1] = l;
        }

        private static void decipher(blf_ctx c, ulong[] block)
        {
            // Uses P in reverse order, from P[17] down to P[0], which undoes encipher.
            ulong l = (block[0] & kWordMask) ^ c.P[kRounds + 1];
            ulong r = block[1] & kWordMask;
            for (int i = kRounds; i >= 2; i -= 2)
            {
                r ^= f(c, l) ^ c.P[i];
                l ^= f(c, r) ^ c.P[i - 1];
            }
            block[0] = r ^ c.P[0];
            block[1] = l;
        }

        private static void initState(blf_ctx c)
        {
            for (int i = 0; i < kRounds + 2; i++)
            {
                c.P[i] = sPiWords[i];
            }
            for (int i = 0; i < 4; i++)
            {
                for (int n = 0; n < 256; n++)
                {
                    c.S[i][n] = sPiWords[kRounds + 2 + i * 256 + n];
                }
            }
        }

        /// <summary>
        /// Pi by Machin's formula, pi = 16 atan(1/5) - 4 atan(1/239), in fixed point with 64 guard
        /// bits, which outweigh the rounding of the few thousand series terms.
        /// </summary>
        private static uint[] piWords()
        {
            // 18 P words plus 1024 S words gives 1042 words, or 33344 fraction bits.
            int count = kRounds + 2 + 4 * 256;
            int bits = count * 32 + 64;
            BigInteger one = BigInteger.One << bits;
            BigInteger pi = 16 * atanInverse(5, one) - 4 * atanInverse(239, one);
            // Subtracting 3 leaves only the fraction, and the shift drops the guard bits.
            BigInteger fraction = (pi - 3 * one) >> 64;
            uint[] words = new uint[count];
            // Filled from the low end, so words[0] holds the first 32 bits after the point.
            for (int i = count - 1; i >= 0; i--)
            {
                words[i] = (uint)(fraction & kWordMask);
                fraction >>= 32;
            }
            return words;
        }

        private static BigInteger atanInverse(int x, BigInteger one)
        {
            // Sums atan(1/x) = 1/x - 1/(3x^3) + 1/(5x^5) - ..., with term holding one/x^(2k+1)
            // truncated; the loop ends once term truncates to zero.
            BigInteger term = one / x;
            BigInteger sum = term;
            int x2 = x * x;
            for (int k = 1; !term.IsZero; k++)
            {
                term /= x2;
                BigInteger part = term / (2 * k + 1);
                sum += (k % 2 == 1) ? -part : part;
            }
            return sum;
        }
    }
}
