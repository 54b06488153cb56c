using System;
using System.Windows.Forms;

namespace ThumbnailImages
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Runs the main form's message loop on this thread; STAThread is required because
            // Windows Forms dialogs and the clipboard need a single-threaded apartment.
            Application.Run(new frmMain());
        }
    }
}
