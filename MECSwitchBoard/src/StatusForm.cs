using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MECSwitchBoard.Properties;

namespace MECSwitchBoard
{
    /// <summary>
    /// Progress window shown while an operation runs. SwitchBoardForm's poller thread pushes the
    /// progress and status text through TriggerUpdate twice a second.
    /// </summary>
    internal class StatusForm : Form
    {
        private const string CATEGORY = "Switchboard";

        internal ProgressBar progressBar;
        private Label lblStatus;

        internal StatusForm()
        {
            progressBar = new ProgressBar();
            progressBar.Location = new Point(12, 12);
            progressBar.Size = new Size(360, 23);
            progressBar.Maximum = 100;

            lblStatus = new Label();
            lblStatus.Location = new Point(12, 44);
            lblStatus.Size = new Size(360, 40);

            Controls.Add(progressBar);
            Controls.Add(lblStatus);
            ClientSize = new Size(384, 92);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.MSG_Caption_MECSwitchboard;
        }

        /// <summary>
        /// May be called from any thread: the update is posted to the form's own thread.
        /// </summary>
        internal void TriggerUpdate(int progress, string status)
        {
            try
            {
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }
                if (InvokeRequired)
                {
                    BeginInvoke(new Action<int, string>(UpdateStatus), progress, status);
                }
                else
                {
                    UpdateStatus(progress, status);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Warning: Status update failed: {0}", e.Message), CATEGORY);
            }
        }

        private void UpdateStatus(int progress, string status)
        {
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progress, progressBar.Maximum));
            lblStatus.Text = status;
        }
    }
}
