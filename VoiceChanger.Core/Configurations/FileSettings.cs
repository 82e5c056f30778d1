/*
 * Observable settings for file voice conversion: the chosen VoiceItem, the save folder and the
 * output format. The save folder defaults to the user's Personal folder.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Configurations;

public partial class FileSettings: ObservableObject
{
    [ObservableProperty]
    private VoiceItem _fileVoiceItem;

    [ObservableProperty]
    private string _fileSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

    [ObservableProperty]
    private FileFormat _fileFormat;
}
