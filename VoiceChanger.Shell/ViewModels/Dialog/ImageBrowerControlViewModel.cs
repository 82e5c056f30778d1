/*
 * Carries the image viewer dialog's boolean result and the callback that closes it.
 */
using HandyControl.Tools.Extension;
using System;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public class ImageBrowerControlViewModel : IDialogResultable<bool>
    {
        

        public bool Result { get; set; }
        public Action CloseAction { get; set; }
    }
}
