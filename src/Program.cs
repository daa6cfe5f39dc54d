/*
 * Starts the desktop application as a single instance. Before any UI appears, it resolves a server
 * host name and records in a static flag whether the network answered, then takes a named mutex.
 * The first process to own the mutex shows the Login form. A later launch instead broadcasts a
 * registered window message and exits. The static fields hold session-wide values shared through
 * static access.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Net;
using FluentFTP;

namespace ZaldeRix
{
    static class Program
    {
        public static string version = "61.106";

        public static string postString = string.Format("user={0}&pass={1}&net={2}",
            "admin_demo", "YOUR_PASSWORD", "yes");

        public static bool internet = false;

        public static string userLogin = "";
        public static string passLogin = "";
        public static string user_id = "";
        public static string cerrar2 = "no";
        public static string admin_estate_id = "";
        public static string admin_estate_user_id = "";
        public static string form_prev_certipc = "";
        public static string WebView2_Runtime_version = "";
        public static string userDataFolder1 = "";
        public static string userDataFolder2 = "";
        public static string cierreDirectoZaldeRix2 = "no";

        public static string url_tickets = "";
        public static string url_mail = "";
        public static string url_agenda = "";
        public static string url_manual = "";
        public static string url_editor = "";

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [STAThread]
        private static void Main()
        {
            AccesoInternet();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Boolean result = false;
            // result is true only when this call created the mutex, so every launch after the
            // first sees false.
            System.Threading.Mutex mutex = new System.Threading.Mutex(true, "ZaldeRix", out result);

            if (result)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Login());
                // The mutex is held until the Login form's message loop ends, keeping later
                // launches on the else branch meanwhile.
                mutex.ReleaseMutex();
            }
            else
            {
                // The same string yields the same message id in every process, so a running
                // instance that registered it can recognise this message.
                int m = RegisterWindowMessage("WM_MI_MENSAJE");
                // 0xffff is HWND_BROADCAST, sending the message to all top-level windows.
                PostMessage((IntPtr)0xffff, m, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Main ignores the return value, so the result reaches other code through the internet
        /// field.
        /// </summary>
        static bool AccesoInternet()
        {
            try
            {
                // Only a name lookup is made, not a connection. Any exception, such as a failed
                // resolution, sets internet to false.
                IPHostEntry host =  Dns.GetHostEntry("app-server.example");
                internet = true;
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                internet = false;
                return false;
            }
            
        }
    }
}
