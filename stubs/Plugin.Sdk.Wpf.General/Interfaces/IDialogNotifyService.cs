// Stand-in for the UI kit's notifications of an open dialog, which the host hands in.
using System;

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogNotifyService
    {
        /// <summary>
        /// Each scan made while the dialog is open.
        /// </summary>
        IObservable<string> BarcodeScanned { get; }
    }
}
