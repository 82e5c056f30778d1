/*
 * Where AI voice inference runs: on the CPU, a GPU, an NVIDIA GPU, or through CUDA.
 */
namespace VoiceChanger.Core.Enums;

public enum AiInferType
{
    Cpu,
    Gpu,
    NGpu,
    CUDA
}
