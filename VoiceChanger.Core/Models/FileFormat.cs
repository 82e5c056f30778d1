/*
 * An output file format choice: its number and its extension, shown as text.
 */
namespace VoiceChanger.Core.Models;

public class FileFormat
{
    public int Value { get; set; }
    public string Display { get; set; }
}
