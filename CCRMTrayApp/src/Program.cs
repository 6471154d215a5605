using System;
using System.Windows.Forms;

namespace CCRMTrayApp
{
    static class Program
    {
        /// <summary>
        /// Each argument is a link ...?documentId=...&amp;accessPackage=... handed on to the form.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            FormTrayApp form = new FormTrayApp();
            foreach (string command in args)
            {
                form.DoParseCommand(command);
            }
            /* No main form: the form stays hidden behind its tray icon, and under Mono a timer
               only ticks in a loop whose main form has been shown (loaded) */
            Application.Run();
        }
    }
}
