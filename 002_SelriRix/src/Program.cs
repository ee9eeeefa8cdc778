/*
 * Runs the plot window on an STA UI thread and passes the command-line arguments as the .dqi files
 * to open.
 */
using System;
using System.Windows.Forms;

namespace SelriRix
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args));
        }
    }
}
