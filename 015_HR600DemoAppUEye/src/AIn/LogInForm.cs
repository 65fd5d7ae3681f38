namespace AIn
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Asks for user name and password. The check is the caller's; a refused log-in keeps the
    /// form open and asks again, Cancel ends it without a user.
    /// </summary>
    public class LogInForm : Form
    {
        private readonly Func<string, string, bool> _logIn;
        private readonly TextBox _userName = new TextBox { Name = "UserName", Location = new Point(110, 12), Width = 180 };
        private readonly TextBox _password = new TextBox { Name = "Password", Location = new Point(110, 42), Width = 180, UseSystemPasswordChar = true };
        private readonly Label _refused = new Label { Name = "Refused", Location = new Point(12, 72), AutoSize = true, ForeColor = Color.Red };

        public LogInForm(Func<string, string, bool> logIn)
        {
            _logIn = logIn;

            Text = "HR600 Log-in";
            ClientSize = new Size(302, 132);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            var ok = new Button { Name = "LogIn", Text = "Log in", Location = new Point(134, 98), AutoSize = true };
            var cancel = new Button { Name = "Cancel", Text = "Cancel", Location = new Point(215, 98), AutoSize = true, DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) => LogIn();
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User name", Location = new Point(12, 15), AutoSize = true }, _userName,
                new Label { Text = "Password", Location = new Point(12, 45), AutoSize = true }, _password,
                _refused, ok, cancel
            });
        }

        private void LogIn()
        {
            if (_logIn(_userName.Text, _password.Text))
            {
                DialogResult = DialogResult.OK;
                return;
            }
            _refused.Text = "User name or password wrong";
            _password.Clear();
            _password.Focus();
        }
    }
}
