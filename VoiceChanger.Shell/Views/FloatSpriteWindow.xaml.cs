/*
 * The small always-on-top window that carries the floating panel (FloatingView) while the main
 * window is minimised or hidden; it can be dragged, and WindowHide puts it away.
 */
using System.Windows;
using System.Windows.Input;

namespace VoiceChanger.Shell.Views
{
    public partial class FloatSpriteWindow : Window
    {
        public FloatSpriteWindow(FloatingView floatingView)
        {
            InitializeComponent();
            Content = floatingView;
        }

        public void WindowHide()
        {
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
