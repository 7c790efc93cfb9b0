// Stand-in for Excel as the add-in's host program: opens CSV files in the Excel stand-in and loads the add-in as
// Excel would; not the real product.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;

namespace ExcelHost
{
    public static class AddinLoader
    {
        private const string AddinFile = "xlFuzzyDuplicateFinder.dll";

        // The public ADXAddinModule subclass marked with ProgId in the add-in beside the host.
        private static Type FindModuleType()
        {
            Assembly addin = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == Path.GetFileNameWithoutExtension(AddinFile))
                ?? Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AddinFile));
            return addin.GetExportedTypes().First(t => t.IsSubclassOf(typeof(ADXAddinModule)) && t.IsDefined(typeof(ProgIdAttribute), false));
        }

        // Registers the add-in when its Addins key is missing (as the installer would), creates the module and connects it.
        public static ADXAddinModule Connect(ApplicationClass app, IntPtr windowHandle)
        {
            Type type = FindModuleType();
            string progId = ((ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute))).Value;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Excel\Addins\" + progId))
            {
                if (key == null)
                    type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                        .First(m => m.IsDefined(typeof(ComRegisterFunctionAttribute), false)).Invoke(null, new object[] { type });
            }
            ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(type);
            module.ConnectHost(app, windowHandle);
            return module;
        }

        // Raises WorkbookOpen for every open workbook, then WorkbookActivate and WindowActivate for the active one.
        public static void OpenWorkbooks(ADXAddinModule module, ApplicationClass app)
        {
            object workbook = app.ActiveWorkbook, window = app.ActiveWindow;
            Workbooks books = app.Workbooks;
            if (workbook == null)
                return;
            foreach (ADXExcelAppEvents events in module.AppEvents)
            {
                for (int i = 1; i <= books.Count; i++)
                    events.RaiseWorkbookOpen(books[i]);
                events.RaiseWorkbookActivate(workbook);
                events.RaiseWindowActivate(workbook, window);
            }
        }

        // Connect, then OpenWorkbooks: what Excel does when it starts with the add-in installed.
        public static ADXAddinModule Load(ApplicationClass app, IntPtr windowHandle)
        {
            ADXAddinModule module = Connect(app, windowHandle);
            OpenWorkbooks(module, app);
            return module;
        }

        public static void Unload(ADXAddinModule module)
        {
            module.DisconnectHost();
        }
    }

    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ExcelHost.exe book.csv [more.csv ...]");
                return 1;
            }
            ApplicationClass app = new ApplicationClass();
            foreach (string path in args)
                app.OpenCsv(Path.GetFullPath(path));
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new HostForm(app));
            return 0;
        }
    }
}
