using System;
using System.Windows.Forms;

namespace FootageVideoConverter
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must be called before any window is created, so it stays ahead of Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new VideoConverterForm());
        }
    }
}
