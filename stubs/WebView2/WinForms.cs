// Sustituto del control WebView2 de WinForms (Microsoft.Web.WebView2.WinForms) para Mono en Linux.
// La página es una línea de texto: muestra la dirección navegada, e Intro en ella es la página actuando
// (Actuar): un texto que empieza por { se envía como mensaje web, una dirección file:// inicia una
// descarga y cualquier otro texto se navega. La lista de descargas se muestra debajo de la línea.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
    }

    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox linea = new TextBox { Dock = DockStyle.Top };
        private readonly ListBox descargas = new ListBox { Dock = DockStyle.Fill, Visible = false };
        private Uri source;

        public WebView2()
        {
            Controls.Add(descargas);
            Controls.Add(linea);
            linea.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.SuppressKeyPress = true;
                    Actuar(linea.Text);
                }
                OnKeyDown(e);
            };
        }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;

        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; }

        public CoreWebView2 CoreWebView2 { get; private set; }

        // Como en el control real, asignar Source antes de inicializar crea el entorno por defecto.
        public Uri Source
        {
            get { return source; }
            set
            {
                if (CoreWebView2 == null)
                    EnsureCoreWebView2Async(null).Wait();
                Navegar(value);
            }
        }

        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 != null)
                return;
            if (environment == null)
                environment = await CoreWebView2Environment.CreateAsync();
            CoreWebView2 = new CoreWebView2(environment, abierta => descargas.Visible = abierta);
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs());
        }

        // La página actúa con el texto de la línea: mensaje web, descarga de un file:// o navegación.
        public void Actuar(string texto)
        {
            Uri direccion;
            if (texto.StartsWith("{"))
            {
                WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(texto));
            }
            else if (Uri.TryCreate(texto, UriKind.Absolute, out direccion) && direccion.IsFile)
            {
                Descargar(direccion.LocalPath);
            }
            else
            {
                Source = new Uri(texto);
            }
        }

        private void Navegar(Uri direccion)
        {
            CoreWebView2NavigationStartingEventArgs args = new CoreWebView2NavigationStartingEventArgs(direccion.AbsoluteUri);
            NavigationStarting?.Invoke(this, args);
            if (args.Cancel || IsDisposed)
                return;
            source = direccion;
            linea.Text = direccion.ToString();
            SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
        }

        private void Descargar(string origen)
        {
            string destino = Path.Combine(Syroot.Windows.IO.KnownFolders.Downloads.Path, Path.GetFileName(origen));
            CoreWebView2DownloadStartingEventArgs args = null;
            args = new CoreWebView2DownloadStartingEventArgs(destino, () =>
            {
                if (args.Cancel)
                    return;
                Directory.CreateDirectory(Path.GetDirectoryName(args.ResultFilePath));
                File.Copy(origen, args.ResultFilePath, true);
                descargas.Items.Add(args.ResultFilePath);
            });
            CoreWebView2.OnDownloadStarting(args);
            if (!args.Aplazada)
                args.GetDeferral().Complete();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
