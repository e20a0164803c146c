/*
 * Entry point: creates the main window, hands it to Hardware and requests a connection before
 * running the window.
 */
using System;
using System.Windows.Forms;

namespace Valrirex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            MainForm mainform = new MainForm();
            Hardware.setmfrm(mainform);
            Hardware.Connected = true;
            Application.Run(mainform);
        }
    }
}
