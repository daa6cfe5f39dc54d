using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Management;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace ZaldeRix
{
    public partial class ZaldeRix : System.Windows.Forms.Form
    {
        // Constants used in Windows API for manipulate system menu
        const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// MF_STRING adds a text item; MF_SEPARATOR adds a divider line.
        /// </summary>
        const int MF_STRING = 0x0;
        const int MF_SEPARATOR = 0x800;

        //Create the Edge Browser control
        public static WebView2 webView21;

        // Activa la ventana del programa ZaldeRix
        // source: https://stackoverflow.com/questions/15438590/to-look-for-a-running-program-and-if-it-exist-then-activate-that-window/15438730#15438730
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Añade un nuevo menú al menú de sistema.
        /// source: https://stackoverflow.com/questions/1235050/how-to-add-a-custom-menu-item-to-a-form-control-box-menu/78781#78781
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]

        private static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InsertMenu(IntPtr hMenu, int uPosition, int uFlags, int uIDNewItem, string lpNewItem);

        /// <summary>
        /// These ids are passed to AppendMenu and matched against WParam of WM_SYSCOMMAND. They
        /// must stay distinct from each other.
        /// </summary>
        int SYSMENU_INSTANCIA = 0x1;
        int SYSMENU_DESCARGAS = 0x2;

        #region Propiedades

        /// <summary>
        /// The field names are the JSON property names expected from the page; renaming one breaks
        /// that message field.
        /// </summary>
        public struct JsonObject
        {
            public string key;
            public string Value;
            public string Sn;
            public string Cn;
            public string Admin_estate_id;
            public string File;
            public string Pass_file;
            public string Id;
            public string Alert;
            public string Url;
        }

        #endregion
        public ZaldeRix()
        {
            InitializeComponent();

            // InitAsync is async void, so the constructor returns at its first await without
            // waiting for WebView2 to be ready.
            InitAsync();
        }
        private async void InitAsync()
        {
            // Detectamos la edición de Webview2 Runtime que haya instalada en el ordenador
            string WebView2_Runtime_version_instalada = null;

            try
            {
                WebView2_Runtime_version_instalada = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (WebView2RuntimeNotFoundException)
            {
            }

            // A null version means no runtime was found. The bundled installer is run and awaited
            // so the check can be repeated.
            if (WebView2_Runtime_version_instalada == null)
            {
                // No hay ninguna edición de Webview2 Runtime instalada, se ejecuta el instalador que se encuentra en la carpeta de la aplicación.
                Process.Start(Application.StartupPath + "\\MicrosoftEdgeWebview2Setup.exe", " /install").WaitForExit();

                // Volvemos a detectar si se ha instalado la edición del Webview2 Runtime, para poder continuar con la ejecución de la aplicación, en otro caso salir de la misma.
                try
                {
                    WebView2_Runtime_version_instalada = CoreWebView2Environment.GetAvailableBrowserVersionString();
                }
                catch (WebView2RuntimeNotFoundException)
                {
                }

                if (WebView2_Runtime_version_instalada == null)
                {
                    // Mostramos el mensaje en español para que lo vea el cliente.
                    MessageBox.Show("WebView2 no instalado en este Pc, no se puede iniciar ZaldeRix.");
                    // La edición de Webview2 Runtime no esta instalada en el ordenador, no es posible iniciar la aplicación, cerramos la aplicación.
                    Application.Exit();
                    return;
                }
            }

            // Tenemos la edición de Webview2 Runtime instalado en el ordenador y podemos llamar a la creación del folder que va a ser utilizado como repositorio de los datos cookies, caché, etc de la edición de Webview2 Runtime instalada.
            Console.WriteLine("WebView2 Runtime está ya instalado en este equipo con la versión: " + WebView2_Runtime_version_instalada);

            // Each start gets a new GUID folder under profiles_temp, so cookies and cache are
            // never shared between runs. The folder is deleted on exit.
            var folder21 = Guid.NewGuid().ToString();   // Guid que generar
            Program.userDataFolder1 = Path.Combine(Application.StartupPath + "\\profiles_temp\\", folder21);

            string webView2_exe = null;

            CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions(null, null, null, false);
            // The browser connects directly and ignores system proxy settings.
            options.AdditionalBrowserArguments = "--no-proxy-server";

            // A null executable folder makes WebView2 use the installed runtime found above.
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(webView2_exe, Program.userDataFolder1, options);

            // Esperamos a que termine la creación de Webview2 Runtime environment.
            try
            {
                await webView21.EnsureCoreWebView2Async(env);
            }
            catch (Exception ev)
            {
                MessageBox.Show(ev.ToString());
                Application.Exit();
                return;
            }
            Console.WriteLine("userDataFolder1: " + Program.userDataFolder1);

            // Tenemos el resultado de la comprobación en la variable global.
            Program.WebView2_Runtime_version = webView21.CoreWebView2.Environment.BrowserVersionString;
            Console.WriteLine("WebView2 Runtime version que se vá a instalar: " + Program.WebView2_Runtime_version);
        }
        /// <summary>
        /// This runs once the core exists. Settings and the download handler are applied before any
        /// page is shown.
        /// </summary>
        private void webView21_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            webView21.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
            webView21.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView21.CoreWebView2.Settings.HiddenPdfToolbarItems = CoreWebView2PdfToolbarItems.None;
            webView21.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView21.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView21.CoreWebView2.Settings.AreDevToolsEnabled = false;
        }
        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs args)
        {
            // The deferral holds the download until it is disposed, so WebView2 waits for the save
            // dialog instead of using its default path.
            CoreWebView2Deferral deferral = args.GetDeferral();

            // The dialog is posted to run after this handler returns. The using block completes
            // the deferral only once the user has answered.
            SynchronizationContext.Current.Post((_) =>
            {
                using (deferral){
                    // The save dialog starts in the user's Downloads known folder.
                    string userDownloads = Syroot.Windows.IO.KnownFolders.Downloads.Path;
                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                    saveFileDialog1.Filter = "All files (*.*)|*.*";
                    saveFileDialog1.FilterIndex = 2;
                    saveFileDialog1.RestoreDirectory = true;
                    saveFileDialog1.InitialDirectory = userDownloads;
                    // The suggested name is the one WebView2 chose for the download.
                    string Nombrefichero = Path.GetFileName(args.ResultFilePath);
                    saveFileDialog1.FileName = Nombrefichero;
                    string ruta = "";
                    DialogResult result = saveFileDialog1.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        try
                        {
                            Stream fileStream;
                            // OpenFile creates or truncates the chosen file. Its handle is closed
                            // at once so WebView2 can write to the same path. If the file is
                            // locked, OpenFile throws and the download is cancelled.
                            if ((fileStream = saveFileDialog1.OpenFile()) != null)
                            {
                                ruta = Path.GetFullPath((saveFileDialog1.FileName));
                                //open file
                                args.ResultFilePath = ruta;
                                fileStream.Close();
                            }
                        }
                        catch
                        {
                            args.Cancel = true;
                            MessageBox.Show("No se puede realizar la descarga, el fichero " + saveFileDialog1.FileName + " ya ha sido descargado anteriormente y está siendo bloqueado por otro programa, cierre el programa que está utilizando este fichero o guárdelo con otro nombre, e intente de nuevo la descarga.");
                        }
                    }
                    else
                    {
                        // Handled also suppresses WebView2's own download UI for this cancelled
                        // download.
                        args.Cancel = true;
                        args.Handled = true;
                    }
                }
            }, null);
        }

        /// <summary>
        /// Este método se llama justo después se crea el handle del formulario actual (gestor de ventanas de Win32).
        /// El handle del formulario es un contenedor general para un recurso del sistema.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Passing false returns the window's menu for editing. Doing this in OnHandleCreated
            // re-adds the items if the handle is ever recreated.
            IntPtr hMenu = GetSystemMenu(this.Handle, false);

            AppendMenu(hMenu, MF_SEPARATOR, 0, string.Empty);
            AppendMenu(hMenu, MF_STRING, SYSMENU_INSTANCIA, "&ZaldeRix2 (Ctrl+2)");
            AppendMenu(hMenu, MF_STRING, SYSMENU_DESCARGAS, "&Descargas (Ctrl+J)");
        }

        // Función de entrada para los accesos directos done el KeyEvenHandler del webview2
        private void webView21_KeyDown(object sender, KeyEventArgs e)
        {
            // The check requires Ctrl alone, so Ctrl+Shift+2 or Ctrl+Alt+J do nothing here.
            if (ModifierKeys == Keys.Control)
            {
                if (e.KeyCode == Keys.D2)
                {
                    browser2();
                }

                if (e.KeyCode == Keys.J)
                {
                    // The same key toggles the download dialog open and closed. The system-menu
                    // item does the same.
                    if (webView21.CoreWebView2.IsDefaultDownloadDialogOpen)
                        webView21.CoreWebView2.CloseDefaultDownloadDialog();
                    else
                        webView21.CoreWebView2.OpenDefaultDownloadDialog();
                }
            }
        }

        // Función para realizar el proceso para sacar una segunda instancia del navegador si no hay ya abierta otra instancia..
        private void browser2()
        {
            // SingleOrDefault throws if more than one form has this name, so at most one ZaldeRix2
            // is expected to be open at a time.
            Form ZaldeRix2Activated = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "ZaldeRix2").SingleOrDefault();
            if (ZaldeRix2Activated != null)
            {
                var ZaldeRix2Instancia = Application.OpenForms["ZaldeRix2"];
                if (ZaldeRix2Instancia != null)
                {
                    ZaldeRix2Instancia.Focus();
                    ZaldeRix2Instancia.Show();
                }
            }
            else
            {
                ZaldeRix2 ZaldeRix2Instancia = new ZaldeRix2();
                ZaldeRix2Instancia.Show();
            }
        }

        /// <summary>
        /// Este método se llama por windows para obtener instrucciones sobre que tiene que hacer con eventos que ocurran con este proceso.
        /// NOTA: Debido a que el evento se lo apropia el programa ZaldeRix nos e liga a ningún control.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The id for this registered name is looked up on every message. A matching message
            // brings this window forward and is not passed to the base procedure.
            int MSGID = Program.RegisterWindowMessage("WM_MI_MENSAJE");

            if (m.Msg == MSGID)
            {
                // 1 is SW_SHOWNORMAL, which restores the window if it is minimized before it is
                // brought to the foreground.
                ShowWindow(this.Handle, 1);
                SetForegroundWindow(this.Handle);
                
                var ZaldeRixInstancia = Application.OpenForms["ZaldeRix"] as ZaldeRix;
                if (ZaldeRixInstancia != null)
                {
                    ZaldeRixInstancia.Focus();
                }
            }
            else
                base.WndProc(ref m);

            // Eventos de los menus del sistema de la edición 3 de ZaldeRix
            // Atajo para crear una nueva instancia de ZaldeRix
            if (((m.Msg == WM_SYSCOMMAND) && ((int)m.WParam == SYSMENU_INSTANCIA)))
            {
                browser2();
            }

            // Atajo para descargar ficheros desde ZaldeRix (ctrl + j)
            if (((m.Msg == WM_SYSCOMMAND) && ((int)m.WParam == SYSMENU_DESCARGAS)))
            {
                if (webView21.CoreWebView2.IsDefaultDownloadDialogOpen)
                    webView21.CoreWebView2.CloseDefaultDownloadDialog();
                else
                    webView21.CoreWebView2.OpenDefaultDownloadDialog();
            }
        }

        /// <summary>
        /// Llamado a la función para instalar el UKCBOX.
        /// </summary>
        private void installUkcbox()
        {
            if (!File.Exists(@"C:\Alsanex\UkcBox\UkcBox.exe"))
            {
                WebClient cliente = new WebClient();
                string url = "https://portal.example/net/install_ukcbox.exe";
                cliente.DownloadFile(url, @"C:\Alsanex\\ZaldeRix\\install_ukcbox.exe");

                if (File.Exists(@"C:\Alsanex\ZaldeRix\install_ukcBox.exe"))
                {
                    Process.Start(@"C:\Alsanex\\ZaldeRix\\install_ukcbox.exe").WaitForExit();
                    File.Delete(@"C:\Alsanex\ZaldeRix\install_ukcBox.exe");
                }
            }
        }

        /// <summary>
        /// Función para detectar los mensajes que se manden desde javascript
        /// llamando a webView21.CoreWebView2.PostWebMessageAsJson.
        /// NOTA:Ya podemos utilizar en nuestro código la siguiente invocación,
        /// webView21.CoreWebView2.PostWebMessageAsJson(@"{ ""key"": ""Get_WebMessage"", ""Value"":""my custom message"" }");
        /// a webView21.CoreWebView2.PostWebMessageAsJson(``) ya que da problemas para la compilación C++.
        /// </summary>
        private void WebView21_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Json.NET fills the struct fields by name, matching case-insensitively when no exact
            // match exists. Missing fields stay null, and a null key falls to default.
            JsonObject data = JsonConvert.DeserializeObject<JsonObject>(e.WebMessageAsJson);
            Debug.WriteLine(data.key);
            string Sn = "";
            string Admin_estate_id = "";
            string Cn = "";
            string file = "";
            string pass_file = "";
            string id = "";
            string alert = "";
            string url = "";
            switch (data.key)
            {
                #region ukcbox
                case "net_ukcbox":
                    // Instalar el UKC-BOX si no lo estuviera
                    installUkcbox();

                    file = data.File;
                    pass_file = data.Pass_file;
                    url = data.Url;
                    Cn = data.Cn;
                    Admin_estate_id = data.Admin_estate_id;

                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.UseShellExecute = false;
                    // Each value is quoted so embedded spaces do not split arguments. UkcBox.exe
                    // receives them by position: admin estate id, file, password, url, cn.
                    startInfo.Arguments = ZaldeRix2.QuoteArgument(Admin_estate_id) + " " + ZaldeRix2.QuoteArgument(file) + " " + ZaldeRix2.QuoteArgument(pass_file) + " " + ZaldeRix2.QuoteArgument(url) + " " + ZaldeRix2.QuoteArgument(Cn);
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.FileName = @"C:\Alsanex\UkcBox\UkcBox.exe";
                    Process.Start(startInfo);
                    break;
                #endregion

                #region Agenda
                case ("net_agenda"):
                    Program.url_agenda = data.Url;
                    // The URL is stored before the form opens. An Agenda form that is already open
                    // is only focused and maximized, not reloaded here.
                    Form AgendaActivated = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Agenda").SingleOrDefault();
                    if (AgendaActivated != null)
                    {
                        var agenda = Application.OpenForms["Agenda"] as Agenda;
                        if (agenda != null)
                        {
                            agenda.Focus();
                            agenda.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Agenda newAgenda = new Agenda();
                        newAgenda.StartPosition = FormStartPosition.CenterScreen;
                        newAgenda.Show();
                        newAgenda.Focus();
                    }
                    break;
                #endregion

                #region Manual
                case ("net_manual"):
                    Program.url_manual = data.Url;
                    Form manualActivated = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Manual").SingleOrDefault();
                    if (manualActivated != null)
                    {
                        var manual = Application.OpenForms["Manual"] as Manual;
                        if (manual != null)
                        {
                            manual.Focus();
                            manual.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Manual newManual = new Manual();
                        newManual.StartPosition = FormStartPosition.CenterScreen;
                        newManual.Show();
                        newManual.Focus();
                    }
                    break;
                #endregion

                #region Editor
                case ("net_editor"):
                    Program.url_editor = data.Url;
                    Form editorActivated = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Editor").SingleOrDefault();
                    if (editorActivated != null)
                    {
                        var editor = Application.OpenForms["Editor"] as Editor;
                        if (editor != null)
                        {
                            editor.Focus();
                            editor.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Editor newEditor = new Editor();
                        newEditor.StartPosition = FormStartPosition.CenterScreen;
                        newEditor.Show();
                        newEditor.Focus();
                    }
                    break;
                #endregion

                #region btnUrl
                case ("btnUrl"):
                    Uri enlace;
                    // Only absolute http, https and mailto URLs are handed to the shell. Anything
                    // else is ignored without a message.
                    if (Uri.TryCreate(data.Url, UriKind.Absolute, out enlace) &&
                        (enlace.Scheme == Uri.UriSchemeHttp || enlace.Scheme == Uri.UriSchemeHttps || enlace.Scheme == Uri.UriSchemeMailto))
                    {
                        Process.Start(data.Url);
                    }
                    break;
                #endregion

                #region CertiPc
                case ("net_certibox"):
                    // Records which form opened CertiPc. CertiPc is restored to normal size rather
                    // than maximized, and a new one is made TopMost.
                    Program.form_prev_certipc = "ZaldeRix";
                    Form CertiPcActivated = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "CertiPc").SingleOrDefault();
                    if (CertiPcActivated != null)
                    {
                        var certipc = Application.OpenForms["CertiPc"] as CertiPc;
                        if (certipc != null)
                        {
                            certipc.Focus();
                            certipc.WindowState = FormWindowState.Normal;
                        }
                    }
                    else
                    {
                        CertiPc certiPc = new CertiPc();
                        certiPc.StartPosition = FormStartPosition.CenterScreen;
                        certiPc.Show();
                        certiPc.TopMost = true;
                    }
                    break;
                #endregion

                #region Tickets
                case ("net_tickets"):
                    Program.url_tickets = data.Url;
                    Form ticketActivated = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Tickets").SingleOrDefault();
                    if (ticketActivated != null)
                    {
                        var tickets = Application.OpenForms["Tickets"] as Tickets;
                        if (tickets != null)
                        {
                            tickets.Focus();
                            tickets.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Tickets newTicket = new Tickets();
                        newTicket.StartPosition = FormStartPosition.CenterScreen;
                        newTicket.Show();
                        newTicket.Focus();
                    }
                    break;
                #endregion

                #region Mail
                case ("net_mail"):
                    Program.url_mail = data.Url;
                    Form MailActivated = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Mail").SingleOrDefault();
                    if (MailActivated != null)
                    {
                        var mail = Application.OpenForms["Mail"] as Mail;
                        if (mail != null)
                        {
                            mail.Focus();
                            mail.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Mail newMail = new Mail();
                        newMail.StartPosition = FormStartPosition.CenterScreen;
                        newMail.Show();
                        newMail.Focus();
                    }
                    break;
                #endregion

                #region net_find_certificado
                case ("net_find_certificado"):
                    Sn = data.Sn;
                    Admin_estate_id = data.Admin_estate_id;
                    file = data.File;
                    pass_file = data.Pass_file;
                    id = data.Id;
                    alert = data.Alert;
                    // Only the exact value "si" shows the result; otherwise the install or lookup
                    // runs without any message.
                    if (alert == "si")
                    {
                        MessageBox.Show(FindCertificadoBySerialNumber(Sn, Admin_estate_id, file, pass_file, id));
                    }
                    else
                    {
                        FindCertificadoBySerialNumber(Sn, Admin_estate_id, file, pass_file, id);
                    }
                    break;
                #endregion

                #region net_delete_certificado 
                case ("net_delete_certificado"):
                    Sn = data.Sn;
                    Admin_estate_id = data.Admin_estate_id;
                    file = data.File;
                    pass_file = data.Pass_file;
                    id = data.Id;
                    MessageBox.Show(DeleteCertificadoBySerialNumber(Sn, Admin_estate_id, file, pass_file, id));
                    break;
                #endregion

                #region net_variables
                case ("net_variables"):
                    MessageBox.Show("VARIABLES NET" + Environment.NewLine + Environment.NewLine +
                        "version: " + Program.version + Environment.NewLine +
                        "admin_estate_id: " + Program.admin_estate_id + Environment.NewLine +
                        "admin_estate_user_id: " + Program.admin_estate_user_id + Environment.NewLine +
                        "user_id: " + Program.user_id + Environment.NewLine);
                    break;
                #endregion

                default:
                    break;
            }
        }

        /// <summary>
        /// Función para controlar el evento que se produce antes de la nevegación
        /// sirve para detectar la salida de la página y poder eliminar el directorio de repositorio
        /// de datos temporales cookies, caché,... que se haya creado en el arranque de la aplicación
        /// utilizando el GUID, también sirve para detectar entradas incorrectas al programa
        /// NOTA: estas entradas son posibles al tener una URL válida para una persona diferente
        /// a la que ha autentificado. Y poder dar la orden de borrado del folder temporal.
        /// </summary>
        private void webView21_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            var ZaldeRixInstancia = Application.OpenForms["ZaldeRix"] as ZaldeRix;
            if (ZaldeRixInstancia != null)
            {
                ZaldeRixInstancia.Focus();
                // The title shows the application version and the WebView2 runtime version
                // recorded in InitAsync.
                ZaldeRixInstancia.Text = "ZaldeRix (" + Program.version + "). Runtime(" + Program.WebView2_Runtime_version + ")";
            }

            // Matching is exact, so a different case, a missing trailing slash or an added query
            // string does not trigger the actions below.
            string url_cancel = e.Uri.ToString();

            #region Comportamiento ante saltos de navegación
            // ACCESO DENEGADO
            if (url_cancel == "https://app.accounting.example/usermgmt/Users/accessDenied")
            {
                Debug.WriteLine("Error de permisos.");

                // resolución permanente del problema del usuario con el problema de Access denied.
                webView21.Source = new Uri("https://app.accounting.example/logout/", UriKind.Absolute);
            }
            if (url_cancel == "https://net.community.example/")
            {
                Debug.WriteLine("estoy en net.community.example");
                salir_borrar_profile();
            }
            if (url_cancel == "https://app.accounting.example/logout/")
            {
                Debug.WriteLine("estoy en logout");
                salir_borrar_profile();
            }
            if (url_cancel == "https://portal-es.example/login/")
            {
                Debug.WriteLine("estoy en login");
                salir_borrar_profile();
            }
            if (url_cancel == "https://portal-es.example/acceso_administradores/")
            {
                salir_borrar_profile();
            }
            if (url_cancel == "https://portal-es.example/")
            {
                Debug.WriteLine("estoy en portal-es.example");
                salir_borrar_profile();
            }
            if (url_cancel == "https://portal.example/")
            {
                Debug.WriteLine("estoy en portal.example");
                salir_borrar_profile();
            }
            #endregion
        }

        /// <summary>
        /// Salir y borrar el perfil temporal utilizado por el webview2.
        /// </summary>
        private void salir_borrar_profile()
        {
            // Antes de salir de ZaldeRix borramos también el su profile/folder temporal de la segunda instancia si ya estuviera creado.
            if (Program.userDataFolder2 != "")
            {
                // The second instance's profile is removed first, while the application is still
                // running.
                salir_borrar_profile2();
            }

            Debug.WriteLine("estoy en salir_borrar_profile");
            try
            {
                uint _processId = webView21.CoreWebView2.BrowserProcessId;
                string _userDataFolder = webView21.CoreWebView2.Environment.UserDataFolder;
                int time = 10;
                this.Cursor = Cursors.WaitCursor;
                webView21.Dispose();
                try
                {
                    // Polls every 10 ms until the browser process is gone. The loop allows at most
                    // about 15 s: time starts at 10, so 1499 sleeps. GetProcessById throws once
                    // the process has exited, and the empty catch ends the wait. The user data
                    // folder is only deleted after this, because the browser holds files in it
                    // while running.
                    while (System.Diagnostics.Process.GetProcessById(Convert.ToInt32(_processId)) != null && time < 15000)
                    {
                        System.Threading.Thread.Sleep(10);
                        time += 10;
                    }
                }
                catch
                {
                }
                // La carpeta de los datos temporales no se está usando por el navegador ya se puede borrar
                System.IO.Directory.Delete(_userDataFolder, true);

                // Every path through this method ends in Application.Exit, even if the wait or the
                // delete fails.
                Application.Exit();
            }
            catch
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Salir y borrar el perfil/folder temporal de la instancia activa de ZaldeRix2 que está asociado al Webview2.
        /// </summary>
        private void salir_borrar_profile2()
        {
            Debug.WriteLine("estoy en salir_borrar_profile2");
            try
            {
                uint _processId = ZaldeRix2.webView22.CoreWebView2.BrowserProcessId;
                string _userDataFolder = ZaldeRix2.webView22.CoreWebView2.Environment.UserDataFolder;
                int time = 10;
                this.Cursor = Cursors.WaitCursor;
                ZaldeRix2.webView22.Dispose();
                try
                {
                    while (System.Diagnostics.Process.GetProcessById(Convert.ToInt32(_processId)) != null && time < 15000)
                    {
                        System.Threading.Thread.Sleep(10);
                        time += 10;
                    }
                }
                catch
                {
                }
                // La carpeta de los datos temporales no se está usando por el navegador ya se puede borrar
                System.IO.Directory.Delete(_userDataFolder, true);
                // Records that ZaldeRix2's profile was already removed from here.
                Program.cierreDirectoZaldeRix2 = "si";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Evento que salta cuando la fuente de la URL del webview2 cambia
        /// </summary>
        private void webView21_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
        }

        /// <summary>
        /// Evento de inicio del formulario principal del programa ZaldeRix.
        /// </summary>
        private void ZaldeRix_Load(object sender, EventArgs e)
        {
            Console.WriteLine("LOADDDDDD" + Environment.NewLine);
            // Program.postString is appended as the query string as it stands, with no encoding
            // applied here.
            var postData = "?" + Program.postString;
            Console.WriteLine(postData + Environment.NewLine);
            webView21.Source = new System.Uri("https://app.accounting.example/net/LoginGet" + postData, System.UriKind.Absolute);
        }

        /// <summary>
        /// Evento de cierre del formulario principal del programa ZaldeRix.
        /// Procedente de órden de usuario el pulsar al boton de cancelación del formulario.
        /// </summary>
        private void ZaldeRix_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                DialogResult dr = MessageBox.Show("¿Está seguro de salir?", "Cerrar ZaldeRix", MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    // Even on "Yes" the form is not closed directly. Shutdown goes through the
                    // page's close button or salir_borrar_profile, and either way it ends in
                    // Application.Exit.
                    e.Cancel = true;
                    if (Program.internet)
                    {
                        webView21.CoreWebView2.ExecuteScriptAsync("$('#btnCerrarNet').click()");
                    }
                    else
                    {
                        this.salir_borrar_profile();
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else if (e.CloseReason != CloseReason.ApplicationExitCall && e.CloseReason != CloseReason.WindowsShutDown)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Evento de cerrado del formulario principal.
        /// </summary>
        private void ZaldeRix_FormClosed(object sender, FormClosedEventArgs e)
        {
            Debug.WriteLine("estoy en closed");
            // This runs again after Application.Exit. Any failure inside still ends in
            // Application.Exit.
            salir_borrar_profile();
        }

        #region FUNCIONES ADICIONALES

        // Source: https://stackoverflow.com/questions/1244953/how-to-programmatically-remove-delete-a-certificate-from-the-certificate-store

        #region Find Certificado By Serial Number

        /// <summary>
        /// Función para realizar la instalación de un Certificado Digital
        /// en un PC con sistema operativo Windows, utilizando como clave la propiedad Serial Number del certificado.
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="admin_estate_id"></param>
        /// <param name="file"></param>
        /// <param name="pass_file"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string FindCertificadoBySerialNumber(string sn, string admin_estate_id, string file, string pass_file, string id)
        {
            X509CertificateCollection collection = null;

            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);

            X509Certificate2Collection certificadosCollection = store.Certificates;

            // Only certificates valid at this moment are searched, so an expired certificate with
            // the same serial number counts as not installed and is installed again.
            X509Certificate2Collection certificadosCollection2 = certificadosCollection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

            // Any exception in this block, not only "not found", falls through to the install
            // path.
            try
            {
                // Busca por numero de serio en los campos de todos los certificados instalados en este equipo
                collection = certificadosCollection2.Find(X509FindType.FindBySerialNumber, sn, false);

                // Aseguramos que el detalle del certificado sea el vector 0 aunque puede haber más de un certificado con el mismo SerialNumber
                string detalle_del_Certificado = collection[0].ToString();
                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " ya está instalado en este equipo." + Environment.NewLine + Environment.NewLine + detalle_del_Certificado;
            }
            catch (Exception)
            {
                store.Close();

                // Instalar certificado
                string folderCertificadoPfx = @"C:\Alsanex\\_Certificados_pfx\\";

                // The combined full path must sit directly in the certificate folder. For example,
                // "a.pfx" passes, while "..\a.pfx" or "sub\a.pfx" resolve elsewhere and are
                // rejected before anything is downloaded.
                string rutaCertificadoPfx = Path.GetFullPath(Path.Combine(folderCertificadoPfx, file));
                // The folder's full path keeps its trailing separator and GetDirectoryName drops
                // it, so the separator is trimmed before the two are compared.
                string carpetaCertificadoPfx = Path.GetFullPath(folderCertificadoPfx).TrimEnd(Path.DirectorySeparatorChar);
                if (!string.Equals(Path.GetDirectoryName(rutaCertificadoPfx), carpetaCertificadoPfx, StringComparison.OrdinalIgnoreCase))
                {
                    return "Certificado " + id + " con Sn: " + sn + " no se ha podido instalar en este equipo, el nombre del fichero no es válido.";
                }

                if (!System.IO.Directory.Exists(folderCertificadoPfx))
                {
                    System.IO.Directory.CreateDirectory(folderCertificadoPfx);
                }

                WebClient cliente = new WebClient();
                string url_download = "https://app.accounting.example/tmp_cer/";
                cliente.DownloadFile(url_download + admin_estate_id + "_" + file, rutaCertificadoPfx);

                // PersistKeySet keeps the private key in the user's key store after the .pfx file
                // is deleted below; without it the installed certificate could lose its key.
                X509Certificate2 certificado = new X509Certificate2(rutaCertificadoPfx, pass_file, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                X509Store store2 = new X509Store(StoreLocation.CurrentUser);
                store2.Open(OpenFlags.ReadWrite);
                store2.Add(certificado);
                store2.Close();

                File.Delete(rutaCertificadoPfx);

                return "Certificado " + id + " con Sn: " + sn + " se há instalado correctamente en este equipo";
            }
        }

        #endregion

        #region Delete Certificado By Serial Number
        /// <summary>
        /// Función para realizar el borrado de un certificado de un PC con un
        /// Sistema operativo Windows, utilizando como clave la propiedad SerialNumber del certificado.
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="admin_estate_id"></param>
        /// <param name="file"></param>
        /// <param name="pass_file"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string DeleteCertificadoBySerialNumber(string sn, string admin_estate_id, string file, string pass_file, string id)
        {
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            // ReadWrite is required for Remove. The store is opened here even if nothing ends up
            // being removed.
            store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed | OpenFlags.IncludeArchived);

            X509Certificate2Collection certificadosCollection = store.Certificates;

            X509Certificate2Collection certificadosCollection2 = certificadosCollection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

            try
            {
                X509Certificate2Collection collection = certificadosCollection2.Find(X509FindType.FindBySerialNumber, sn, false);

                // An empty result makes collection[0] throw, and the catch reports the certificate
                // as not installed. Only the first match is removed.
                store.Remove(collection[0]);
                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " se ha desinstalado de este equipo.";
            }
            catch (Exception)
            {
                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " no está instalado en este equipo";
            }
        }
        #endregion
        #endregion
    }
}
