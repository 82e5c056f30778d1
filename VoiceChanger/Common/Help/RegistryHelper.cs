/*
 * Reads and writes named values under a registry key of the current user. An empty key path means
 * the app's own key, AppInfo.AppRegPath.
 */
using Microsoft.Win32;
using System;

namespace VoiceChanger.Common.Help
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Returns the stored value converted to T, or defaultValue when the key or value is missing or
        /// cannot be read.
        /// </summary>
        public static T GetValue<T>(string name, T defaultValue, string keyPath = "")
        {
            try
            {
                object value = Registry.GetValue(KeyPath(keyPath), name, null);
                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        public static void SetValue<T>(string name, T value, string keyPath = "")
        {
            Registry.SetValue(KeyPath(keyPath), name, value);
        }

        private static string KeyPath(string keyPath) => string.IsNullOrEmpty(keyPath) ? AppInfo.Current.AppRegPath : keyPath;
    }
}
