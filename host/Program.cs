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
