/*
 * The AES MixColumns step over a 16-byte state held column by column (state[4c + r] is row r of
 * column c, the layout ShiftRows in Encryption uses): each column is multiplied in GF(2^8) by the
 * fixed matrix rows (2 3 1 1), (1 2 3 1), (1 1 2 3), (3 1 1 2).
 */
namespace iTunesAnalyze.Util.AES
{
    public class MixColumn
    {
        public static int[] GetMixColumn(int[] state)
        {
            int[] result = new int[16];
            for (int c = 0; c < 4; c++)
            {
                int a0 = state[4 * c], a1 = state[4 * c + 1], a2 = state[4 * c + 2], a3 = state[4 * c + 3];
                result[4 * c] = Multiply(a0, 2) ^ Multiply(a1, 3) ^ a2 ^ a3;
                result[4 * c + 1] = a0 ^ Multiply(a1, 2) ^ Multiply(a2, 3) ^ a3;
                result[4 * c + 2] = a0 ^ a1 ^ Multiply(a2, 2) ^ Multiply(a3, 3);
                result[4 * c + 3] = Multiply(a0, 3) ^ a1 ^ a2 ^ Multiply(a3, 2);
            }
            return result;
        }

        /// <summary>
        /// Product of two bytes in GF(2^8) modulo x^8 + x^4 + x^3 + x + 1.
        /// </summary>
        public static int Multiply(int a, int b)
        {
            int p = 0;
            for (; b != 0; b >>= 1)
            {
                if ((b & 1) != 0) p ^= a;
                a = ((a << 1) ^ ((a & 0x80) != 0 ? 0x1B : 0)) & 0xFF;
            }
            return p;
        }
    }
}
