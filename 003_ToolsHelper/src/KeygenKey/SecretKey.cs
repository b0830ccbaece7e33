/*
 * Holds four shared character tables of key material, each built from a string literal when the
 * class is first used.
 */
namespace ToolsHelper.KeygenKey
{
     public static class SecretKey
    {
        static public char[] main = "MAIN_KEY_PLACEHOLDER".ToCharArray();
        static public char[] key1 = "KEY1_PLACEHOLDER".ToCharArray();
        static public char[] key2 = "KEY2_PLACEHOLDER".ToCharArray();
        static public char[] key3 = "KEY3_PLACEHOLDER".ToCharArray();
    }
}
