/*
 * Lists the current user's personal-store certificates that are valid at load time, showing
 * subject, serial number and expiry. When the form closes, it gives focus to the open form named
 * by Program.form_prev_certipc, if there is one.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace ZaldeRix
{
    /// <summary>
    /// Certificados de este equipo: los certificados válidos del almacén del usuario actual (mensaje net_certibox).
    /// Al cerrarse devuelve el foco a la ventana que la abrió (Program.form_prev_certipc).
    /// </summary>
    public class CertiPc : Form
    {
        private ListView lvCertificados;

        public CertiPc()
        {
            lvCertificados = new ListView { Name = "lvCertificados", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            lvCertificados.Columns.Add("Sujeto", 380);
            lvCertificados.Columns.Add("Número de serie", 260);
            lvCertificados.Columns.Add("Válido hasta", 140);
            this.Controls.Add(lvCertificados);
            this.ClientSize = new System.Drawing.Size(800, 300);
            this.Name = "CertiPc";
            this.Text = "Certificados de este equipo";
            this.Load += CertiPc_Load;
            this.FormClosed += CertiPc_FormClosed;
        }

        private void CertiPc_Load(object sender, EventArgs e)
        {
            // El mismo almacén y el mismo filtro que FindCertificadoBySerialNumber.
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            // OpenExistingOnly opens the store without creating it; the single-argument
            // constructor uses the personal ("My") store.
            store.Open(OpenFlags.OpenExistingOnly);
            // Only certificates whose validity period includes this moment are kept. Passing false
            // skips chain validation, so self-signed certificates (like those the tests create)
            // still appear.
            X509Certificate2Collection certificados = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            store.Close();

            foreach (X509Certificate2 certificado in certificados)
            {
                // The columns keep this order, so SubItems[1] is the serial number. The expiry
                // date is written as day/month/year with a 24-hour time, for example 05/03/2025
                // 14:30.
                lvCertificados.Items.Add(new ListViewItem(new[] { certificado.Subject, certificado.SerialNumber, certificado.NotAfter.ToString("dd/MM/yyyy HH:mm") }));
            }
        }

        private void CertiPc_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The lookup gives null when that form is no longer open; closing then changes no
            // focus.
            Form anterior = Application.OpenForms[Program.form_prev_certipc];
            if (anterior != null)
            {
                anterior.Focus();
            }
        }
    }
}
