using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace ZaldeRix.Tests
{
    public class VentanasTests
    {
        static ZaldeRix AbrirPrincipal()
        {
            // Shown and then pumped, so the load and the first navigation have happened before the
            // test acts.
            ZaldeRix principal = new ZaldeRix();
            principal.Show();
            Ui.Esperar();
            return principal;
        }

        static ZaldeRix2 AbrirZaldeRix2()
        {
            // Set before construction, as in the certificate tests.
            Program.cierreDirectoZaldeRix2 = "no";
            ZaldeRix2 segunda = new ZaldeRix2();
            segunda.Show();
            Ui.Esperar();
            return segunda;
        }

        // Pulsa teclas de verdad (xdotool) en la línea del WebView2, como el usuario.
        static void Teclas(WebView2 webView, string teclas)
        {
            // Point (20, 8) of the control falls on the address line docked at the top;
            // PointToScreen turns it into screen coordinates for xdotool.
            System.Drawing.Point punto = webView.PointToScreen(new System.Drawing.Point(20, 8));
            // Moves the pointer, clicks to focus the line, sends the keys, and waits for xdotool
            // to exit. The longer wait lets the window react.
            Process.Start("xdotool", string.Format("mousemove {0} {1} click 1 key {2}", punto.X, punto.Y, teclas)).WaitForExit();
            Ui.Esperar(600);
        }

        [Fact]
        public void MensajeNetAgendaAbreLaAgendaYDespuesLaEnfoca()
        {
            Ui.Run(() =>
            {
                AbrirPrincipal();
                // The message sets the address the Agenda window navigates to.
                ZaldeRix.webView21.Actuar("{\"key\":\"net_agenda\",\"Url\":\"https://app.accounting.example/agenda\"}");
                Ui.Esperar();
                Form agenda = Application.OpenForms["Agenda"];
                // The new window's single WebView2 navigated to the address from the message.
                Assert.Equal("https://app.accounting.example/agenda", agenda.Controls.OfType<WebView2>().Single().Source.AbsoluteUri);

                // Focus moves away first, so only the second message can bring Agenda back to the
                // front.
                ZaldeRix.webView21.Focus();
                ZaldeRix.webView21.Actuar("{\"key\":\"net_agenda\",\"Url\":\"https://app.accounting.example/agenda\"}");
                Ui.Esperar();
                // Still exactly one Agenda form: the repeated message focuses the existing window
                // instead of opening a new one.
                Assert.Single(Application.OpenForms.Cast<Form>(), f => f.Name == "Agenda");
                Assert.True(agenda.ContainsFocus);
            });
        }

        [Fact]
        public void MensajeNetVariablesMuestraLasVariables()
        {
            Ui.Run(() =>
            {
                AbrirPrincipal();
                // Set after the window opens, so the dialog reads the current value.
                Program.admin_estate_id = "7";
                string texto = null;
                // Armed before Actuar, because the MessageBox opens inside that call. The timer
                // reads the text and closes the box with OK.
                Ui.Contestar(dialogo => { texto = Ui.Texto(dialogo); dialogo.DialogResult = DialogResult.OK; });
                ZaldeRix.webView21.Actuar("{\"key\":\"net_variables\"}");
                // texto is already filled, because Actuar returns only after the modal box closes.
                Assert.Contains("version: 61.106", texto);
                Assert.Contains("admin_estate_id: 7", texto);
            });
        }

        [Fact]
        public void MensajeNetUkcboxArrancaUkcBoxConUnArgumentoPorValor()
        {
            // UkcBox.exe de prueba que escribe sus argumentos; Mono comprueba la ruta tal cual y ejecuta la de barras /.
            string ukcBox = @"C:\Alsanex\UkcBox\UkcBox.exe", argumentos = Path.GetFullPath("argumentos_ukcbox.txt");
            // The old output is removed, so the polling below sees only this run.
            File.Delete(argumentos);
            Directory.CreateDirectory("C:/Alsanex/UkcBox");
            // A shell script that writes each argument it receives on its own line of the output
            // file.
            File.WriteAllText("C:/Alsanex/UkcBox/UkcBox.exe", "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + argumentos + "\n");
            Process.Start("chmod", "+x C:/Alsanex/UkcBox/UkcBox.exe").WaitForExit();
            // On Linux the name with backslashes is one ordinary file in the working directory,
            // while the slash form is a tree under a folder named "C:". The test creates both.
            File.Copy("C:/Alsanex/UkcBox/UkcBox.exe", ukcBox, true);
            Ui.Run(() =>
            {
                AbrirPrincipal();
                // Values with spaces ("mi empresa.pfx", "clave 1", "op 5") show whether each one
                // arrives as a single argument.
                ZaldeRix.webView21.Actuar("{\"key\":\"net_ukcbox\",\"Admin_estate_id\":\"7\",\"File\":\"mi empresa.pfx\",\"Pass_file\":\"clave 1\",\"Url\":\"https://app.accounting.example/ukc\",\"Cn\":\"op 5\"}");
                // Waits up to 50 × 100 ms, about 5 seconds, for the script to write.
                for (int i = 0; i < 50 && !File.Exists(argumentos); i++)
                    Ui.Esperar(100);
            });
            // Removes the relative "C:" folder tree created above.
            Directory.Delete("C:", true);
            File.Delete(ukcBox);
            // All five values arrive in order, each as one argument.
            Assert.Equal(new[] { "7", "mi empresa.pfx", "clave 1", "https://app.accounting.example/ukc", "op 5" }, File.ReadAllLines(argumentos));
        }

        [Fact]
        public void AccesoDenegadoVaAlLogoutYBorraElPerfil()
        {
            Ui.Run(() =>
            {
                AbrirPrincipal();
                // Read before acting, because the folder is expected to be gone afterwards.
                string perfil = ZaldeRix.webView21.CoreWebView2.Environment.UserDataFolder;
                List<string> navegaciones = new List<string>();
                // Records every address the control starts to navigate to, including those the
                // window itself requests.
                ZaldeRix.webView21.NavigationStarting += (s, e) => navegaciones.Add(e.Uri);
                ZaldeRix.webView21.Actuar("https://app.accounting.example/usermgmt/Users/accessDenied");
                Ui.Esperar();
                Assert.Contains("https://app.accounting.example/logout/", navegaciones);
                Assert.False(Directory.Exists(perfil));
            });
        }

        [Fact]
        public void DireccionDeSalidaCierraZaldeRix2YBorraSuPerfil()
        {
            Ui.Run(() =>
            {
                ZaldeRix2 segunda = AbrirZaldeRix2();
                string perfil = ZaldeRix2.webView22.CoreWebView2.Environment.UserDataFolder;
                // Navigating to this address closes ZaldeRix2.
                ZaldeRix2.webView22.Actuar("https://main.example/");
                Ui.Esperar();
                Assert.False(Directory.Exists(perfil));
                Assert.True(segunda.IsDisposed);

                // Si el perfil no se puede borrar, la ventana se cierra igual, sin volver a preguntar.
                segunda = AbrirZaldeRix2();
                // Deleting the folder first is how the test makes the window's own deletion fail.
                Directory.Delete(ZaldeRix2.webView22.CoreWebView2.Environment.UserDataFolder, true);
                // Answers No to any question that appears; disposed below whether or not one came.
                System.Windows.Forms.Timer pregunta = Ui.Contestar(dialogo => dialogo.DialogResult = DialogResult.No);
                ZaldeRix2.webView22.Actuar("https://main.example/");
                Ui.Esperar();
                pregunta.Dispose();
                Assert.True(segunda.IsDisposed);
            });
        }

        [Fact]
        public void DescargaSeGuardaDondeSeEligeOSeCancela()
        {
            Ui.Run(() =>
            {
                AbrirPrincipal();
                // A unique folder, so parallel or earlier runs do not collide.
                string carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(carpeta);
                string origen = Path.Combine(carpeta, "informe.txt");
                File.WriteAllText(origen, "balance");
                string elegido = Path.Combine(carpeta, "guardado.txt");

                Ui.Contestar(dialogo =>
                {
                    // In Mono's save dialog, the file name box starts with the downloaded name; it
                    // is replaced with the full chosen path before Save is clicked.
                    dialogo.Controls.OfType<ComboBox>().Single(c => c.Text == "informe.txt").Text = elegido;
                    dialogo.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                });
                ZaldeRix.webView21.Actuar(new Uri(origen).AbsoluteUri);
                Ui.Esperar();
                // The content arrives at the chosen path, not in Downloads.
                Assert.Equal("balance", File.ReadAllText(elegido));

                // Where the cancelled file would have been saved by default.
                string descargas = Path.Combine(Syroot.Windows.IO.KnownFolders.Downloads.Path, "cancelado.txt");
                File.WriteAllText(Path.Combine(carpeta, "cancelado.txt"), "no");
                Ui.Contestar(dialogo => dialogo.DialogResult = DialogResult.Cancel);
                ZaldeRix.webView21.Actuar(new Uri(Path.Combine(carpeta, "cancelado.txt")).AbsoluteUri);
                Ui.Esperar();
                // Cancelling in the dialog leaves nothing in Downloads.
                Assert.False(File.Exists(descargas));
                Directory.Delete(carpeta, true);
            });
        }

        [Fact]
        public void CtrlJAbreYCierraLaListaDeDescargas()
        {
            Ui.Run(() =>
            {
                AbrirPrincipal();
                // Each Ctrl+J switches the download list; the flag is set by
                // OpenDefaultDownloadDialog and cleared by CloseDefaultDownloadDialog.
                Teclas(ZaldeRix.webView21, "ctrl+j");
                Assert.True(ZaldeRix.webView21.CoreWebView2.IsDefaultDownloadDialogOpen);
                Teclas(ZaldeRix.webView21, "ctrl+j");
                Assert.False(ZaldeRix.webView21.CoreWebView2.IsDefaultDownloadDialogOpen);

                // ZaldeRix2 handles Ctrl+J in the same way.
                AbrirZaldeRix2();
                Teclas(ZaldeRix2.webView22, "ctrl+j");
                Assert.True(ZaldeRix2.webView22.CoreWebView2.IsDefaultDownloadDialogOpen);
            });
        }

        [Fact]
        public void Ctrl2AbreZaldeRix2YCtrl1VuelveAZaldeRix()
        {
            Ui.Run(() =>
            {
                ZaldeRix principal = AbrirPrincipal();
                // Ctrl+2 opens ZaldeRix2 at the login address of app.example and gives it focus.
                Teclas(ZaldeRix.webView21, "ctrl+2");
                Assert.NotNull(Application.OpenForms["ZaldeRix2"]);
                Assert.StartsWith("https://app.example/net/LoginGet?", ZaldeRix2.webView22.Source.AbsoluteUri);
                Assert.False(principal.ContainsFocus);

                // Ctrl+1 in ZaldeRix2 brings the main window back to focus.
                Teclas(ZaldeRix2.webView22, "ctrl+1");
                Assert.True(principal.ContainsFocus);
            });
        }

        // Lo que Windows manda a WndProc: el menú de sistema (WM_SYSCOMMAND) y el aviso de una segunda instancia.
        static void Mensaje(Form ventana, int msg, int wparam)
        {
            // WndProc is protected, so it is called by reflection. The call on Control's method
            // still dispatches to the form's override. ventana.Handle creates the window handle if
            // needed.
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ventana, new object[] { Message.Create(ventana.Handle, msg, (IntPtr)wparam, IntPtr.Zero) });
            Ui.Esperar();
        }

        [Fact]
        public void MenuDeSistemaYAvisoDeSegundaInstancia()
        {
            Ui.Run(() =>
            {
                ZaldeRix principal = AbrirPrincipal();
                // With 2 as wparam, the system-menu command opens the download list.
                Mensaje(principal, 0x112, 2);
                Assert.True(ZaldeRix.webView21.CoreWebView2.IsDefaultDownloadDialogOpen);
                // With 1 as wparam, the command opens ZaldeRix2 and gives it focus.
                Mensaje(principal, 0x112, 1);
                Form segunda = Application.OpenForms["ZaldeRix2"];
                Assert.True(segunda.ContainsFocus);

                // The same command sent to ZaldeRix2 returns focus to the main window.
                Mensaje(segunda, 0x112, 1);
                Assert.True(principal.ContainsFocus);
                segunda.Focus();
                // RegisterWindowMessage gives the same id for the same name. This message, sent
                // while ZaldeRix2 has focus, must bring the main window forward.
                Mensaje(principal, Program.RegisterWindowMessage("WM_MI_MENSAJE"), 0);
                Assert.True(principal.ContainsFocus);
            });
        }

        [Fact]
        public void CerrarConConexionPulsaElBotonDeCerrarDeLaPagina()
        {
            Ui.Run(() =>
            {
                ZaldeRix principal = AbrirPrincipal();
                // Console output is captured, because scripts run through ExecuteScriptAsync are
                // written to standard output here.
                TextWriter salida = Console.Out;
                StringWriter escrito = new StringWriter();
                Console.SetOut(escrito);
                // With the connection on, closing takes the online path. The static flag is
                // restored in finally, so other tests do not see it.
                Program.internet = true;
                try
                {
                    // After Yes, the window runs the page's close button script.
                    Ui.Contestar(dialogo => dialogo.DialogResult = DialogResult.Yes);
                    principal.Close();
                    Ui.Esperar();
                }
                finally
                {
                    Program.internet = false;
                    Console.SetOut(salida);
                }
                Assert.Contains("$('#btnCerrarNet').click()", escrito.ToString());
                // The window stays open, leaving the actual close to the page.
                Assert.False(principal.IsDisposed);
            });
        }

        [Fact]
        public void CerrarSinConexionPreguntaYConSiBorraElPerfil()
        {
            Ui.Run(() =>
            {
                ZaldeRix principal = AbrirPrincipal();
                ZaldeRix2 segunda = AbrirZaldeRix2();
                string perfil2 = ZaldeRix2.webView22.CoreWebView2.Environment.UserDataFolder;

                // With No, the window stays open.
                Ui.Contestar(dialogo => dialogo.DialogResult = DialogResult.No);
                segunda.Close();
                Ui.Esperar();
                Assert.False(segunda.IsDisposed);

                // With Yes, the window closes and deletes its profile folder.
                Ui.Contestar(dialogo => dialogo.DialogResult = DialogResult.Yes);
                segunda.Close();
                Ui.Esperar();
                Assert.True(segunda.IsDisposed);
                Assert.False(Directory.Exists(perfil2));

                string perfil = ZaldeRix.webView21.CoreWebView2.Environment.UserDataFolder;
                // The main window asks and deletes its profile in the same way.
                Ui.Contestar(dialogo => dialogo.DialogResult = DialogResult.Yes);
                principal.Close();
                Ui.Esperar();
                Assert.False(Directory.Exists(perfil));
                Assert.True(principal.IsDisposed);
            });
        }

        [Fact]
        public void ZaldeRix2EscribeElEnlaceDeBtndownload()
        {
            Ui.Run(() =>
            {
                AbrirZaldeRix2();
                TextWriter salida = Console.Out;
                StringWriter escrito = new StringWriter();
                Console.SetOut(escrito);
                try
                {
                    ZaldeRix2.webView22.Actuar("{\"key\":\"btndownload\",\"Value\":\"https://app.example/tmp/factura.pdf\"}");
                    // Sent after btndownload to show that other keys print nothing.
                    ZaldeRix2.webView22.Actuar("{\"key\":\"btnpdf\",\"Value\":\"https://app.example/tmp/otra.pdf\"}");
                }
                finally
                {
                    Console.SetOut(salida);
                }
                // Exactly one line: only the btndownload link was written.
                Assert.Equal("https://app.example/tmp/factura.pdf" + Environment.NewLine, escrito.ToString());
            });
        }
    }
}
