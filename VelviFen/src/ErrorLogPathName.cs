/*
 * A small dialog that asks for the folder of the log and settings files. The path box starts at
 * the user's Documents folder. Browse opens a folder picker seeded with the current text and
 * copies back only a confirmed choice. The closing handler writes whatever the box then holds into
 * errorlogpath and saves the settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VelviFen.Properties;

namespace VelviFen
{
    /// <summary>
    /// Asks for the folder of the log and settings files and keeps it in the errorlogpath setting.
    /// </summary>
    public class ErrorLogPathName : Form
    {
        private TextBox PathTxtBox;
        private Button BrowseBtn;
        private Button OKBtn;

        public ErrorLogPathName()
        {
            Label prompt = new Label { Text = "Folder for the log files:", Location = new Point(10, 10), Size = new Size(360, 20) };
            PathTxtBox = new TextBox { Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Location = new Point(10, 35), Size = new Size(280, 24) };
            BrowseBtn = new Button { Text = "Browse", Location = new Point(300, 33), Size = new Size(70, 26) };
            BrowseBtn.Click += new EventHandler(BrowseBtn_Click);
            // Setting DialogResult makes a click close the dialog when it is shown modally, and
            // AcceptButton lets Enter do the same. Both paths end in the FormClosing handler.
            OKBtn = new Button { Text = "OK", Location = new Point(300, 70), Size = new Size(70, 26), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { prompt, PathTxtBox, BrowseBtn, OKBtn });
            AcceptButton = OKBtn;
            ClientSize = new Size(380, 105);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Name = "ErrorLogPathName";
            Text = "Log file folder";
            FormClosing += new FormClosingEventHandler(ErrorLogPathName_FormClosing);
        }

        private void BrowseBtn_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                // Seeding the picker with the current text opens it at the folder already typed.
                // Cancel leaves the text box unchanged.
                fbd.SelectedPath = PathTxtBox.Text;
                if (fbd.ShowDialog() == DialogResult.OK)
                    PathTxtBox.Text = fbd.SelectedPath;
            }
        }

        private void ErrorLogPathName_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This runs on every close, whatever the reason, so the box's value is saved even when
            // the window is shut from its title bar.
            Settings.Default.errorlogpath = PathTxtBox.Text;
            Settings.Default.Save();
        }
    }
}
