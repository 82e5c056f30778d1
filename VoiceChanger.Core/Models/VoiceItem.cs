/*
 * A bindable voice preset: observable fields drive the UI, plain properties carry preset data and
 * engine settings, and JSON-ignored members hold behaviour that exists only at runtime. Each
 * change to AddKeyWord unregisters the hotkey held under this item's Id, then parses the new text
 * into modifiers and a key and registers it with the hook service. The hook service starts as the
 * shared Instance and can be replaced through InjectHookService, which replays the current hotkey
 * on the new service. ShortcutCommand forwards to whatever ExecuteSelectCommand delegate the owner
 * assigns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VoiceChanger.Core.Enums;
using System.Windows.Input;
using VoiceChanger.Shell;
using VoiceChanger.Shell.Models;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Core.Shortcut;

namespace VoiceChanger.Core.Models;

public partial class VoiceItem : ViewModelBase
{
    public string Id { get; set; } = null;
    [ObservableProperty] private string title = null;

    [ObservableProperty] private string authorName;


    /// <summary>
    /// Default cover pack URI, shown until a real cover path is assigned.
    /// </summary>
    [ObservableProperty] private string _cover = @"pack://application:,,,/VoiceChanger.Shell;component/Images/img_default.png";

    [ObservableProperty] private string _fileName;

    public string Risk { get; set; }

    public bool IsFree { get; set; } = false;
    public string RealFileName;

    public string RecordFileName;

    public VoiceType VoiceType { get; set; }

    public int Sort { get; set; }

    public SoundTouchSettings SoundTouchSettings { get; set; }

    public FModSettings FModSettings { get; set; }

    public AiInferSettings AiInferSettings { get; set; }

    public string[] Categories { get; set; }

    public string Grouptitle { get; set; }

    public string Grouptitleid { get; set; }

    public DownStatue DownStatue { get; set; } = DownStatue.Normal;


    [ObservableProperty] private bool _isFreeActive = false;


    [ObservableProperty] private bool _isSelected = false;
    [ObservableProperty] private string _addKeyWord = "";

    /// <summary>
    /// Last value seen by OnAddKeyWordChanged, even when it failed to parse; when it is non-empty,
    /// the next change first unregisters this Id's hotkey.
    /// </summary>
    private string _oldAddKeyWord = "";
    [ObservableProperty] private bool _isHotkeyLocked = false;

    /// <summary>
    /// Defaults to the shared instance, so hotkeys register even if InjectHookService is never
    /// called.
    /// </summary>
    private GlobalKeyboardHookService _hookService = GlobalKeyboardHookService.Instance;

    // 添加无参构造函数
    [JsonConstructor]
    public VoiceItem()
    {
    }

    [ObservableProperty]
    [JsonIgnore]
    private KeyGesture _shortcut;

    // 添加解析快捷键的方法
    private bool ParseShortcut(string shortcut, out ModifierKeys modifiers, out Key key)
    {
        // Outputs are reset first, so a false return always leaves None and Key.None; the text is
        // split on '+', every part but the last must be a modifier name, and the last part is the
        // key.
        modifiers = ModifierKeys.None;
        key = Key.None;

        if (string.IsNullOrWhiteSpace(shortcut))
            return false;

        var parts = shortcut.Split('+');
        if (parts.Length == 0)
            return false;

        // 如果只有一个部分，直接尝试解析为键
        if (parts.Length == 1)
        {
            // A lone modifier name maps to that modifier plus its left-side key, so "Alt" gives
            // Alt and LeftAlt; digits are mapped explicitly because Enum.TryParse would read "1"
            // as the raw Key value 1, not the D1 key.
            var singleKey = parts[0].Trim().ToLowerInvariant();
            switch (singleKey)
            {
                case "ctrl": modifiers = ModifierKeys.Control; key = Key.LeftCtrl; return true;
                case "shift": modifiers = ModifierKeys.Shift; key = Key.LeftShift; return true;
                case "alt": modifiers = ModifierKeys.Alt; key = Key.LeftAlt; return true;
                case "win": modifiers = ModifierKeys.Windows; key = Key.LWin; return true;
                case "0": key = Key.D0; return true;
                case "1": key = Key.D1; return true;
                case "2": key = Key.D2; return true;
                case "3": key = Key.D3; return true;
                case "4": key = Key.D4; return true;
                case "5": key = Key.D5; return true;
                case "6": key = Key.D6; return true;
                case "7": key = Key.D7; return true;
                case "8": key = Key.D8; return true;
                case "9": key = Key.D9; return true;
                default:
                    // Other names parse case-insensitively, so "f5" gives F5, while "None" is
                    // rejected.
                    if (Enum.TryParse<Key>(parts[0].Trim(), true, out key) && key != Key.None)
                        return true;
                    return false;
            }
        }

        // 处理组合键
        // 解析修饰键（除去最后一个部分，它应该是实际的按键）
        var modifierParts = parts.Take(parts.Length - 1)
            .Select(p => p.Trim().ToLowerInvariant())
            .ToList();

        // 解析实际的按键（最后一个部分）
        var keyPart = parts.Last().Trim();

        // 设置修饰键
        foreach (var part in modifierParts)
        {
            // Any unknown modifier word rejects the whole text, including the empty part that
            // "Ctrl++1" produces.
            switch (part)
            {
                case "ctrl":
                    modifiers |= ModifierKeys.Control;
                    break;
                case "shift":
                    modifiers |= ModifierKeys.Shift;
                    break;
                case "alt":
                    modifiers |= ModifierKeys.Alt;
                    break;
                case "win":
                    modifiers |= ModifierKeys.Windows;
                    break;
                default:
                    return false;
            }
        }

        // 解析主键
        if (int.TryParse(keyPart, out int keyNumber))
        {
            // Only 0–9 are accepted, so "Ctrl+12" or "Ctrl+-1" fails instead of falling through to
            // Enum.TryParse as a raw numeric Key.
            switch (keyNumber)
            {
                case 0: key = Key.D0; break;
                case 1: key = Key.D1; break;
                case 2: key = Key.D2; break;
                case 3: key = Key.D3; break;
                case 4: key = Key.D4; break;
                case 5: key = Key.D5; break;
                case 6: key = Key.D6; break;
                case 7: key = Key.D7; break;
                case 8: key = Key.D8; break;
                case 9: key = Key.D9; break;
                default: return false;
            }
            return true;
        }

        // 尝试直接转换键名
        return Enum.TryParse<Key>(keyPart, true, out key) && key != Key.None;
    }
    /// <summary>
    /// Set by the owner; while it is null, ShortcutCommand does nothing.
    /// </summary>
    [JsonIgnore] public Func<VoiceItem, Task> ExecuteSelectCommand { get; set; }
    /// <summary>
    /// Every read of this property builds a new RelayCommand around the current delegate.
    /// </summary>
    [JsonIgnore] public ICommand ShortcutCommand => new RelayCommand(async () =>
        {
            if (ExecuteSelectCommand != null)
            {
                await ExecuteSelectCommand(this);
            }
        }
    );

    [ObservableProperty] private string _videoPath;
    [ObservableProperty] private bool _isFavour;

    [ObservableProperty] private bool _isDownloading;

    public string OssKey { get; set; }
    public string DownExeLocalPath { get; set; }

    [ObservableProperty] private double _isItemChanaging;
    [ObservableProperty] private double _playingProgress;
    [ObservableProperty] private double _downloadProgress;
    [ObservableProperty] private double _showProgress;

    // 依赖注入的构造方法
    public void InjectHookService(GlobalKeyboardHookService hookService)
    {
        // Calls the change handler directly, because reassigning the same AddKeyWord raises no
        // change; since _oldAddKeyWord is then non-empty, the new service first receives an
        // unregister for this Id.
        _hookService = hookService;

        //  刷新注册按键
        if (!string.IsNullOrEmpty(AddKeyWord))
        {
            OnAddKeyWordChanged(AddKeyWord);
        }
    }


    /// <summary>
    /// Runs after the generated AddKeyWord setter has stored the new value; registration is keyed
    /// by Id, so Id must be set beforehand.
    /// </summary>
    partial void OnAddKeyWordChanged(string value)
    {
        //  清空点击clickDeletInput
        if (ConstainHelp.IsClickDeletToInput)
        {
            // Writes the backing field directly, so no change notification fires and the handler
            // is not re-entered; the empty value then leads to unregistration only.
            _addKeyWord = "";
            value = "";
        }

        // 注销旧的快捷键
        if (!string.IsNullOrEmpty(_oldAddKeyWord) && _hookService != null)
        {
            _hookService.UnregisterHotkey(Id);
        }

        // 注册新的快捷键
        if (!string.IsNullOrEmpty(value) && _hookService != null)
        {
            if (ParseShortcut(value, out var modifiers, out var mainKey))
            {
                _hookService.RegisterHotkey(Id, modifiers, mainKey);
            }
        }

        _oldAddKeyWord = value;
    }
}
