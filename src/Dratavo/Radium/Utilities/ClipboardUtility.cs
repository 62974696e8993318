/*
 * Places an object on the Windows clipboard via AppHelper.Invoke at Send priority; exceptions are
 * logged and reported as false instead of thrown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Threading;
using Dratavo.Common;
using Dratavo.Logging;
using Dratavo.Tools.ClientAPI;

namespace Dratavo.Radium.Utilities {
    [MirroredMethodService]
    public static class ClipboardUtility {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [MirroredMethod]
        public static Boolean Copy(Object obj) {
            return AppHelper.Invoke<Boolean>(DispatcherPriority.Send, () => {
                try {
                    // Data is not kept after the app exits; a busy clipboard is retried five
                    // times, 200 ms apart.
                    Clipboard.SetDataObject(obj, false, 5, 200);
                    return true;
                } catch (Exception ex) {
                    Logger.Error(ex, null, null);
                    return false;
                }
            }, null);
        }
    }
}
