using System;
using System.Windows.Forms;

namespace WinMdViewer
{
    internal static class Program
    {
        // The first argument, when there is one, is the Markdown file to open at start.
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
        }
    }
}
