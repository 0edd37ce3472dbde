using System;
using System.Windows.Forms;

namespace Drararen.TestApp
{
    static class Program
    {
        /// <summary>
        /// Shows the options dialog on the saved options (OK saves them).
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The dialog result is not used, because the form saves the options itself on OK.
            new OptionsForm(Options.Load()).ShowDialog();
        }
    }
}
