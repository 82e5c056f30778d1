/*
 * FMOD settings of a preset; the preset data carries them, no code reads a field.
 */
namespace VoiceChanger.Core.Models;

public class FModSettings
{
}
