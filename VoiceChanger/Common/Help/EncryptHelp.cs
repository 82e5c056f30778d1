/*
 * Encrypts the text of the app's data files (catalogues, favourites, recent and own sounds) and
 * reads it back: AES in CBC mode with a key made from the app's own passphrase and a new random IV
 * for each call, written as Base64 of IV followed by cipher text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VoiceChanger.Common.Help
{
    public static class EncryptHelp
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("TorlavexVoiceChange.data"));

        public static string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.GenerateIV();
            using var output = new MemoryStream();
            output.Write(aes.IV, 0, aes.IV.Length);
            using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                var data = Encoding.UTF8.GetBytes(text ?? "");
                crypto.Write(data, 0, data.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }

        public static string Decrypt(string encrypted)
        {
            var data = Convert.FromBase64String(encrypted.Trim());
            using var aes = Aes.Create();
            aes.Key = Key;
            var iv = new byte[16];
            Array.Copy(data, iv, 16);
            aes.IV = iv;
            using var crypto = new CryptoStream(new MemoryStream(data, 16, data.Length - 16), aes.CreateDecryptor(), CryptoStreamMode.Read);
            using var reader = new StreamReader(crypto, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
