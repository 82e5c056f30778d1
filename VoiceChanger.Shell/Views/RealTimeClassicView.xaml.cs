/*
 * Highlights a hovered Border by setting its Background to the brush parsed from "#22252A" and
 * clears it back to transparent once the pointer is gone. The two preview mouse-up handlers repeat
 * these steps, so a click re-applies the highlight, or clears it if the pointer is no longer over
 * the border.
 */
using Prism.Events;
using System.Windows.Controls;
using System.Windows.Input;
using VoiceChanger.Core.Events;
using System.Windows.Media;

namespace VoiceChanger.Shell.Views
{
    /// <summary>
    /// Interaction logic for RealTimeClassicView.xaml
    /// </summary>
    public partial class RealTimeClassicView : UserControl
    {
        private readonly IEventAggregator _eventAggregator;
        public RealTimeClassicView()
        {
            this.InitializeComponent();
        }

        private void OuterBorder_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Border border)
            {
                // A new BrushConverter parses the color string on every event, and
                // ConvertFromString returns an object, hence the cast to Brush.
                BrushConverter converter= new BrushConverter();
                border.Background = (Brush)converter.ConvertFromString("#22252A");
            }
        }

        private void OuterBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Border border)
            {
                // The background is cleared only when the border reports the pointer no longer
                // over it or any of its children.
                if (!border.IsMouseOver)
                {
                    border.Background = Brushes.Transparent;
                }
            }
        }

        private void OuterBorder_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.Border border)
            {
                BrushConverter converter = new BrushConverter();
                border.Background = (Brush)converter.ConvertFromString("#22252A");
            }
        }

        private void OuterBorder_PreviewMouseUp_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.Border border)
            {
                if (!border.IsMouseOver)
                {
                    border.Background = Brushes.Transparent;
                }
            }
        }
    }
}
