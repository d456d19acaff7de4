/*
 * Holds Blowfish context state: four 256-entry S tables and a P array of 28 entries.
 */
namespace FootageVideoConverter
{
    class blf_ctx
    {
        public ulong[][] S = new ulong[4][];
        public ulong[] P = new ulong[4 + 16 + 8];
        public blf_ctx()
        {
            for (int i = 0; i < S.Length; i++)
                S[i] = new ulong[256];
        }
    }
}
