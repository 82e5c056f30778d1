/*
 * Read-only app identity and service values supplied by a host implementation. The casts in
 * IAppConfigProviderEx reach its optional pay, Sem and store facets.
 */
using Torlavex.Models.App;
using System;

namespace VoiceChanger.Core.Abstractions;

public interface IAppConfigProvider
{
    string AppIconUri { get; }
    
    string AppName { get; }
    
    string Version { get; }
    
    string Package { get; }

    PublishPlatform Platform { get; }

    string WonderfulApiKey { get; }
    
    string ABTestDownloadUrl { get;}
}
