/*
 * Holds the data for keyboard shortcuts. A combination ties a voice item id to modifier keys and a
 * key. Its display text joins the modifiers and the key with "+" and drops a leading "None+", so
 * Key.D1 alone shows as "D1". The event argument types carry either the pressed item's id or, for
 * a combination claimed twice, both item ids and that combination's text.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace VoiceChanger.Core.Shortcut
{
    /// <summary>
    /// 快捷键触发事件参数
    /// </summary>
    public class HotkeyPressedEventArgs : EventArgs
    {
        public string VoiceItemId { get; }
        public HotkeyPressedEventArgs(string voiceItemId) => VoiceItemId = voiceItemId;
    }

    /// <summary>
    /// 快捷键冲突事件参数
    /// </summary>
    public class HotkeyDuplicateEventArgs : EventArgs
    {
        public string ExistingVoiceItemId { get; }
        public string NewVoiceItemId { get; }
        public string HotkeyInfo { get; }

        /// <summary>
        /// Values are stored exactly as given, including null, with no checks.
        /// </summary>
        public HotkeyDuplicateEventArgs(string existingId, string newId, string hotkeyInfo)
        {
            ExistingVoiceItemId = existingId;
            NewVoiceItemId = newId;
            HotkeyInfo = hotkeyInfo;
        }
    }

    /// <summary>
    /// 快捷键组合实体（包含语音项ID、修饰键、按键）
    /// </summary>
    public class HotkeyCombination
    {
        /// <summary>
        /// 关联的语音菜单项ID（唯一标识）
        /// </summary>
        public string VoiceItemId { get; set; }

        /// <summary>
        /// 修饰键（Ctrl/Alt/Shift/Windows）
        /// </summary>
        public ModifierKeys Modifiers { get; set; }

        /// <summary>
        /// 按键（1-9/A-Z等）
        /// </summary>
        public Key Key { get; set; }

        /// <summary>
        /// 快捷键显示文本（例如“Ctrl+1”）
        /// </summary>
        public string GetHotkeyText() => $"{Modifiers}+{Key}".Replace("None+", ""); // 处理无修饰键的情况
    }
}
