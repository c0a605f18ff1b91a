/*
 * Builds a window with server, database, user and password fields, a Windows authentication check
 * box, a Login button and a read-only log box. Each click copies the entered server and database
 * into a DiagnosisProcess, tries a login with the chosen security mode, and on success asks for
 * server information. The form's write method is set as the process's message delegate, so
 * messages passed to it are appended to the log.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ReAllocateUPN
{
    internal sealed class MainForm : Form
    {
        private DiagnosisProcess process = new DiagnosisProcess();
        private TextBox output = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both,
            WordWrap = false, Dock = DockStyle.Fill, Font = new Font("Monospace", 9) };

        public MainForm()
        {
            TextBox server = new TextBox(), database = new TextBox(), user = new TextBox();
            TextBox password = new TextBox { UseSystemPasswordChar = true };
            CheckBox windows = new CheckBox { Text = "Windows authentication", AutoSize = true };
            Button login = new Button { Text = "Login" };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top };
            panel.Controls.AddRange(new Control[] { new Label { Text = "Server" }, server, new Label { Text = "Database" }, database,
                new Label { Text = "User" }, user, new Label { Text = "Password" }, password, windows, login });
            // The Fill-docked log is added first, which puts it in front of the z-order, so it is
            // laid out after the top panel and takes only the space the panel leaves.
            Controls.AddRange(new Control[] { output, panel });
            Size = new Size(900, 500);
            process.MessageDelegate = write;

            login.Click += delegate
            {
                process.ServerName = server.Text;
                process.DatabaseName = database.Text;

                if (process.AttemptDatabaseLogin(user.Text, password.Text,
                    windows.Checked ? SecurityModeEnum.SecurityModeWindows : SecurityModeEnum.SecurityModeSQLServer))
                {
                    process.GetServerInformation();
                }
                else
                {
                    write("Login failed.");
                }
            };
        }

        private void write(string message)
        {
            output.AppendText(message + Environment.NewLine);
        }
    }
}
