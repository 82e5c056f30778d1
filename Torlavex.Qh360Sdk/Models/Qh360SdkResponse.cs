/*
 * Base class for the SDK's JSON replies. It carries the shared errno and errmsg fields, and it
 * fills itself, including any subclass fields, from the reply text pointer that SDK360_GetBody
 * returns.
 */
namespace Torlavex.Qh360Sdk.Models
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization.Json;
    using System.Text;

    /// <summary>
    /// 360 SDK 通用响应.
    /// </summary>
    public class Qh360SdkResponse
    {
        public string errmsg
        {
            get; set;
        }

        public int errno
        {
            get; set;
        }

        /// <summary>
        /// 复制 <see cref="System.IntPtr"/> 应答.
        /// </summary>
        /// <typeparam name="T">获得的数据类型.</typeparam>
        /// <param name="response">360 SDK 返回的响应.</param>
        public void CopyFromIntPtrResponse<T>(nint response)
            where T : Qh360SdkResponse
        {
            // A zero pointer leaves every property as it was, so a new object keeps errno 0.
            if (response == IntPtr.Zero)
            {
                return;
            }

            try
            {
                // Reads UTF-16 up to the first null character. The text is then re-encoded as
                // UTF-8, because the serializer reads a byte stream.
                var str = Marshal.PtrToStringUni(response);
                var serializer = new DataContractJsonSerializer(typeof(T));

                // 将JSON字符串转换为MemoryStream
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(str!)))
                {
                    // 反序列化JSON数据到对象中
                    var obj = (T)serializer.ReadObject(ms);
                    // Copies every writable public property of T from the parsed object onto this
                    // one, including the inherited errno and errmsg. T must be this object's type
                    // or one of its base types; otherwise SetValue throws, and the catch reports
                    // it as errno -1.
                    foreach (var prop in typeof(T).GetProperties())
                    {
                        if (prop.CanWrite)
                        {
                            var value = prop.GetValue(obj);
                            prop.SetValue(this, value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here with errno -1 and the exception message in errmsg,
                // whether the cause is malformed JSON, a type mismatch or a wrong T.
                errno = -1;
                errmsg = "反序列化失败: " + ex.Message;
            }
        }
    }
}
