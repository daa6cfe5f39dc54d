// Sustituto del runtime Edge WebView2 (Microsoft.Web.WebView2.Core) para Mono en Linux, donde no existe.
// Mismas firmas que el paquete real, solo los miembros que llama src/: sin navegador, sin red y sin
// motor de scripts. La página es una línea de texto del control WebView2 (ver WinForms.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class WebView2RuntimeNotFoundException : Exception
    {
    }

    public class CoreWebView2EnvironmentOptions
    {
        /// <summary>
        /// Only additionalBrowserArguments is kept here. The language, target version and single
        /// sign-on arguments are ignored, while the real class exposes them as properties.
        /// </summary>
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null,
            string targetCompatibleBrowserVersion = null, bool allowSingleSignOnUsingOSPrimaryAccount = false)
        {
            AdditionalBrowserArguments = additionalBrowserArguments;
        }

        public string AdditionalBrowserArguments { get; set; }
    }

    public class CoreWebView2Environment
    {
        // Versión del sustituto, la que se muestra como Runtime(...).
        private const string VersionSustituto = "120.0.0.0";

        public string UserDataFolder { get; private set; }

        public string BrowserVersionString { get; private set; }

        /// <summary>
        /// Always returns the fixed version and ignores the folder. The real method reports the
        /// installed runtime and throws WebView2RuntimeNotFoundException when none is installed,
        /// which this stub never does.
        /// </summary>
        public static string GetAvailableBrowserVersionString(string browserExecutableFolder = null)
        {
            return VersionSustituto;
        }

        // Compara dos versiones número a número; lo que no es número (p. ej. ".x86") no cuenta.
        public static int CompareBrowserVersions(string version1, string version2)
        {
            List<int> a = Numeros(version1), b = Numeros(version2);
            for (int i = 0; i < Math.Max(a.Count, b.Count); i++)
            {
                int diferencia = (i < a.Count ? a[i] : 0).CompareTo(i < b.Count ? b[i] : 0);
                if (diferencia != 0)
                    return diferencia;
            }
            return 0;
        }

        private static List<int> Numeros(string version)
        {
            List<int> numeros = new List<int>();
            int numero;
            foreach (string parte in version.Split('.'))
            {
                if (!int.TryParse(parte, out numero))
                    break;
                numeros.Add(numero);
            }
            return numeros;
        }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null,
            string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            if (userDataFolder == null)
                userDataFolder = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName + ".WebView2";
            Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment { UserDataFolder = userDataFolder, BrowserVersionString = VersionSustituto });
        }
    }

    public enum CoreWebView2PdfToolbarItems
    {
        None = 0
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; }
        public CoreWebView2PdfToolbarItems HiddenPdfToolbarItems { get; set; }
        public bool IsZoomControlEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
    }

    public class CoreWebView2
    {
        private readonly Action<bool> mostrarDescargas;

        internal CoreWebView2(CoreWebView2Environment environment, Action<bool> mostrarDescargas)
        {
            Environment = environment;
            this.mostrarDescargas = mostrarDescargas;
        }

        public event EventHandler<CoreWebView2DownloadStartingEventArgs> DownloadStarting;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public CoreWebView2Environment Environment { get; private set; }

        // No hay proceso de navegador.
        public uint BrowserProcessId
        {
            get { return 0; }
        }

        public bool IsDefaultDownloadDialogOpen { get; private set; }

        /// <summary>
        /// Shows the list under the address line instead of the browser's download dialog.
        /// </summary>
        public void OpenDefaultDownloadDialog()
        {
            IsDefaultDownloadDialogOpen = true;
            mostrarDescargas(true);
        }

        public void CloseDefaultDownloadDialog()
        {
            IsDefaultDownloadDialogOpen = false;
            mostrarDescargas(false);
        }

        // No se ejecuta nada: el script se escribe en la salida estándar.
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            Console.WriteLine(javaScript);
            return Task.FromResult("null");
        }

        internal void OnDownloadStarting(CoreWebView2DownloadStartingEventArgs args)
        {
            DownloadStarting?.Invoke(this, args);
        }
    }

    public class CoreWebView2Deferral : IDisposable
    {
        private Action completar;

        internal CoreWebView2Deferral(Action completar)
        {
            this.completar = completar;
        }

        public void Complete()
        {
            Action accion = completar;
            completar = null;
            accion?.Invoke();
        }

        public void Dispose()
        {
            Complete();
        }
    }

    public class CoreWebView2DownloadStartingEventArgs : EventArgs
    {
        private readonly Action completar;
        internal bool Aplazada;

        internal CoreWebView2DownloadStartingEventArgs(string resultFilePath, Action completar)
        {
            ResultFilePath = resultFilePath;
            this.completar = completar;
        }

        public string ResultFilePath { get; set; }
        public bool Cancel { get; set; }
        public bool Handled { get; set; }

        public CoreWebView2Deferral GetDeferral()
        {
            Aplazada = true;
            return new CoreWebView2Deferral(completar);
        }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson)
        {
            WebMessageAsJson = webMessageAsJson;
        }

        public string WebMessageAsJson { get; private set; }
    }

    public class CoreWebView2SourceChangedEventArgs : EventArgs
    {
    }
}
