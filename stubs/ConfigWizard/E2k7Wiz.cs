// Stand-in for the product's Exchange configuration wizard (e2k7wiz.exe). "e2k7wiz.exe movetoexch" asks for
// the move-to-Exchange account and stores it in the antispam configuration service (SelraNix.ML.MECS.Configuration),
// reached by .NET remoting as configured in e2k7wiz.exe.config. OK stores and exits 0; Cancel stores nothing, exits 1.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Remoting;
using System.Windows.Forms;
using SelraNix.ML.MECS;

namespace MEC.E2k7Wiz
{
    internal class MoveToExchangeForm : Form
    {
        private const string CATEGORY = "e2k7wiz";
        private readonly IConfiguration m_config;
        private readonly TextBox m_user = new TextBox();
        private readonly TextBox m_password = new TextBox();

        internal MoveToExchangeForm(IConfiguration config)
        {
            m_config = config;
            string user, password;
            m_config.GetMoveToExchangeUsernamePassword(out user, out password);
            Text = "Move to Exchange account";
            ClientSize = new Size(360, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = "User (DOMAIN\\user):", Location = new Point(10, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Password:", Location = new Point(10, 50), AutoSize = true });
            m_user.SetBounds(140, 12, 205, 20);
            m_user.Text = user;
            m_password.SetBounds(140, 47, 205, 20);
            m_password.UseSystemPasswordChar = true;
            Button ok = new Button { Text = "OK", Location = new Point(190, 90), DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Location = new Point(270, 90), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { m_user, m_password, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            FormClosing += OnFormClosing;
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
            {
                return;
            }
            if (m_user.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Enter the account's user.", Text);
                e.Cancel = true;
                return;
            }
            try
            {
                m_config.SetMoveToExchangeUsernamePassword(m_user.Text.Trim(), m_password.Text);
                m_config.WriteRefresh();
                Trace.WriteLine(string.Format("Move to Exchange account stored: {0}", m_user.Text.Trim()), CATEGORY);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Storing the Move to Exchange account failed: {0}", ex.Message), CATEGORY);
                MessageBox.Show(this, ex.Message, Text);
                e.Cancel = true;
            }
        }

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0 || !string.Equals(args[0], "movetoexch", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("usage: e2k7wiz.exe movetoexch");
                return 2;
            }
            try
            {
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
                Application.EnableVisualStyles();
                using (MoveToExchangeForm form = new MoveToExchangeForm(Configuration.CreateInstance()))
                {
                    return form.ShowDialog() == DialogResult.OK ? 0 : 1;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: e2k7wiz failed: {0}", ex.Message), CATEGORY);
                Console.Error.WriteLine(ex.Message);
                return 3;
            }
        }
    }
}
