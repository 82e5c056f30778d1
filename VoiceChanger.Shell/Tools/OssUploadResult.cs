/*
 * Carries the outcome of one storage upload: success flag, object name and error text.
 */
namespace VoiceChanger.Shell.Tools;

public class OssUploadResult
{
    public bool Success { get; set; }

    public string ObjectName { get; set; }

    public string ErrorMessage { get; set; }
}
