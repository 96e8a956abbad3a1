/*
 * Runs the patcher window as the main form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Patcher
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new FenetrePatcher());
        }
    }
}
