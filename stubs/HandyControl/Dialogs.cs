// Stand-in for HandyControl: the dialog-result contract a dialog's view model implements
// (the image viewer's view model).
using System;

namespace HandyControl.Tools.Extension
{
    public partial interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }
}
