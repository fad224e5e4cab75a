// The start: stands in for the host map application, which is not to be had; it opens a main
// window that does the host's part for the plug-in.
using System;
using System.Windows.Forms;

namespace GridPartition.Host
{
    internal static class Program
    {
        /// <summary>
        /// Opens the main window.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
