/*
 * Exposes the Win32 FlashWindow function from user32.dll through a static P/Invoke declaration.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace VisualDataServerMonitor
{
    public class Tools
    {
        [DllImport("user32.dll")]
        public static extern int FlashWindow(int hWnd, int bInvert);
    }
}
