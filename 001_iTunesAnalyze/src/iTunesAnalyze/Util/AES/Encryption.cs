/*
 * Encrypts a string with an AES round structure over 16-byte blocks, using a round-key table
 * shaped like KeyExpansion's result, one row of 16 values per round key. The string is lower-cased
 * and space-padded. Each block is XORed with row 0, passed through key.GetLength(0) - 2 full
 * rounds, and finished with a round that skips the column mix. The result holds one row of ints
 * per block.
 */
using System;
using System.Linq;
using System.Text;

namespace iTunesAnalyze.Util.AES
{
    public class Encryption
    {
        public static int[,] Getencryption(String str, int[,] key)
        {
            str = str.ToLower();

            //string to byte数组
            StringBuilder padded = new StringBuilder(str);
            // Padding goes up to a multiple of 32: ASCII input of 20 bytes gets 12 spaces (32) and
            // 40 bytes get 24 (64), while 48 bytes already divide by 16 and stay 3 blocks; an
            // empty string yields an empty result.
            if (Encoding.Default.GetByteCount(str) % 16 != 0)
            {
                int r = Encoding.Default.GetByteCount(str);
                for (int i = 0; i < 32 - r % 32; i++)
                {
                    padded = padded.Append(" ");
                }
            }

            byte[] bs = Encoding.Default.GetBytes(padded.ToString());


            int[] k = new int[16];
            int[,] Data = new int[bs.Length / 16, 16];
            int[,] outData = new int[bs.Length / 16, 16];
            int[] cipher = new int[16];



            StringBuilder bin = new StringBuilder(100000);



            for (int i = 0; i < bs.Length; i++)
            {
                for (int j = 7; j >= 0; j--)
                {
                    int t = (bs[i] >> j) & 1;
                    bin = bin.Append(t);

                }

            }


            for (int i = 0; i < Data.GetLength(0); i++)
            {
                for (int j = 0; j < 16; j++)
                {
                    // The bit-string round trip reproduces the bytes, so Data[i, j] equals bs[i *
                    // 16 + j].
                    Data[i, j] = Convert.ToInt32(bin.ToString(j * 8 + i * 128, 8), 2);
                }
            }



            for (int n = 0; n < Data.GetLength(0); n++)
            {


                for (int i = 0; i < 16; i++)
                {
                    k[i] = key[0, i];
                    cipher[i] = Data[n, i];

                }

                cipher = AddRoundKey(cipher, k);

                // With the 11 rows of a 128-bit key this runs 9 full rounds; row 0 was applied
                // above and the last row is kept for the final round.
                for (int i = 0; i < key.GetLength(0) - 2; i++)
                {
                    for (int j = 0; j < 16; j++)
                    {
                        k[j] = key[i + 1, j];
                    }

                    for (int j = 0; j < cipher.Length; j++)
                    {
                        cipher[j] = SubBytes.GetSubByte(cipher[j]);
                    }

                    cipher = ShiftRows(cipher);


                    cipher = MixColumn.GetMixColumn(cipher);

                    cipher = AddRoundKey(cipher, k);

                }

                for (int i = 0; i < 16; i++)
                {
                    k[i] = key[key.GetLength(0) - 1, i];
                }

                for (int i = 0; i < cipher.Length; i++)
                {
                    cipher[i] = SubBytes.GetSubByte(cipher[i]);
                }

                cipher = ShiftRows(cipher);

                cipher = AddRoundKey(cipher, k);

                for (int i = 0; i < 16; i++)
                {
                    // Copied out because cipher and k are reused for the next block.
                    outData[n, i] = cipher[i];
                }


            }

            return outData;
        }

        /// <summary>
        /// XORs in place and returns the same array.
        /// </summary>
        public static int[] AddRoundKey(int[] cipher, int[] key)
        {
            for (int i = 0; i < 16; i++)
            {
                cipher[i] = cipher[i] ^ key[i];
            }
            return cipher;
        }
        /// <summary>
        /// State is column-major: index i is row i % 4, column i / 4. Row r rotates left by r
        /// columns, e.g. buf[1] = cipher[5] and buf[13] = cipher[1].
        /// </summary>
        public static int[] ShiftRows(int[] cipher)
        {
            int[] buf = new int[16];
            for (int i = 0; i < 16; i++)
            {
                if (i % 4 == 0)
                 {
                    buf[i] = cipher[i];
                }

                if (i % 4 == 1)
                {
                    buf[i] = cipher[(i + 4) % 16];
                }

                if (i % 4 == 2)
                {
                    buf[i] = cipher[(i + 8) % 16];
                }

                if (i % 4 == 3)
                {
                    buf[i] = cipher[(i + 12) % 16];
                }

            }
            return buf;


        }
    }
}
