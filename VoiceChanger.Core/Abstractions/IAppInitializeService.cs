/*
 * Single-method contract for running the app's initialization step.
 */
namespace VoiceChanger.Core.Abstractions;

public interface IAppInitializeService
{
    void AppInitialize();
}
