/*
 * Queues actions for one background STA thread. Run puts a test on the queue, blocks the caller
 * until it ends, disposes every open form, and rethrows the test's exception on the caller's
 * thread. Esperar pumps messages for a while. Contestar answers modal dialogs from a WinForms
 * timer, and Texto reads the text of Mono's MessageBox by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace ZaldeRix.Tests
{
    /// <summary>
    /// Todas las pruebas corren en un mismo hilo STA, como la interfaz del programa.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Shared by every test; actions run one at a time in the order they were added.
        /// </summary>
        static readonly BlockingCollection<Action> cola = new BlockingCollection<Action>();

        /// <summary>
        /// The static constructor runs once, on first use of Ui, so only one UI thread ever exists.
        /// </summary>
        static Ui()
        {
            // GetConsumingEnumerable blocks until an action arrives and never ends, so the thread
            // lives as long as the process.
            Thread hilo = new Thread(() => { foreach (Action accion in cola.GetConsumingEnumerable()) accion(); });
            // The apartment state must be set before Start.
            hilo.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the test process alive.
            hilo.IsBackground = true;
            hilo.Start();
        }

        public static void Run(Action prueba)
        {
            Exception error = null;
            ManualResetEventSlim hecho = new ManualResetEventSlim();
            cola.Add(() =>
            {
                // The error is captured here and rethrown on the caller below.
                try { prueba(); }
                catch (Exception e) { error = e; }
                finally { Cerrar(); hecho.Set(); }
            });
            hecho.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        // Procesa los mensajes pendientes durante un rato.
        public static void Esperar(int ms = 300)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            // With the default of 300 ms and 10 ms sleeps, this is about 30 rounds of DoEvents.
            while (reloj.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Contesta el próximo diálogo modal (MessageBox, SaveFileDialog) desde dentro de su bucle de mensajes.
        public static System.Windows.Forms.Timer Contestar(Action<Form> respuesta)
        {
            // A WinForms timer ticks on the UI thread, including inside a modal dialog's own
            // message loop, so it fires while ShowDialog holds the test code.
            System.Windows.Forms.Timer temporizador = new System.Windows.Forms.Timer { Interval = 100 };
            temporizador.Tick += (s, e) =>
            {
                // Takes the first open form with Modal set.
                Form dialogo = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialogo != null)
                {
                    // Disposed before answering, so each call answers one dialog at most. The
                    // caller may dispose the returned timer if no dialog came.
                    temporizador.Dispose();
                    respuesta(dialogo);
                }
            };
            temporizador.Start();
            return temporizador;
        }

        // Texto del MessageBox de Mono (campo privado de su formulario).
        public static string Texto(Form dialogo)
        {
            // GetField returns null when the field does not exist, and GetValue then throws
            // NullReferenceException.
            return (string)dialogo.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialogo);
        }

        static void Cerrar()
        {
            // ToList copies the collection first, because disposing a form removes it from
            // OpenForms during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            // Handles messages left by the disposals before the next test.
            Application.DoEvents();
        }
    }
}
