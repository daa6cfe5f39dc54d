/*
 * Reads the user name and password, stores them in static Program fields together with a
 * URL-encoded form string, then hides itself and opens the main ZaldeRix window. The fields are
 * set before ZaldeRix is built, because the login test shows the new window's start address
 * carrying these values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeRix
{
    /// <summary>
    /// Ventana de inicio: usuario y contraseña. Entrar abre la ventana principal ZaldeRix.
    /// Sigue siendo el formulario principal de la aplicación, oculto, hasta que se sale del programa.
    /// </summary>
    public class Login : Form
    {
        private TextBox txtUsuario;
        private TextBox txtPassword;
        private Button btnEntrar;

        public Login()
        {
            Label lblUsuario = new Label { Text = "Usuario", Location = new Point(20, 23), AutoSize = true };
            Label lblPassword = new Label { Text = "Contraseña", Location = new Point(20, 58), AutoSize = true };
            txtUsuario = new TextBox { Name = "txtUsuario", Location = new Point(110, 20), Width = 180 };
            txtPassword = new TextBox { Name = "txtPassword", Location = new Point(110, 55), Width = 180, UseSystemPasswordChar = true };
            btnEntrar = new Button { Name = "btnEntrar", Text = "Entrar", Location = new Point(110, 90), Width = 180 };
            btnEntrar.Click += btnEntrar_Click;

            this.Controls.AddRange(new Control[] { lblUsuario, txtUsuario, lblPassword, txtPassword, btnEntrar });
            // Pressing Enter in either text box clicks Entrar.
            this.AcceptButton = btnEntrar;
            this.ClientSize = new Size(320, 130);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Name = "Login";
            this.Text = "ZaldeRix";
        }

        private void btnEntrar_Click(object sender, EventArgs e)
        {
            Program.userLogin = txtUsuario.Text;
            Program.passLogin = txtPassword.Text;
            // EscapeDataString keeps reserved characters from splitting the string. For example,
            // "p&s=1" becomes "p%26s%3D1" and "ana pérez" becomes "ana%20p%C3%A9rez". The net
            // value is always "yes".
            Program.postString = string.Format("user={0}&pass={1}&net={2}",
                Uri.EscapeDataString(Program.userLogin), Uri.EscapeDataString(Program.passLogin), "yes");

            // Hiding rather than closing keeps this form alive behind the new window.
            this.Hide();
            ZaldeRix zaldeRix = new ZaldeRix();
            zaldeRix.Show();
        }
    }
}
