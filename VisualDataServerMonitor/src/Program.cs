using System;
using System.Windows.Forms;
using SydaRel.API;

namespace VisualDataServerMonitor
{
    static class Program
    {
        /// <summary>
        /// Library.Close ends the debugger and the thread pools, so the process exits once the
        /// window is closed.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Library.Init();
            try
            {
                Application.EnableVisualStyles();
                Application.Run(new OverviewForm());
            }
            finally
            {
                Library.Close();
            }
        }
    }
}
