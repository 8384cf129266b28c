/*
 * Starts the Windows Forms message loop with Form1, whose load handler hides the window and starts
 * the timers that do all the work.
 */
using System;
using System.Windows.Forms;


namespace DatabaseAdministrator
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
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
