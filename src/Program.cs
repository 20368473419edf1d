using System;
using System.Windows.Forms;

using BoardViewer.Forms;

namespace BoardViewer
{
    internal static class Program
    {
        /// <summary>
        /// A path on the command line, as a file association gives it, is opened once the window
        /// is shown.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            var mainForm = new MainForm();
            if (args.Length > 0)
                mainForm.Shown += (sender, e) => mainForm.OpenBoard(args[0]);

            Application.Run(mainForm);
        }
    }
}
