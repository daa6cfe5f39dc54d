using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace ZaldeRix
{
    /// <summary>
    /// Ventana con un WebView2 que ocupa toda la ventana y navega a su dirección (Program.url_*) al cargarse.
    /// Base de Agenda, Manual, Editor, Tickets y Mail: su nombre y su título son el nombre de la clase,
    /// así la encuentran sus llamadores con Application.OpenForms["Agenda"], etc.
    /// </summary>
    public abstract class VentanaWeb : Form
    {
        private readonly WebView2 webView;

        protected VentanaWeb()
        {
            webView = new WebView2();
            webView.Dock = DockStyle.Fill;
            this.Controls.Add(webView);
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = GetType().Name;
            this.Text = GetType().Name;
            this.Load += (sender, e) => webView.Source = new Uri(Url, UriKind.Absolute);
        }

        /// <summary>
        /// Dirección que abre la ventana, la que fija el mensaje de la página.
        /// </summary>
        protected abstract string Url { get; }
    }
}
