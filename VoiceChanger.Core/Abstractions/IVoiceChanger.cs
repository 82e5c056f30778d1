/*
 * A real-time voice changing engine: StartAsync begins processing with the given preset and
 * StopAsync ends it.
 */
using System.Threading.Tasks;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Abstractions;

public interface IVoiceChanger
{
    Task StartAsync(VoiceItem item);
    Task StopAsync();
}
