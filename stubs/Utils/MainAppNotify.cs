// Stand-in for the outside library CalroVex.Utils (not available): application notifications without a dialog,
// written to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using CalroVex.PublicInterfaces.Utils.Enums;

namespace CalroVex.Utils
{
    public static class MainAppNotify
    {
        public static void NotifyNoDialog(NotificationLevel level, ushort notificationNumber, string message, Exception exception)
        {
            string text = string.Format("{0} {1}: {2}", level, notificationNumber, message);
            if (exception != null)
            {
                text += Environment.NewLine + exception;
            }
            Trace.WriteLine(text, "MainAppNotify");
        }
    }
}
