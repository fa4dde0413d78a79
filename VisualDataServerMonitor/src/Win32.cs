using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SydaRel.API;

namespace VisualDataServerMonitor
{
    public class Win32
    {
        [DllImport("kernel32.dll")]
        static extern bool SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

        /// <summary>
        /// Trims the working set of this process; does nothing under Mono, where the Win32 call
        /// is missing.
        /// </summary>
        public static void FlushMemory()
        {
            if (Library.RuntimeIsMono)
            {
                return;
            }
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
        }
    }
}
