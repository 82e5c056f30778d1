/*
 * A noise-suppression choice: list position, display text and the threshold passed to the noise
 * filter.
 */
namespace VoiceChanger.Core.Models;

public class NoiseLevel
{
    public int Index { get; set; }
    public string Display { get; set; }
    public float Value { get; set; }
}
