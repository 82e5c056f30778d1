/*
 * Keeps a store authorization result in the current user's registry as a DPAPI-protected marker
 * string, so it can be checked later without asking the store again. WriteAuthCache protects and
 * stores the marker, ReadAuthCache decrypts it and checks its prefix, and ClearAuthCache removes
 * it. All three swallow errors, and a failed read reports false.
 */
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Text;
using VoiceChanger.Core.Abstractions;

namespace VoiceChanger.Infrastructure
{
    public class SteamAuthCacheService : ISteamAuthCacheService
    {
        private const string RegistryPath = @"Software\Wallpaper\State";
        private const string RegistryValueName = "s_auth_ticket";
        /// <summary>
        /// Protect and Unprotect must get this same entropy, or Unprotect throws
        /// CryptographicException.
        /// </summary>
        private static readonly byte[] Entropy = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public void WriteAuthCache()
        {
            try
            {
                // On read only the prefix is checked; the timestamp is stored but never compared.
                var stateString = $"authorized_on:{DateTime.UtcNow:o}";
                byte[] stateBytes = Encoding.UTF8.GetBytes(stateString);
                // CurrentUser scope means only the same Windows user account can decrypt the blob.
                byte[] encryptedBlob = ProtectedData.Protect(stateBytes, Entropy, DataProtectionScope.CurrentUser);
                string base64BlobString = Convert.ToBase64String(encryptedBlob);
                RegistryKey rootKey = Registry.CurrentUser.CreateSubKey(RegistryPath);
                rootKey?.SetValue(RegistryValueName, base64BlobString);
                rootKey?.Close();
            }
            catch (Exception)
            {
            }
        }

        public bool ReadAuthCache()
        {
            try
            {
                RegistryKey rootKey = Registry.CurrentUser.OpenSubKey(RegistryPath);
                if (rootKey == null)
                    return false;
                string? value = rootKey.GetValue(RegistryValueName)?.ToString();
                rootKey.Close();
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }
                // A value that is not valid Base64 throws FormatException. The general catch
                // handles it and leaves the stored value in place.
                byte[] encryptedBlob = Convert.FromBase64String(value);
                byte[] decryptedBytes = ProtectedData.Unprotect(encryptedBlob, Entropy, DataProtectionScope.CurrentUser);
                string decryptedState = Encoding.UTF8.GetString(decryptedBytes);
                if (decryptedState.StartsWith("authorized_on:"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (CryptographicException)
            {
                // A decryption failure, for example a blob copied from another account, deletes
                // the stored value, so later reads find nothing.
                ClearAuthCache();
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void ClearAuthCache()
        {
            try
            {
                RegistryKey? rootKey = Registry.CurrentUser.OpenSubKey(RegistryPath, writable: true);
                // Passing false makes the delete do nothing when the value is already gone.
                rootKey?.DeleteValue(RegistryValueName, false);
            }
            catch (Exception)
            {
            }
        }
    }
}
