using System;
using System.Windows.Forms;

namespace Gardavan.UI.Utils
{
    static class Utils
    {

        /// <summary>
        /// Runs the delegate on the control's thread; a null control is ignored.
        /// </summary>
        public static void SafeInvoke(this Control control, MethodInvoker methodInvoker)
        {
            if (control == null)
                return;
            if (control.InvokeRequired)

                control.Invoke(new Action(() => SafeInvoke(control, methodInvoker)));
            else
            {
                // Checked only on the owning thread, so a disposed control skips the update. A
                // control whose window is not made yet needs no invoke and runs it directly.
                if (control.IsDisposed)
                    return;

                methodInvoker();
            }
        }
    }
}
