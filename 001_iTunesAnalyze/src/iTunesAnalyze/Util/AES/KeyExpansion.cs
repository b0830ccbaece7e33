/*
 * Expands an AES key string into round keys in the layout Encryption.Getencryption reads: row r
 * holds the 16 bytes of round key r. The lower-cased string's bytes are split into 4-byte words,
 * extended by the AES key schedule with SubBytes and the Rcon constants, then regrouped four words
 * per row.
 */
using System;
using System.Linq;
using System.Text;

namespace iTunesAnalyze.Util.AES
{
    public class KeyExpansion
    {
        /// <summary>
        /// Round constants for each word i with i % Nk == 0, indexed by i / Nk, which starts at 1,
        /// so row 0 is never read.
        /// </summary>
        public static int[,] Rcon = new int[,]
        {
            {0x00,0x00,0x00,0x00},
            {0x01,0x00,0x00,0x00},
            {0x02,0x00,0x00,0x00},
            {0x04,0x00,0x00,0x00},
            {0x08,0x00,0x00,0x00},
            {0x10,0x00,0x00,0x00},
            {0x20,0x00,0x00,0x00},
            {0x40,0x00,0x00,0x00},
            {0x80,0x00,0x00,0x00},
            {0x1B,0x00,0x00,0x00},
            {0x36,0x00,0x00,0x00},
        };
        public static int[,] GetKeyExpansion(String str)
        {
            str = str.ToLower();

            //key to binary数组
            byte[] bs = Encoding.Default.GetBytes(str);
            StringBuilder bin = new StringBuilder(128);

            // 系统参数定义
            int column = 4;                     // Nb
            // Byte count over 4, truncated: a 17-byte key counts as 4 words and its last byte is
            // ignored. Only 4, 6 and 8 set a round count; otherwise keynum stays 0, and a count
            // above 4 then overruns current_key's four rows in the copy below and throws
            // IndexOutOfRangeException.
            int keylength = bs.Length / 4;           // Nk
            int keynum = 0;

            // key expansion中的参数定义
            int[,] current_key;
            int[,] expansion_key;
            int[] temp;

            switch (keylength)
            {
                case 4:
                    keynum = 10;
                    break;
                case 6:
                    keynum = 12;
                    break;
                case 8:
                    keynum = 14;
                    break;
                default:
                    break;
            }

            current_key = new int[column * (keynum + 1), column];
            expansion_key = new int[keynum + 1, 16];
            temp = new int[4];

            // key to binary
            for (int i = 0; i < bs.Length; i++)
            {
                for (int j = 7; j >= 0; j--)
                {
                    int t = (bs[i] >> j) & 1;
                    bin.Append(t);
                }
            }


            for (int i = 0; i < keylength; i++)
            {
                for (int j = 0; j < column; j++)
                {
                    current_key[i, j] = Convert.ToInt32(bin.ToString(8 * j + i * 32, 8), 2);
                }
            }

            for (int i = keylength; i < column * (keynum + 1); i++)
            {
                temp[0] = current_key[i - 1, 0];
                temp[1] = current_key[i - 1, 1];
                temp[2] = current_key[i - 1, 2];
                temp[3] = current_key[i - 1, 3];

                for (int j = 0; j < column; j++)
                {
                    if (i % keylength == 0)
                    {
                        // Every Nk-th word takes the previous word rotated by one byte,
                        // substituted and XORed with Rcon; for 256-bit keys the word at i % 8 == 4
                        // is substituted without rotation.
                        temp[j] = SubBytes.GetSubByte(current_key[i - 1, (j + 1) % 4]) ^ Rcon[i / keylength, j];
                    }
                    else if (keylength > 6 && i % keylength == 4)
                    {
                        temp[j] = SubBytes.GetSubByte(current_key[i - 1, j]);
                    }
                    current_key[i, j] = temp[j] ^ current_key[i - keylength, j];
                }

            }

            for (int i = 0; i < keynum + 1; i++)
            {
                for (int j = 0; j < 16; j++)
                {
                    // Flat index j maps to word j / 4, byte j % 4 of the round; e.g. j = 5 in row
                    // 2 is byte 1 of word 9.
                    expansion_key[i, j] = current_key[j / 4 + i * 4, j % 4];
                }

            }


            return expansion_key;
        }


    }
}
