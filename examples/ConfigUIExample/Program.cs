using System;
using System.IO;
using System.Windows.Forms;
using Drararen.Vision;
using Drararen.Vision.ConfigUI;

namespace Drararen.Examples.ConfigUI
{
    /// <summary>
    /// Edits a parameters file with a SystemParametersPanel: the VisualSystem is loaded from the file
    /// when it exists (else a new one is shown), and the edited system is written back on closing,
    /// ready for <c>Drararen.CLI -p file</c>.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string fileName = args.Length > 0 ? args[0] : "params.xml";
            Application.EnableVisualStyles();

            SystemParametersPanel panel = new SystemParametersPanel();
            panel.VisualSystem = File.Exists(fileName) ? VisualSystem.Load(fileName) : new VisualSystem();
            panel.LoadParameters();
            panel.Dock = DockStyle.Fill;

            Form form = new Form();
            form.Text = "Drararen parameters: " + fileName;
            form.ClientSize = panel.Size;
            form.Controls.Add(panel);
            form.FormClosing += delegate { File.WriteAllText(fileName, panel.Serialize()); };

            Application.Run(form);
        }
    }
}
