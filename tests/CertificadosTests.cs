/*
 * Creates throwaway self-signed certificates with openssl and places them as password-protected
 * .pfx files under the folder named by ZALDERIX_SERVIDOR. Through ZaldeRix and ZaldeRix2 it then
 * checks installing, installing again, uninstalling, rejecting a file name that contains a path,
 * and the CertiPc list. Every test runs inside Ui.Run on the shared STA thread. Tests that install
 * a certificate uninstall it again at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZaldeRix.Tests
{
    public class CertificadosTests
    {
        /// <summary>
        /// Stays null when the variable is unset, and then Path.Combine in Pfx throws
        /// ArgumentNullException.
        /// </summary>
        static readonly string servidor = Environment.GetEnvironmentVariable("ZALDERIX_SERVIDOR");

        // Crea con openssl un pfx con contraseña y lo deja en el servidor sustituto como host/tmp_cer/7_fichero.
        static string Pfx(string host, string fichero)
        {
            // Builds 16 hex digits: a "1" plus 15 from a GUID. Because the first byte is 0x1_, its
            // high bit is clear, so the DER integer needs no leading 00.
            // X509Certificate2.SerialNumber then reads back exactly this uppercase string.
            string serie = "1" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant();
            string carpeta = Path.Combine(servidor, host, "tmp_cer");
            Directory.CreateDirectory(carpeta);
            // The key and certificate files stay in the same folder next to the .pfx.
            string clave = Path.Combine(carpeta, fichero + ".key"), cert = Path.Combine(carpeta, fichero + ".crt");
            // Makes a self-signed certificate valid for 30 days, with an unencrypted key (-nodes).
            // Its subject CN=Empresa<serial> ties the subject to the serial, and the first test
            // checks that.
            Openssl(string.Format("req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=Empresa{0} -set_serial 0x{0} -keyout {1} -out {2}", serie, clave, cert));
            // Uses SHA1/3DES encryption and a SHA1 MAC instead of openssl's newer defaults, with
            // "clave1" as the password. The output name "7_" + fichero matches the "7" the tests
            // pass as the second argument.
            Openssl(string.Format("pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:clave1 -inkey {0} -in {1} -out {2}",
                clave, cert, Path.Combine(carpeta, "7_" + fichero)));
            // Same form as SerialNumber: uppercase hex with no 0x.
            return serie;
        }

        static void Openssl(string argumentos)
        {
            // Standard error is read to the end before WaitForExit, so a full pipe cannot stall
            // openssl. Any nonzero exit code fails the calling test.
            Process openssl = Process.Start(new ProcessStartInfo("openssl", argumentos) { UseShellExecute = false, RedirectStandardError = true });
            openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();
            Assert.Equal(0, openssl.ExitCode);
        }

        [Fact]
        public void SeInstalaDesdeElServidorYDespuesYaEstaInstalado()
        {
            Ui.Run(() =>
            {
                // Not shown: the certificate methods are called directly on the form.
                ZaldeRix principal = new ZaldeRix();
                string fichero = Guid.NewGuid().ToString("N") + ".pfx";
                // The main window's server files sit under app.accounting.example, the host of its
                // login address; ZaldeRix2 uses app.example.
                string serie = Pfx("app.accounting.example", fichero);

                string instalado = principal.FindCertificadoBySerialNumber(serie, "7", fichero, "clave1", "1");
                // The first call downloads and installs the certificate.
                Assert.EndsWith("se há instalado correctamente en este equipo", instalado);
                // No copy of the downloaded .pfx may be left in the local certificate folder after
                // installing.
                Assert.False(File.Exists(Path.Combine(@"C:\Alsanex\\_Certificados_pfx\\", fichero)));

                // The second call finds the serial already in the store and reports the
                // certificate's subject.
                string otraVez = principal.FindCertificadoBySerialNumber(serie, "7", fichero, "clave1", "1");
                Assert.Contains("ya está instalado en este equipo", otraVez);
                Assert.Contains("CN=Empresa" + serie, otraVez);
                principal.DeleteCertificadoBySerialNumber(serie, "7", fichero, "clave1", "1");
            });
        }

        [Fact]
        public void SeDesinstalaYDespuesNoEstaInstalado()
        {
            Ui.Run(() =>
            {
                ZaldeRix principal = new ZaldeRix();
                string fichero = Guid.NewGuid().ToString("N") + ".pfx";
                string serie = Pfx("app.accounting.example", fichero);
                principal.FindCertificadoBySerialNumber(serie, "7", fichero, "clave1", "1");

                // Deleting twice is allowed: the first call removes the certificate and the second
                // only reports that it is not installed.
                Assert.EndsWith("se ha desinstalado de este equipo.", principal.DeleteCertificadoBySerialNumber(serie, "7", fichero, "clave1", "1"));
                Assert.EndsWith("no está instalado en este equipo", principal.DeleteCertificadoBySerialNumber(serie, "7", fichero, "clave1", "1"));
            });
        }

        [Fact]
        public void UnFicheroConRutaNoSeDescarga()
        {
            Ui.Run(() =>
            {
                ZaldeRix principal = new ZaldeRix();
                // A fixed name is enough here because this certificate is never installed.
                string serie = Pfx("app.accounting.example", "x.pfx");
                // A name containing "../" is refused before anything is downloaded.
                string resultado = principal.FindCertificadoBySerialNumber(serie, "7", "../x.pfx", "clave1", "1");
                Assert.EndsWith("el nombre del fichero no es válido.", resultado);
                // GetFullPath resolves the ".." to the folder above the certificate folder, where
                // no x.pfx may appear.
                Assert.False(File.Exists(Path.GetFullPath(Path.Combine(@"C:\Alsanex\\_Certificados_pfx\\", "../x.pfx"))));

                // Set before every ZaldeRix2 construction in these tests.
                Program.cierreDirectoZaldeRix2 = "no";
                Assert.EndsWith("el nombre del fichero no es válido.", new ZaldeRix2().FindCertificadoBySerialNumber(serie, "7", "../x.pfx", "clave1", "2"));
            });
        }

        [Fact]
        public void ZaldeRix2InstalaDesdeSuDireccionHttps()
        {
            Ui.Run(() =>
            {
                Program.cierreDirectoZaldeRix2 = "no";
                ZaldeRix2 segunda = new ZaldeRix2();
                string fichero = Guid.NewGuid().ToString("N") + ".pfx";
                // Placed under app.example, the host of ZaldeRix2's https address.
                string serie = Pfx("app.example", fichero);

                Assert.EndsWith("se há instalado correctamente en este equipo", segunda.FindCertificadoBySerialNumber(serie, "7", fichero, "clave1", "2"));
                Assert.EndsWith("se ha desinstalado de este equipo.", segunda.DeleteCertificadoBySerialNumber(serie, "7", fichero, "clave1", "2"));
            });
        }

        [Fact]
        public void CertiPcListaLosCertificadosYDevuelveElFoco()
        {
            Ui.Run(() =>
            {
                ZaldeRix principal = new ZaldeRix();
                // Shown so the focus checks below have a visible window.
                principal.Show();
                string fichero = Guid.NewGuid().ToString("N") + ".pfx";
                string serie = Pfx("app.accounting.example", fichero);
                principal.FindCertificadoBySerialNumber(serie, "7", fichero, "clave1", "1");
                try
                {
                    // Text that starts with { reaches the page's message handler as a web message;
                    // net_certibox opens CertiPc.
                    ZaldeRix.webView21.Actuar("{\"key\":\"net_certibox\"}");
                    // Pumps messages so CertiPc loads its list and takes focus.
                    Ui.Esperar();
                    Form certiPc = Application.OpenForms["CertiPc"];
                    ListView lista = certiPc.Controls.OfType<ListView>().Single();
                    // Column 1 holds the serial number.
                    Assert.Contains(lista.Items.Cast<ListViewItem>(), item => item.SubItems[1].Text == serie);
                    Assert.False(principal.ContainsFocus);

                    certiPc.Close();
                    Ui.Esperar();
                    // Focus goes back to the main window through CertiPc's FormClosed handler.
                    Assert.True(principal.ContainsFocus);
                }
                finally
                {
                    // Runs even when an assertion fails, so the installed certificate is always
                    // removed.
                    principal.DeleteCertificadoBySerialNumber(serie, "7", fichero, "clave1", "1");
                }
            });
        }
    }
}
