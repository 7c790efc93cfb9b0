using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using ExcelHost;
using ApplicationClass = Microsoft.Office.Interop.Excel.ApplicationClass;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace xlFuzzyDuplicateFinder.Tests
{
    /// <summary>
    /// Runs test bodies on one STA WinForms thread, as the host runs the add-in, and answers the
    /// modal dialogs that open meanwhile. Excel(rows) makes a stand-in Excel with one workbook,
    /// Load(app) loads the add-in into it as the host does, Unload(module) unloads it.
    /// </summary>
    internal static class TestHost
    {
        private static Form ui;

        static TestHost()
        {
            // The thread must not touch TestHost's statics while this constructor waits for it.
            ManualResetEvent ready = new ManualResetEvent(false);
            Form form = null;
            Thread thread = new Thread(() =>
            {
                form = new Form();
                IntPtr handle = form.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            ui = form;
        }

        public static void Ui(Action body)
        {
            Exception error = null;
            ui.Invoke((MethodInvoker)(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            }));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs body on the UI thread; every modal dialog but the self-closing ProgressForm is
        /// answered with answer. Returns the dialogs' captions and texts, one string each.
        /// </summary>
        public static List<string> Dialogs(DialogResult answer, Action body)
        {
            List<string> seen = new List<string>();
            Ui(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.Modal && form.Visible && form.GetType().Name != "ProgressForm")
                        {
                            seen.Add(Describe(form));
                            form.DialogResult = answer;
                        }
                    }
                };
                timer.Start();
                try { body(); }
                finally { timer.Dispose(); }
            });
            return seen;
        }

        /// <summary>A new Excel with one workbook whose first sheet holds rows from A1.</summary>
        public static ApplicationClass Excel(params object[][] rows)
        {
            ApplicationClass app = null;
            Ui(() =>
            {
                app = new ApplicationClass();
                Worksheet sheet = (Worksheet)app.Workbooks.Add(Type.Missing).ActiveSheet;
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        sheet.Cells[r + 1, c + 1].Value = rows[r][c];
            });
            return app;
        }

        /// <summary>
        /// Loads the add-in as the host does; the buy-now prompt that the first workbook
        /// activation shows under the licence stand-in is closed.
        /// </summary>
        public static ADXAddinModule Load(ApplicationClass app)
        {
            ADXAddinModule module = null;
            Dialogs(DialogResult.OK, () => module = AddinLoader.Load(app, IntPtr.Zero));
            return module;
        }

        public static void Unload(ADXAddinModule module)
        {
            Dialogs(DialogResult.OK, () => AddinLoader.Unload(module));
        }

        private static string Describe(Control control)
        {
            // Mono draws a message box's text itself and keeps it in a private field.
            object message = control.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(control);
            return control.Text + " " + message + " " + string.Join(" ", control.Controls.Cast<Control>().Select(Describe));
        }
    }
}
