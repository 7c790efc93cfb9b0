// Stand-in for Add-in Express, the framework that loads the add-in into Excel: the module base with its
// lifecycle and registration; not the real product. The host program drives it through ConnectHost/DisconnectHost.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    /// <summary>
    /// Unlike Add-in Express, the stub writes only the Excel add-ins key under HKCU. It registers
    /// no COM class, and it ignores RegisterForAllUsers, which in Add-in Express moves registration
    /// under HKLM.
    /// </summary>
    public enum ADXOfficeHostApp { ohaExcel = 1 }
    public enum ADXStartMode { ModeUnknown, ModeCOMAddIn }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXRibbonBeforeCreate_EventHandler(object sender, string ribbonId);

    public class ADXAddinModule : Component
    {
        private IContainer container;

        public static ADXAddinModule CurrentInstance { get; private set; }
        public string AddinName { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public string Namespace { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public object HostApplication { get; private set; }
        public ADXStartMode StartMode { get; private set; }
        public IntPtr NativeWindowHandle { get; private set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinBeginShutdown;
        public event ADXEvents_EventHandler AddinFinalize;
        public event ADXRibbonBeforeCreate_EventHandler OnRibbonBeforeCreate;

        public virtual IContainer GetContainer()
        {
            return container ?? (container = new Container());
        }

        /// <summary>
        /// This is an empty body here, so no controls are removed.
        /// </summary>
        public virtual void UninstallControls() { }

        public IEnumerable<ADXRibbonTab> RibbonTabs { get { return GetContainer().Components.OfType<ADXRibbonTab>().ToArray(); } }
        public IEnumerable<ADXExcelAppEvents> AppEvents { get { return GetContainer().Components.OfType<ADXExcelAppEvents>().ToArray(); } }

        // What Excel does when it loads the add-in.
        public void ConnectHost(object application, IntPtr windowHandle)
        {
            HostApplication = application;
            NativeWindowHandle = windowHandle;
            StartMode = ADXStartMode.ModeCOMAddIn;
            CurrentInstance = this;
            AddinInitialize?.Invoke(this, EventArgs.Empty);
            OnRibbonBeforeCreate?.Invoke(this, "Microsoft.Excel.Workbook");
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        // What Excel does when it unloads the add-in.
        public void DisconnectHost()
        {
            AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
            AddinFinalize?.Invoke(this, EventArgs.Empty);
            if (CurrentInstance == this)
                CurrentInstance = null;
        }

        // HKCU\Software\Microsoft\Office\Excel\Addins\<ProgId>: the key Excel reads to load a COM add-in.
        private static string AddinsKey(Type t)
        {
            ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
            return @"Software\Microsoft\Office\Excel\Addins\" + progId.Value;
        }

        public static void ADXRegister(Type t)
        {
            AssemblyTitleAttribute title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(t.Assembly, typeof(AssemblyTitleAttribute));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinsKey(t)))
            {
                key.SetValue("FriendlyName", title != null ? title.Title : t.Assembly.GetName().Name);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinsKey(t), false);
        }
    }
}
