/*
 * Hosts a WebView2 browser in a maximized form and reacts to JSON messages the loaded page posts:
 * it opens or focuses sibling forms, launches an external helper, and installs or removes
 * certificates in the current user's store. InitializeComponent creates the static webView22 and
 * wires its events, then InitAsync builds an environment with a new GUID-named profile folder and
 * records it in Program.userDataFolder2. Navigating to certain fixed addresses runs
 * salir_borrar_profile, which disposes the browser, waits for its process, deletes that profile
 * folder and closes the form. It sets Program.cierreDirectoZaldeRix2 to "si" first so FormClosing
 * lets the close through. Downloads go through a save dialog, and system-menu entries and Ctrl
 * shortcuts refocus the main form or toggle the download list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Syroot.Windows.IO;

namespace ZaldeRix
{
    public class ZaldeRix2 : Form
    {
        /// <summary>
        /// Shape of every message the page posts. Newtonsoft matches JSON property names to these
        /// fields, and any property the message lacks leaves its field null.
        /// </summary>
        public struct JsonObject
        {
            /// <summary>
            /// Selects the branch taken in WebView22_WebMessageReceived; a message with no key
            /// matches case null and does nothing.
            /// </summary>
            public string key;
            public string Value;
            public string Sn;//numero de serie del certificado a guardar
            public string Cn;//campo propio de la aplicación para ids de operaciones y mensajes que se envian y recibe del servidor
            public string Admin_estate_id;
            public string File;// nombre archivo pfx del certificado razon_social_max_16+.pfx
            public string Pass_file;//clave del pfx
            public string Id;//id del certificado a guardar                                
            public string Alert;//avisar el resultado de la operacion
            public string Url;
        }

        // Declaramos las constantes WM_SYSCOMMAND, MF_STRING y MF_SEPARATOR
        const int WM_SYSCOMMAND = 0x112;
        /// <summary>
        /// Flags for AppendMenu: MF_STRING adds a text item, and MF_SEPARATOR adds a divider whose
        /// id and text are not used.
        /// </summary>
        const int MF_STRING = 0;
        const int MF_SEPARATOR = 0x800;

        //Importamos la función ShowWindow y SetForegroundWindow de la user32.dll 
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Static, so every instance shares one control, and each construction replaces it in
        /// InitializeComponent; handlers of any instance act on the most recently created browser.
        /// </summary>
        public static WebView2 webView22;

        #region DLLs    

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InsertMenu(IntPtr hMenu, int uPosition, int uFlags, int uIDNewItem, string lpNewItem);

        #endregion

        /// <summary>
        /// Command ids for the appended system-menu items, matched against WParam of WM_SYSCOMMAND
        /// in WndProc; they are far below the 0xF000 range Windows uses for its own system
        /// commands.
        /// </summary>
        private int SYSMENU_INSTANCIA = 0x1;
        private int SYSMENU_DESCARGAS = 0x2;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first because InitAsync uses webView22; InitAsync is not
        /// awaited, so the constructor returns before the browser environment exists.
        /// </summary>
        public ZaldeRix2()
        {


            InitializeComponent();
            
            InitAsync();
        }


        /// <summary>
        /// The version comparison only writes to the console; initialization goes on whether or not
        /// the minimum is met.
        /// </summary>
        private async void InitAsync()
        {
           

            string WebView2_Runtime_version_instalada = null;
            try
            {
                // Throws WebView2RuntimeNotFoundException when no runtime is installed; catching
                // it leaves the variable null, so the check below reports the minimum as not
                // found.
                WebView2_Runtime_version_instalada = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException)
            {
            }
            // CompareBrowserVersions returns zero or more when the installed version is equal to
            // or newer than the given one; the null test comes first so no comparison is attempted
            // without a runtime.
            if (WebView2_Runtime_version_instalada != null && CoreWebView2Environment.CompareBrowserVersions(WebView2_Runtime_version_instalada, "105.0.1343.53.x86") >= 0)
            {
                Console.WriteLine("Minimum version found");
            }
            else
            {
                Console.WriteLine("Minimum version not found.");
            }
            Console.WriteLine("WebView2 Runtime está ya instalado en este equipo con la versión: " + WebView2_Runtime_version_instalada);
            // A fresh GUID per launch gives this window its own profile folder, e.g.
            // StartupPath\profiles_temp\<guid>, which salir_borrar_profile can later delete whole
            // without touching other profiles.
            string folder2 = Guid.NewGuid().ToString();
            Program.userDataFolder2 = Path.Combine(Application.StartupPath + "\\profiles_temp\\", folder2);
            string webView2_exe = null;
            // A null browser folder makes the environment use the installed runtime; the profile
            // folder passed here is what UserDataFolder later returns.
            var env = await CoreWebView2Environment.CreateAsync(webView2_exe, Program.userDataFolder2);
            // Completing this raises CoreWebView2InitializationCompleted, where the download hook
            // and browser settings are applied.
            await webView22.EnsureCoreWebView2Async(env);
            Console.WriteLine("userDataFolder2: " + Program.userDataFolder2);
            // Stored for the window title built in webView22_NavigationStarting.
            Program.WebView2_Runtime_version = webView22.CoreWebView2.Environment.BrowserVersionString;
            Console.WriteLine("WebView2 Runtime version que se vá a instalar: " + Program.WebView2_Runtime_version);
        }

        /// <summary>
        /// The menu can only be changed once the window handle exists. GetSystemMenu with false
        /// returns the menu copy that can be modified, and the separator then two items are
        /// appended to its end.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            IntPtr hMenu = GetSystemMenu(this.Handle, false);

            AppendMenu(hMenu, MF_SEPARATOR, 0, string.Empty);
            AppendMenu(hMenu, MF_STRING, SYSMENU_INSTANCIA, "&ZaldeRix (Ctrl+1)");
            AppendMenu(hMenu, MF_STRING, SYSMENU_DESCARGAS, "&Descargas (Ctrl+J)");
        }

        /// <summary>
        /// Default handling runs first, then the two custom ids are checked; any other system
        /// command passes through unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == WM_SYSCOMMAND && (int)m.WParam == SYSMENU_INSTANCIA)
            {
                // The OpenForms indexer looks forms up by Name and returns null when none has that
                // name, so a missing main form is simply ignored here.
                Form frm = Application.OpenForms["ZaldeRix"];

                if (frm != null)
                {
                    // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                    frm.Focus();
                    frm.Show();
                }
            }
            if (m.Msg == WM_SYSCOMMAND && (int)m.WParam == SYSMENU_DESCARGAS)
            {
                // Acts as a toggle: the same command closes the download list if it is open,
                // otherwise opens it. Ctrl+J does the same below.
                if (webView22.CoreWebView2.IsDefaultDownloadDialogOpen)
                {
                    webView22.CoreWebView2.CloseDefaultDownloadDialog();

                }
                else
                {
                    webView22.CoreWebView2.OpenDefaultDownloadDialog();
                }

            }
        }

        /// <summary>
        /// ModifierKeys must equal Control exactly, so Ctrl+Shift or Ctrl+Alt combinations do
        /// nothing. D1 is the top-row 1 key.
        /// </summary>
        private void webView22_KeyDown(object sender, KeyEventArgs e)
        {

            if (Control.ModifierKeys == Keys.Control)
            {

                if (e.KeyCode == Keys.D1)
                {
                    // SingleOrDefault returns null when no form is named ZaldeRix and throws if
                    // more than one is, so at most one such form is expected.
                    var passedForm =
                        Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "ZaldeRix")
                            .SingleOrDefault();
                    if (passedForm != null)
                    {
                        Form frm = Application.OpenForms["ZaldeRix"];

                        if (frm != null)
                        {
                            // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                            frm.Focus();
                            frm.Show();
                        }



                    }
                    else
                    {
                        // No main form is open, so a new one is created and shown instead of
                        // refocusing.
                        ZaldeRix form = new ZaldeRix();
                        form.Show();

                    }
                }
                if (e.KeyCode == Keys.J)
                {

                    if (webView22.CoreWebView2.IsDefaultDownloadDialogOpen)
                    {
                        webView22.CoreWebView2.CloseDefaultDownloadDialog();

                    }
                    else
                    {
                        webView22.CoreWebView2.OpenDefaultDownloadDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the helper executable is missing. The download and the wait for the
        /// installer are synchronous, so the calling thread (the UI thread, from the message
        /// handler) blocks until the installer exits; the installer file is then deleted.
        /// </summary>
        private void installUkcbox()
        {
            if (!System.IO.File.Exists("C:\\Alsanex\\UkcBox\\UkcBox.exe"))
            {
                var client = new WebClient();
                var url = "https://main.example/net/install_ukcbox.exe";
                client.DownloadFile(url, "C:\\Alsanex\\" + "\\BoxFirma\\" + "\\install_ukcbox.exe");

                if (System.IO.File.Exists("C:\\Alsanex\\BoxFirma\\install_ukcBox.exe"))
                {
                    Process instalador = Process.Start("C:\\Alsanex\\" + "\\BoxFirma\\" + "\\install_ukcbox.exe");

                    instalador.WaitForExit();



                    System.IO.File.Delete("C:\\Alsanex\\BoxFirma\\install_ukcBox.exe");
                }
            }




        }

        /// <summary>
        /// Quotes one command-line argument so it splits back into the same string under the usual
        /// Windows argument rules. Backslashes are counted and held back: before a quote they are
        /// doubled plus one to escape it, elsewhere they stay literal. Example: a\"b gives
        /// "a\\\"b". At the end they are doubled so the closing quote is not escaped: C:\dir\ gives
        /// "C:\dir\\". Null becomes "".
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                quoted.Append(c);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Runs for each message the page posts. The JSON is mapped onto JsonObject, and the switch
        /// on key chooses the action; unknown keys fall through with no effect.
        /// </summary>
        private void WebView22_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            JsonObject jsonData = JsonConvert.DeserializeObject<JsonObject>(e.WebMessageAsJson);
            System.Diagnostics.Debug.WriteLine(jsonData.key);

            //CERTIFICADOS
            string sn_ = "";//numero de serie del certificado a guardar
            string cn_ = "";//campo propio de la aplicación para ids de operaciones y mensajes que se envian y recibe del servidor
            string admin_estate_id_ = "";
            string file_ = "";// nombre archivo pfx del certificado razon_social_max_16+.pfx
            string pass_file_ = "";//clave del pfx
            string id_ = "";//id del certificado a guardar                                
            string alert_ = "";//avisar el resultado de la operacion

            string download_link = "";
            string url_ukc_ = "";

            switch (jsonData.key)
            {
                // Only absolute http or https addresses are passed on to Process.Start; other
                // schemes or malformed text are ignored.
                case "btnUrl":
                    Uri externalUri;
                    if (Uri.TryCreate(jsonData.Url, UriKind.Absolute, out externalUri) &&
                        (externalUri.Scheme == Uri.UriSchemeHttp || externalUri.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(externalUri.AbsoluteUri);
                    }
                    break;
                case null:
                    break;
                case "btnpdf":
                    break;
                // installUkcbox runs first and blocks until the helper exists. Five arguments go
                // in a fixed order: admin estate id, file, file password, url, cn; each is quoted
                // so spaces or quotes survive. UseShellExecute is false because CreateNoWindow
                // only takes effect without the shell.
                case "net_ukcbox":
                    installUkcbox();
                    file_ = jsonData.File;
                    pass_file_ = jsonData.Pass_file;
                    url_ukc_ = jsonData.Url;
                    cn_ = jsonData.Cn;
                    admin_estate_id_ = jsonData.Admin_estate_id;
                    ProcessStartInfo ukcStartInfo = new ProcessStartInfo();
                    ukcStartInfo.UseShellExecute = false;
                    ukcStartInfo.Arguments = QuoteArgument(admin_estate_id_) + " " + QuoteArgument(file_) + " " + QuoteArgument(pass_file_) + " " + QuoteArgument(url_ukc_) + " " + QuoteArgument(cn_);
                    ukcStartInfo.CreateNoWindow = true;
                    ukcStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    ukcStartInfo.FileName = "C:\\Alsanex\\UkcBox\\UkcBox.exe";
                    Process.Start(ukcStartInfo);
                    break;
                // The pattern repeated for agenda, manual, editor, tickets and mail: the url is
                // stored in a Program static before the form is looked up. An existing form is
                // only focused and maximized, with nothing reloaded from here; otherwise a new one
                // is created centered and shown.
                case "net_agenda":
                    Program.url_agenda = jsonData.Url;
                    Form passedFormAGN = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Agenda").SingleOrDefault();
                    if (passedFormAGN != null)
                    {
                        // En caso de encontrarla, la probamos para evitar que sea null y le pasamos el foco
                        Agenda frmAGN = (Application.OpenForms["Agenda"] as Agenda);

                        if (frmAGN != null)
                        {
                            // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                            frmAGN.Focus();
                            frmAGN.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Agenda formAGN = new Agenda();
                        formAGN.StartPosition = FormStartPosition.CenterScreen;
                        formAGN.Show();
                        formAGN.Focus();
                    }

                    break;

                // Same lookup-or-create pattern as net_agenda, using Program.url_manual and the
                // form named Manual.
                case "net_manual":
                    Program.url_manual = jsonData.Url;
                    Form passedFormMN = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Manual").SingleOrDefault();
                    if (passedFormMN != null)
                    {
                        // En caso de encontrarla, la probamos para evitar que sea null y le pasamos el foco
                        Manual frmMN = (Application.OpenForms["Manual"] as Manual);

                        if (frmMN != null)
                        {
                            // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                            frmMN.Focus();
                            frmMN.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Manual formMN = new Manual();
                        formMN.StartPosition = FormStartPosition.CenterScreen;
                        formMN.Show();
                        formMN.Focus();
                    }

                    break;
            
            // Same pattern for the Editor form, with the url kept in Program.url_editor.
            case "net_editor":
                    Program.url_editor = jsonData.Url;
                    Form passedFormEditor = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Editor").SingleOrDefault();
                    if (passedFormEditor != null)
                    {
                        // En caso de encontrarla, la probamos para evitar que sea null y le pasamos el foco
                        Editor frmEditor = (Application.OpenForms["Editor"] as Editor);

                        if (frmEditor != null)
                        {
                            // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                            frmEditor.Focus();
                            frmEditor.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Editor formEditor = new Editor();
                        formEditor.StartPosition = FormStartPosition.CenterScreen;
                        formEditor.Show();
                        formEditor.Focus();
                    }

                    break;
            // Same pattern for the Tickets form, with the url kept in Program.url_tickets.
            case "net_tickets":
                    Program.url_tickets = jsonData.Url;
                    Form passedFormTickets = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Tickets").SingleOrDefault();
                    if (passedFormTickets != null)
                    {
                        // En caso de encontrarla, la probamos para evitar que sea null y le pasamos el foco
                        Tickets frmTickets = (Application.OpenForms["Tickets"] as Tickets);

                        if (frmTickets != null)
                        {
                            // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                            frmTickets.Focus();
                            frmTickets.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Tickets formTickets = new Tickets();
                        formTickets.StartPosition = FormStartPosition.CenterScreen;
                        formTickets.Show();
                        formTickets.Focus();
                    }

                    break;

                // Only logs the value; the actual file transfer is handled by
                // CoreWebView2_DownloadStarting.
                case "btndownload":
                    download_link = jsonData.Value;
                    Console.WriteLine(download_link);

                    break;
                // Records this form's name as the one CertiPc was opened from. Unlike the other
                // forms, an existing CertiPc is restored to Normal size, and a new one is made
                // TopMost after it is shown.
                case "net_certibox":
                    Program.form_prev_certipc = "ZaldeRix2";
                    Form passedFormCERTIB = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "CertiPc").SingleOrDefault();
                    if (passedFormCERTIB != null)
                    {
                        // En caso de encontrarla, la probamos para evitar que sea null y le pasamos el foco
                        CertiPc frmCERTIB = (Application.OpenForms["CertiPc"] as CertiPc);

                        if (frmCERTIB != null)
                        {
                            // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                            frmCERTIB.Focus();
                            frmCERTIB.WindowState = FormWindowState.Normal;
                        }
                    }
                    else
                    {

                        CertiPc formCERTIB = new CertiPc();
                        formCERTIB.StartPosition = FormStartPosition.CenterScreen;
                        formCERTIB.Show();
                        formCERTIB.TopMost = true;
                    }



                    break;
                // Same pattern for the Mail form, with the url kept in Program.url_mail.
                case "net_mail":
                    Program.url_mail = jsonData.Url;
                    Form passedFormMAIL = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Mail").SingleOrDefault();
                    if (passedFormMAIL != null)
                    {
                        // En caso de encontrarla, la probamos para evitar que sea null y le pasamos el foco
                        Mail frmMAIL = (Application.OpenForms["Mail"] as Mail);

                        if (frmMAIL != null)
                        {
                            // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                            frmMAIL.Focus();
                            frmMAIL.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Mail formMAIL = new Mail();
                        formMAIL.StartPosition = FormStartPosition.CenterScreen;
                        formMAIL.Show();
                        formMAIL.Focus();
                    }

                    break;
                // With Alert "si" the result text is shown. Otherwise the lookup still runs,
                // including any install it performs, and its result is discarded.
                case "net_find_certificado":
                    sn_ = jsonData.Sn;
                    admin_estate_id_ = jsonData.Admin_estate_id;
                    file_ = jsonData.File;
                    pass_file_ = jsonData.Pass_file;
                    id_ = jsonData.Id;
                    alert_ = jsonData.Alert;
                    if (alert_ == "si")
                    {
                        MessageBox.Show(FindCertificadoBySerialNumber(sn_, admin_estate_id_, file_, pass_file_, id_));
                    }
                    else
                    {
                        FindCertificadoBySerialNumber(sn_, admin_estate_id_, file_, pass_file_, id_);
                    }
                    break;
                // Only the serial number selects the certificate; the result is always shown.
                case "net_delete_certificado":
                    sn_ = jsonData.Sn;
                    admin_estate_id_ = jsonData.Admin_estate_id;
                    file_ = jsonData.File;
                    pass_file_ = jsonData.Pass_file;
                    id_ = jsonData.Id;

                    MessageBox.Show(DeleteCertificadoBySerialNumber(sn_, admin_estate_id_, file_, pass_file_, id_));
                    break;
                // Shows the session values held in Program statics, one per line.
                case "net_variables":
                    MessageBox.Show("VARIABLES NET" +
                        Environment.NewLine + Environment.NewLine +
                        "version: " + Program.version + Environment.NewLine +
                        "admin_estate_id: " + Program.admin_estate_id + Environment.NewLine +
                        "admin_estate_user_id: " + Program.admin_estate_user_id + Environment.NewLine +
                        "user_id: " + Program.user_id + Environment.NewLine 
                        );
                    break;


            }

        }

        /// <summary>
        /// The title is refreshed on every navigation. URIs are compared as exact strings, so a
        /// query string or a missing trailing slash does not match. The access-denied page is
        /// redirected to logout, and that navigation comes back here and matches the logout branch,
        /// which ends the session.
        /// </summary>
        private void webView22_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            ZaldeRix2 frmZaldeRix2 = (Application.OpenForms["ZaldeRix2"] as ZaldeRix2);

            if (frmZaldeRix2 != null)
            {
                // Le pasamos el foco a la clase Principal en caso de que no lo tenga
                frmZaldeRix2.Focus();
                frmZaldeRix2.Text = "ZaldeRix2 ("+Program.version+"). Runtime("+Program.WebView2_Runtime_version+")";
            }
            string source = e.Uri.ToString();
            if (source == "https://app.example/usermgmt/Users/accessDenied")
            {
                webView22.Source = new Uri("https://app.example/logout/", UriKind.Absolute);
            }
            if (source == "https://portal.example/")
            {
                
                salir_borrar_profile();
            }
            if (source == "https://app.example/logout/")
            {
                salir_borrar_profile();
            }
            if (source == "https://main-es.example/login/")
            {
                salir_borrar_profile();
            }
            if (source == "https://main-es.example/acceso_administradores/")
            {
                salir_borrar_profile();
            }
            if (source == "https://main-es.example/")
            {
                salir_borrar_profile();
            }
            if (source == "https://main.example/")
            {
                salir_borrar_profile();
            }
        }
        /// <summary>
        /// Tears down the session. The process id and folder are read before Dispose because
        /// CoreWebView2 cannot be used afterwards.
        /// </summary>
        private void salir_borrar_profile()
        {
            Debug.WriteLine("estoy en salir_borrar_profile");
            try
            {
                uint _processId = webView22.CoreWebView2.BrowserProcessId;
                string _userDataFolder = webView22.CoreWebView2.Environment.UserDataFolder;
                int time = 10;
                this.Cursor = Cursors.WaitCursor;
                webView22.Dispose();
                
                try
                {
                    // GetProcessById throws once the browser process has exited, and the empty
                    // catch turns that into the end of the wait. Otherwise the loop polls every 10
                    // ms until time reaches 15000, about 15 seconds starting from 10.
                    while (Process.GetProcessById(Convert.ToInt32(_processId)) != null && time < 15000)
                    {
                        Thread.Sleep(10);
                        time = time + 10;
                    }
                }
                catch
                {

                }

                // The folder can only be removed once the browser has released its files. If the
                // delete fails, the outer catch still closes the form but leaves
                // Program.userDataFolder2 set.
                System.IO.Directory.Delete(_userDataFolder, true);

                // Setting the flag to "si" before Close makes ZaldeRix2_FormClosing skip its
                // confirmation and let the close proceed.
                Program.cierreDirectoZaldeRix2 = "si";
                Program.userDataFolder2 = "";
                this.Close();
            }
            catch (Exception)
            {
                Program.cierreDirectoZaldeRix2 = "si";
                this.Close();
            }
        }
        private void webView22_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
        }

        /// <summary>
        /// Raised when a CoreWebView2 is created for the control. It attaches the download handler
        /// and turns off the context menu, zoom control, status bar and developer tools; None for
        /// hidden PDF items means every PDF toolbar item stays visible.
        /// </summary>
        private void webView22_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            webView22.CoreWebView2.DownloadStarting += new EventHandler<CoreWebView2DownloadStartingEventArgs>(CoreWebView2_DownloadStarting);
            webView22.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView22.CoreWebView2.Settings.HiddenPdfToolbarItems = Microsoft.Web.WebView2.Core.CoreWebView2PdfToolbarItems.None;
            webView22.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView22.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView22.CoreWebView2.Settings.AreDevToolsEnabled = false;
        }
        /// <summary>
        /// Taking a deferral lets this handler return while the dialog is shown later through Post
        /// on the current UI synchronization context. Cancel, Handled and ResultFilePath are set
        /// inside the posted callback while the deferral is held.
        /// </summary>
        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs args)
        {
            Microsoft.Web.WebView2.Core.CoreWebView2Deferral deferral = args.GetDeferral();
            SynchronizationContext.Current.Post(_ =>
            {
                using (deferral)
                {
                    Stream fileStream;
                    // get_Downloads is used because 'Downloads Folder doesn't have a well-known folder path on Windows.
                    // https://docs.microsoft.com/en-us/dotnet/api/system.environment.specialfolder
                    string userDownloads = KnownFolders.Downloads.Path;
                    SaveFileDialog saveFileDialog = new SaveFileDialog();

                    saveFileDialog.Filter = "All files (*.*)|*.*";
                    saveFileDialog.FilterIndex = 2;
                    saveFileDialog.RestoreDirectory = true;
                    saveFileDialog.InitialDirectory = userDownloads;

                    // The browser's proposed path supplies the default file name, while the dialog
                    // starts in the user's Downloads folder.
                    string ResultFileName = Path.GetFileName(args.ResultFilePath);
                    saveFileDialog.FileName = ResultFileName;

                    string filePath = "";

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // Opening the chosen file checks that it can be written; it is closed
                            // right away so the browser can write to it at ResultFilePath. If the
                            // file is locked, OpenFile throws and the catch cancels the download.
                            if ((fileStream = saveFileDialog.OpenFile()) != null)
                            {

                                filePath = Path.GetFullPath(saveFileDialog.FileName);
                                args.ResultFilePath = filePath;
                                fileStream.Close();
                            }
                        }
                        catch
                        {
                            args.Cancel = true;
                            MessageBox.Show("No se puede realizar la descarga, el fichero " + saveFileDialog.FileName + " ya ha sido descargado anteriormente y está siendo bloqueado por otro programa, cierre el programa que está utilizando este fichero o guárdelo con otro nombre, e intente de nuevo la descarga.");

                        }

                    }
                    else
                    {
                        // Dismissing the dialog cancels the download, and Handled keeps the
                        // browser's own download UI from appearing.
                        args.Cancel = true;
                        args.Handled = true;
                    }
                }
            }, null);
        }


        /// <summary>
        /// The start page receives Program.postString as its query string, after a "?".
        /// </summary>
        private void ZaldeRix2_Load(object sender, EventArgs e)
        {

            string postString = "?"+ Program.postString;
            webView22.Source = new Uri("https://app.example/net/LoginGet" + postString, UriKind.Absolute);
        }

        /// <summary>
        /// Opens the current user's personal store, keeps only certificates valid at this moment,
        /// then filters by serial number. Indexing [0] throws when nothing matches, and the catch
        /// then becomes the install path. Any other exception leads there too.
        /// </summary>
        public string FindCertificadoBySerialNumber(string sn, string admin_estate_id, string file, string pass_file, string id)
        {
            X509CertificateCollection cers_find = null;
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection targetCertificates = store.Certificates;
            X509Certificate2Collection targetCertificates2 = targetCertificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            try
            {

                cers_find = targetCertificates2.Find(X509FindType.FindBySerialNumber, sn, false);

                string cert_info_show = cers_find[0].ToString();

                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " ya está instalado en este equipo." + Environment.NewLine + Environment.NewLine + cert_info_show;

            }
            catch (Exception)
            {
                store.Close();
                // The combined, normalized path must sit directly in this folder, compared without
                // case. A name such as ..\x.pfx or sub\x.pfx has a different parent and is refused
                // before anything is downloaded.
                string pathString = "C:\\Alsanex\\" + "\\_Certificados_pfx\\";
                string pathFile = Path.GetFullPath(Path.Combine(pathString, file));
                if (!string.Equals(Path.GetDirectoryName(pathFile), Path.GetFullPath(pathString).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    return "Certificado " + id + " con Sn: " + sn + " no se ha podido instalar en este equipo, el nombre del fichero no es válido.";
                }
                if (!System.IO.Directory.Exists(pathString))
                {
                    System.IO.Directory.CreateDirectory(pathString);
                }
                var client = new WebClient();

                string url = "https://app.example/tmp_cer/";
                // The remote name is the admin estate id, an underscore, then the file name, e.g.
                // 12_name.pfx; it is saved locally under the plain file name.
                client.DownloadFile(url + admin_estate_id + "_" + file, pathFile);

                // PersistKeySet keeps the private key after this object is gone, so the
                // certificate stays usable once it is added and the downloaded file is deleted.
                X509Certificate2 certificate_find = new X509Certificate2(pathFile, pass_file, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                X509Store store2 = new X509Store(StoreLocation.CurrentUser);
                store2.Open(OpenFlags.ReadWrite);
                store2.Add(certificate_find);
                store2.Close();
                System.IO.File.Delete(pathFile);
                return "Certificado " + id + " con Sn: " + sn + " se há instalado correctamente en este equipo";
            }


        }


        /// <summary>
        /// Removes only the first time-valid certificate with the given serial number from the
        /// current user's personal store. An expired one is filtered out beforehand and is reported
        /// as not installed. When there is no match, [0] throws and the catch returns the
        /// not-installed message; id only appears in the returned text.
        /// </summary>
        public string DeleteCertificadoBySerialNumber(string sn, string admin_estate_id, string file, string pass_file, string id)
        {
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed | OpenFlags.IncludeArchived);
            X509Certificate2Collection targetCertificates = store.Certificates;

            X509Certificate2Collection targetCertificates2 = targetCertificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            try
            {
                X509Certificate2Collection targetCertificates3 = targetCertificates2.Find(X509FindType.FindBySerialNumber, sn, false);

                store.Remove(targetCertificates3[0]);
                store.Close();

                return "Certificado " + id + " con Sn: " + sn + " se ha desinstalado de este equipo.";


            }
            catch (Exception)
            {
                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " no está instalado en este equipo";
            }
        }

        /// <summary>
        /// The flag is "no" during a normal session; any other value lets every close proceed
        /// without asking. The user's close is always cancelled here. On Yes the page's close
        /// button is clicked when online, or the profile is torn down directly when offline, and
        /// that path sets the flag and closes again.
        /// </summary>
        private void ZaldeRix2_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Program.cierreDirectoZaldeRix2 == "no")
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {

                    DialogResult dialogResult = MessageBox.Show("¿Está seguro de salir?", "Cerrar BoxFirma2", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        e.Cancel = true;
                        if (Program.internet)
                        {
                            // Not awaited; it relies on the page providing $ and an element with
                            // id btnCerrarNet, and what happens next is up to the page.
                            webView22.CoreWebView2.ExecuteScriptAsync("$('#btnCerrarNet').click()");
                        }
                        else
                        {
                            salir_borrar_profile();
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



        }

        /// <summary>
        /// Disposes the shared browser control once more and then blocks the UI thread for one
        /// second.
        /// </summary>
        private void ZaldeRix2_FormClosed(object sender, FormClosedEventArgs e)
        {
            Debug.WriteLine("estoy en closed");
            webView22.Dispose();
            Thread.Sleep(1000);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: assigns the static webView22 and attaches every browser and form event
        /// handler this class uses. Load, and with it the first navigation, runs only after this
        /// wiring is done.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZaldeRix2));
            webView22 = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(webView22)).BeginInit();
            this.SuspendLayout();
            // 
            // webView22
            // 
            webView22.AllowExternalDrop = true;
            webView22.CreationProperties = null;
            webView22.DefaultBackgroundColor = System.Drawing.Color.White;
            webView22.Dock = System.Windows.Forms.DockStyle.Fill;
            webView22.Location = new System.Drawing.Point(0, 0);
            webView22.Name = "webView22";
            webView22.Size = new System.Drawing.Size(800, 450);
            webView22.TabIndex = 0;
            webView22.ZoomFactor = 1D;
            webView22.CoreWebView2InitializationCompleted += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs>(this.webView22_CoreWebView2InitializationCompleted);
            webView22.NavigationStarting += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(this.webView22_NavigationStarting);
            webView22.WebMessageReceived += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs>(this.WebView22_WebMessageReceived);
            webView22.SourceChanged += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs>(this.webView22_SourceChanged);
            webView22.KeyDown += new System.Windows.Forms.KeyEventHandler(this.webView22_KeyDown);
            // 
            // ZaldeRix2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(webView22);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ZaldeRix2";
            this.Text = "ZaldeRix2";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ZaldeRix2_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ZaldeRix2_FormClosed);
            this.Load += new System.EventHandler(this.ZaldeRix2_Load);
            ((System.ComponentModel.ISupportInitialize)(webView22)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
