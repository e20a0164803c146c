/*
 * Main application window; its constructor only sets the window caption.
 */
using System.Windows.Forms;

namespace Valrirex
{
    class MainForm : Form
    {
        public MainForm()
        {
            Text = "Valrirex";
        }
    }
}
