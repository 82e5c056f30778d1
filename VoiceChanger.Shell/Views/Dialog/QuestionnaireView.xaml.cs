/*
 * Code-behind for the questionnaire control; its constructor only loads the XAML layout, close
 * button included.
 */
using System.Windows;
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views.Dialog
{
    /// <summary>
    /// 问卷调查
    /// </summary>
    public partial class QuestionnaireView : UserControl
    {
        public QuestionnaireView()
        {
            InitializeComponent();
        }
    }
}
