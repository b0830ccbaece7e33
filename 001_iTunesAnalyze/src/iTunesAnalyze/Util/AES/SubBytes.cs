/*
 * The AES S-box used by Encryption and KeyExpansion: each byte is replaced by its inverse in
 * GF(2^8) (modulo x^8 + x^4 + x^3 + x + 1, with 0 kept as 0) followed by the affine map with 0x63.
 * The table is built once from that rule.
 */
namespace iTunesAnalyze.Util.AES
{
    public class SubBytes
    {
        private static readonly int[] Sbox = BuildSbox();

        public static int GetSubByte(int b)
        {
            return Sbox[b & 0xFF];
        }

        private static int[] BuildSbox()
        {
            int[] box = new int[256];
            for (int i = 0; i < 256; i++)
            {
                int inv = 0;
                for (int j = 1; j < 256 && i != 0; j++)
                {
                    if (MixColumn.Multiply(i, j) == 1) { inv = j; break; }
                }
                int s = inv;
                for (int k = 1; k < 5; k++)
                {
                    s ^= ((inv << k) | (inv >> (8 - k))) & 0xFF;
                }
                box[i] = s ^ 0x63;
            }
            return box;
        }
    }
}
