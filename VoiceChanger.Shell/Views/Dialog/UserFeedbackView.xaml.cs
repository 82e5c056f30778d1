/*
 * Code-behind for the feedback control; its constructor only loads the XAML layout and does
 * nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views.Dialog
{
    /// <summary>
    /// 反馈建议
    /// </summary>
    public partial class UserFeedbackView : UserControl
    {
        public UserFeedbackView()
        {
            InitializeComponent();
        }
    }
}
