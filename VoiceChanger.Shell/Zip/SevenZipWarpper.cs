/*
 * Unpacks the downloaded model archives (.zip) into a folder with the framework's zip support, on
 * a worker thread. Each entry goes to its relative path under the folder, replacing a file of the
 * same name; isContinue is asked before each entry, and false stops the unpack. onCompleted gets
 * true only when every entry was written; a failure is passed to onError first.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace VoiceChanger.Zip.SevenZipWarpper
{
    public class ArchiveFile
    {
        public string FilePath { get; set; }
    }

    public static class SevenZip
    {
        public static Task TryDecompress(ArchiveFile archiveFile, string outputDirectory, Action<string> onEntry,
            Action<Exception> onError, Func<bool> isContinue, Action<bool> onCompleted)
        {
            return Task.Run(() =>
            {
                bool ok;
                try
                {
                    using (var zip = ZipFile.OpenRead(archiveFile.FilePath))
                    {
                        foreach (var entry in zip.Entries)
                        {
                            if (isContinue?.Invoke() == false)
                                break;
                            string target = Path.Combine(outputDirectory, entry.FullName);
                            if (entry.FullName.EndsWith("/"))
                            {
                                Directory.CreateDirectory(target);
                                continue;
                            }
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                            onEntry?.Invoke(entry.FullName);
                        }
                        ok = isContinue?.Invoke() != false;
                    }
                }
                catch (Exception ex)
                {
                    onError?.Invoke(ex);
                    ok = false;
                }
                onCompleted?.Invoke(ok);
            });
        }
    }
}
