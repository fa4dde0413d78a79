/*
 * Mutable static settings shared program-wide: alert timeout, graph sizing, password and data file
 * size limits.
 */
using System;
using System.Windows.Forms;

namespace VisualDataServerMonitor
{
    class Config
    {
        public static TimeSpan ServerOfflineGlobalAlertTimeOut = TimeSpan.FromSeconds(120);
        public static int DefaultGraphHeight = 50;
        public static int AutoUpdateMaxZoom = 5;
        public static string Password = null;
        public static int DataFileSizeMaxKb = 32768;
        /// <summary>
        /// 4096 * 6 gives 24576 KB, below the 32768 KB maximum.
        /// </summary>
        public static int DataFileSizeTrimToKb = 4096 * 6;
    }
}
