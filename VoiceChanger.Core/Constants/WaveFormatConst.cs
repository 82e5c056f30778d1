/*
 * Audio format constants for 16 kHz, 16-bit mono PCM, which works out to 16000 × 2 × 1 = 32000
 * bytes per second.
 */
namespace VoiceChanger.Core.Constants;

public class WaveFormatConst
{
    public const int SampleRate = 16000;

    public const int Bits = 16;

    public const int Channels = 1;
}
