/*
 * Exposes one bool-returning check for the ONNX model download.
 */
namespace VoiceChanger.Core.Abstractions;

public interface IOnnxFileService
{
    bool CheckDownloadVec762Onnx();
}
