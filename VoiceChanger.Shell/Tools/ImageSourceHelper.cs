/*
 * Turns several kinds of input into WPF image sources: relative or absolute URIs, base64 text, raw
 * bytes, the shell icon tied to a file, and QR code text. Base64 input is decoded and then shares
 * BytesToImageSource with raw bytes. QR text is drawn as a System.Drawing bitmap, which
 * BitmapToBitmapImage re-encodes as PNG into a BitmapImage. Base64ToImageSource, GetBitImageSource
 * and BytesToImageSource catch every exception and return null, so callers must check for null.
 * The other methods let exceptions reach the caller.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Icon = System.Drawing.Icon;
using Bitmap = System.Drawing.Bitmap;
using QRCoder;
using VoiceChanger.Core;

namespace VoiceChanger.Shell.Tools
{
    public static class ImageSourceHelper
    {
        public static BitmapSource LoadImageFromRelativePath(string relativeImagePath)
        {
            // Unlike GetBitImageSource, nothing here is caught, so a path that cannot be loaded
            // throws to the caller.
            Uri imageUrl = new Uri(relativeImagePath, UriKind.Relative);
            BitmapImage bitmapSource = new BitmapImage();
            bitmapSource.BeginInit();
            bitmapSource.UriSource = imageUrl;
            bitmapSource.EndInit();
            return bitmapSource;
        }

        /// <summary>
        /// Returns the shell icon tied to a file, scaled to size when one is given; a default Size
        /// keeps the icon's own dimensions. Null, empty or missing paths return null.
        /// </summary>
        public static BitmapSource PathToIcon(string filePath, Size size = default)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;
            BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            if (size != default)
            {
                sizeOptions = BitmapSizeOptions.FromWidthAndHeight((int)size.Width, (int)size.Height);
            }

            if (!System.IO.File.Exists(filePath))
            {
                // A path that doesn't exist may end in an icon-index suffix, so it is cut at the
                // last comma. For example "C:\app.exe,0" becomes "C:\app.exe". The search starts
                // at Length - 2, so a comma in the last character is ignored.
                int index = filePath.LastIndexOf(",", filePath.Length - 2, StringComparison.Ordinal);
                if (index >= 0)
                    filePath = filePath.Substring(0, index);
            }

            if (!System.IO.File.Exists(filePath))
                return null;

            using (Icon icon = Icon.ExtractAssociatedIcon(filePath))
            {
                // The Icon is disposed when the using block ends, after
                // CreateBitmapSourceFromHIcon has built the BitmapSource from its handle.
                return icon == null ? null : Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, sizeOptions);
            }
        }

        /// <summary>
        /// base64转图片
        /// </summary>
        /// <param name="baseStr"></param>
        /// <returns></returns>
        public static ImageSource Base64ToImageSource(string baseStr)
        {
            try
            {
                // Malformed base64 throws FormatException. The catch below turns it into null, the
                // same result as bytes that are not a decodable image.
                byte[] imgBytesIn = Convert.FromBase64String(baseStr);
                return BytesToImageSource(imgBytesIn);
            }
            catch (Exception)
            {
                return null;
            }


        }

        public static BitmapImage GetBitImageSource( string path)
        {
            try
            {
                BitmapImage bitmap_img = new BitmapImage();
                bitmap_img.BeginInit();
                // new Uri(path) needs an absolute URI or a full file path. A relative path throws
                // UriFormatException, and the method returns null.
                bitmap_img.UriSource = new Uri(path);
                bitmap_img.EndInit();

                return bitmap_img;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 字节转图片
        /// </summary>
        /// <param name="imgData"></param>
        /// <returns></returns>
        public static ImageSource BytesToImageSource(byte[] imgData)
        {
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                System.IO.MemoryStream stream = new System.IO.MemoryStream(imgData);
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                // Decoding errors raised by EndInit are caught below and returned as null.
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception)
            {
                return null;
            }

        }


        /// <summary>
        /// 二维码转位图
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static BitmapImage BitmapToBitmapImage(Bitmap bmp)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // Re-encodes the GDI+ bitmap as PNG so that WPF can decode it. bmp is not disposed
            // here; the caller keeps ownership of it.
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // Save leaves the position at the end; the decoder reads from the current position.
            ms.Position = 0;
            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.StreamSource = ms;
            bitmapimage.EndInit();
            return bitmapimage;
        }

        /// <summary>
        /// 二维码转图片资源
        /// </summary>
        /// <param name="qrcodeStr"></param>
        /// <returns></returns>
        public static ImageSource QRcodeStrToImageSource(string qrcodeStr)
        {
            using QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // ECC level Q lets about a quarter of the symbol be damaged and still scan.
            using QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrcodeStr, QRCodeGenerator.ECCLevel.Q);
            using QRCode qrCode = new QRCode(qrCodeData);
            // Draws each QR module as a 4 by 4 block of pixels; the PNG copy outlives the bitmap.
            using Bitmap img = qrCode.GetGraphic(4);
            return BitmapToBitmapImage(img);
        }
    }
}
