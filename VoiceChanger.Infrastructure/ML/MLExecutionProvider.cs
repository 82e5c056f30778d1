/*
 * Where ONNX Runtime runs the voice models: the CPU, or the CUDA provider on a chosen GPU.
 */
namespace VoiceChanger.Infrastructure.ML
{
    public enum MLExecutionProvider
    {
        CPU,
        CUDA
    }
}
