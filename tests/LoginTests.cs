/*
 * Starts the built program under mono as a separate process and polls xdotool for a visible window
 * titled exactly ZaldeRix. A second test fills in and clicks the Login form on the shared UI
 * thread, then checks the main window's start address and title.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZaldeRix.Tests
{
    public class LoginTests
    {
        [Fact]
        public void ArrancarMuestraLaVentanaLogin()
        {
            Process programa = Process.Start(new ProcessStartInfo("mono", "ZaldeRix.exe") { UseShellExecute = false });
            try
            {
                bool visible = false;
                // Up to 60 tries of 500 ms, about 30 seconds.
                for (int i = 0; i < 60 && !visible; i++)
                {
                    Thread.Sleep(500);
                    Process buscar = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --name ^ZaldeRix$") { UseShellExecute = false, RedirectStandardOutput = true });
                    buscar.StandardOutput.ReadToEnd();
                    buscar.WaitForExit();
                    visible = buscar.ExitCode == 0;
                }
                Assert.True(visible);
                // The program must still be running after its window appears.
                Assert.False(programa.HasExited);
            }
            finally
            {
                // Kill runs even when an assertion fails.
                programa.Kill();
            }
        }

        [Fact]
        public void EntrarAbreZaldeRixConElUsuarioYLaContrasena()
        {
            Ui.Run(() =>
            {
                Login login = new Login();
                login.Show();
                login.Controls["txtUsuario"].Text = "ana pérez";
                // The & and = in the password check that escaping keeps it as one value.
                login.Controls["txtPassword"].Text = "p&s=1";
                ((Button)login.Controls["btnEntrar"]).PerformClick();
                Ui.Esperar();

                Form principal = Application.OpenForms["ZaldeRix"];
                Assert.NotNull(principal);
                Assert.False(login.Visible);
                Assert.Equal("https://app.accounting.example/net/LoginGet?user=ana%20p%C3%A9rez&pass=p%26s%3D1&net=yes",
                    ZaldeRix.webView21.Source.AbsoluteUri);
                // The title carries the program version and the runtime version reported by the
                // WebView2 environment.
                Assert.Equal("ZaldeRix (61.106). Runtime(120.0.0.0)", principal.Text);
            });
        }
    }
}
