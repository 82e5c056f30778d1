/*
 * The floating panel lives in its own small window (App.spriteWindow, a FloatSpriteWindow): Show
 * creates that window on first use and shows it, Hide puts it away.
 */
namespace VoiceChanger.Shell.Views
{
    public partial class FloatingView
    {
        public void Show() => (App.spriteWindow ??= new FloatSpriteWindow(this)).Show();

        public void Hide() => App.spriteWindow?.WindowHide();
    }
}
