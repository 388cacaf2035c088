/*
 * Runs FlexyMiniRegisterDlg as the main form, with visual styles, on an STA thread; the test
 * assembly may use internal members.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("FlexyMiniRegister.Tests")]

namespace Telbetec.FlexyMiniRegister
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FlexyMiniRegisterDlg());
        }
    }
}
