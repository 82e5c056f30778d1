using System;
using System.IO;
using System.Text;

namespace VoiceChanger.Common.Help
{
    public class AlphaNumericObfuscator
    {
        /// <summary>
        /// Encoding and decoding share this key; its 11 UTF-8 bytes repeat across the input, so
        /// byte i is XORed with key byte i % 11.
        /// </summary>
        private const string FixedKey = "AudioKey789";
        private const char PlusReplacement = 'A';
        private const char SlashReplacement = 'B';
        private const char EqualsReplacement = 'C';

        public static string Obfuscate(string input)
        {
            // Null and empty input come back unchanged instead of being encoded.
            if (string.IsNullOrEmpty(input)) return input;

            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] keyBytes = Encoding.UTF8.GetBytes(FixedKey);
            byte[] resultBytes = new byte[inputBytes.Length];

            for (int i = 0; i < inputBytes.Length; i++)
            {
                // XOR with the same key byte undoes itself, which is why the decode loops use an
                // identical step; input byte 12 pairs with key byte 12 % 11 = 1.
                resultBytes[i] = (byte)(inputBytes[i] ^ keyBytes[i % keyBytes.Length]);
            }

            string base64 = Convert.ToBase64String(resultBytes);
            // Base64 of n bytes has 4 × ceil(n / 3) characters: 5 bytes give 8 characters ending
            // in one = sign, which becomes C.
            return base64.Replace('+', PlusReplacement)
                        .Replace('/', SlashReplacement)
                        .Replace('=', EqualsReplacement);
        }
        public static string subObfuscate(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;

            // Lowercasing comes before the file name is taken, so C:\Apps\Game.EXE and game.exe
            // both encode from game and give the same result.
            var processName= Path.GetFileNameWithoutExtension(input.ToLower());

            input = processName;
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] keyBytes = Encoding.UTF8.GetBytes(FixedKey);
            byte[] resultBytes = new byte[inputBytes.Length];

            for (int i = 0; i < inputBytes.Length; i++)
            {
                resultBytes[i] = (byte)(inputBytes[i] ^ keyBytes[i % keyBytes.Length]);
            }

            string base64 = Convert.ToBase64String(resultBytes);
            return base64.Replace('+', PlusReplacement)
                        .Replace('/', SlashReplacement)
                        .Replace('=', EqualsReplacement);
        }
        private static string CustomDeobfuscate(string obfuscated)
        {
            try
            {
                // 还原字符替换
                string base64 = obfuscated.Replace(PlusReplacement, '+')
                                        .Replace(SlashReplacement, '/')
                                        .Replace(EqualsReplacement, '=');

                // 补齐Base64长度（原逻辑保留）
                int padding = (4 - base64.Length % 4) % 4;
                // Adds (4 - length % 4) % 4 signs: a 10-character string gains 2, and a multiple
                // of four gains none.
                base64 += new string('=', padding);

                // Text that is still not valid Base64 throws FormatException here; the catch
                // writes the message to the console and returns an empty string.
                byte[] resultBytes = Convert.FromBase64String(base64);
                byte[] keyBytes = Encoding.UTF8.GetBytes(FixedKey);
                byte[] inputBytes = new byte[resultBytes.Length];

                // XOR解密
                for (int i = 0; i < resultBytes.Length; i++)
                {
                    inputBytes[i] = (byte)(resultBytes[i] ^ keyBytes[i % keyBytes.Length]);
                }

                // Encoding.UTF8 replaces byte sequences that are not valid UTF-8 with replacement
                // characters rather than throwing.
                return Encoding.UTF8.GetString(inputBytes);
            }
            catch (Exception ex)
            {
                Console.WriteLine("解密失败：" + ex.Message);
                return string.Empty;
            }
        }

        public static string DecryptAriaExample(string obfuscated)
        {
            try
            {
                // 还原字符替换
                string base64 = obfuscated.Replace(PlusReplacement, '+')
                                        .Replace(SlashReplacement, '/')
                                        .Replace(EqualsReplacement, '=');

                // 补齐Base64长度（原逻辑保留）
                int padding = (4 - base64.Length % 4) % 4;
                base64 += new string('=', padding);

                byte[] resultBytes = Convert.FromBase64String(base64);
                byte[] keyBytes = Encoding.UTF8.GetBytes(FixedKey);
                byte[] inputBytes = new byte[resultBytes.Length];

                // XOR解密
                for (int i = 0; i < resultBytes.Length; i++)
                {
                    inputBytes[i] = (byte)(resultBytes[i] ^ keyBytes[i % keyBytes.Length]);
                }

                return Encoding.UTF8.GetString(inputBytes);
            }
            catch (Exception ex)
            {
                Console.WriteLine("解密失败：" + ex.Message);
                return string.Empty;
            }
        }
    }


}
