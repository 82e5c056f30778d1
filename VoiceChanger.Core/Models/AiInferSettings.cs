/*
 * AI inference settings of a preset: the model's sample rate, the preset pitch shift in
 * semitones, and the model file (configured path, or a path relative to a workshop pack).
 */
namespace VoiceChanger.Core.Models;

public class AiInferSettings
{
    public int AiInfer_SampleRate { get; set; }
    public double SoundTouch_PitchSemiTones { get; set; }
    public string ModelFilePath { get; set; }
    public string ModelPath { get; set; }
}
