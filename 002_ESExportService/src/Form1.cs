using System;
using System.Windows.Forms;

namespace ESExportService
{
    /// <summary>
    /// The agent's window when it runs for debugging (Program.IsDebug): it runs the exports once
    /// and shows their progress.
    /// </summary>
    public class Form1 : Form
    {
        private readonly TextBox _console = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly ESExportItemManager _exportManager = new ESExportItemManager();

        public Form1()
        {
            Text = Program._ServiceName;
            Width = 800;
            Height = 600;
            Controls.Add(_console);
            Load += (sender, e) => _exportManager.Start(1000);
            FormClosed += (sender, e) => _exportManager.Stop();
        }

        public void SetConsoleText(string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetConsoleText), text);
                return;
            }
            _console.AppendText(text + Environment.NewLine);
        }
    }
}
