/*
 * Maps an image file's extension to the content type sent with an upload, and checks the extension
 * against a whitelist.
 */
using System;
using System.Collections.Generic;

namespace VoiceChanger.Shell.Tools
{
    public static class OssContentTypeHelper
    {
        // 支持的图片格式白名单
        public static readonly List<string> SupportImageFormat = new List<string>
        {
            ".jpeg",
            ".jpg",
            ".png",
            ".bmp"
        };

        public static string GetContentType(string filePath)
        {
            // Extensions are compared in lower case. A null path gives a null extension, which
            // like any unknown extension falls through to application/octet-stream.
            string extension = System.IO.Path.GetExtension(filePath)?.ToLower();

            return extension switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".bmp" => "image/bmp",
                _ => "application/octet-stream"
            };
        }

        /// <summary>
        /// 判断文件类型是否支持(只支持 JPEG, PNG, BMP等常见图片格式)
        /// </summary>
        public static bool IsSupportImage(string filePath)
        {
            string extension = System.IO.Path.GetExtension(filePath)?.ToLower();
            // A file with no extension gives false. This check uses SupportImageFormat, while
            // GetContentType keeps its own mapping, so adding a format means editing both.
            return !string.IsNullOrEmpty(extension) && SupportImageFormat.Contains(extension);
        }
    }
}
