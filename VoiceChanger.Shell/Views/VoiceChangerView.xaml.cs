/*
 * Code-behind for the voice changer screen; its layout and behaviour come from XAML and data
 * binding, with no logic here.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using VoiceChanger.Shell.Enums;
using VoiceChanger.Shell.Models;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Views;

/// <summary>
/// 变声器的界面
/// 组合了已购变声Gird/变声模块工具条之VoiceChangerView.xaml
/// </summary>
public partial class VoiceChangerView : UserControl
{
    public VoiceChangerView()
    {
        InitializeComponent();
    }
}
