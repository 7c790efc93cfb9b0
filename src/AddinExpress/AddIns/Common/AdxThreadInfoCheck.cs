using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using global::AddIns.Templates.Statistic;

namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// What the licence check needs: the licence component's type, the add-in's assembly (its
    /// product name and version) and the icon of its dialogs.
    /// </summary>
    internal class AdxThreadInfoProperties
    {
        internal Type LoaderType;
        internal Assembly Assembly;
        internal Icon Icon;

        internal void Init(Type loaderType, ResourceManager resources, IWin32Window owner, Assembly assembly, Icon icon, IxnenexAddinBuyNowUrlCode buyNowCode)
        {
            LoaderType = loaderType;
            Assembly = assembly;
            Icon = icon;
        }
    }

    /// <summary>
    /// Reads the licence component: a registered copy has both Property3 and Property4 set,
    /// Property7 is the number of trial days left.
    /// </summary>
    internal class AdxThreadInfo : IDisposable
    {
        private readonly AdxThreadInfoProperties props;
        private readonly object loader;

        internal AdxThreadInfo(AdxThreadInfoProperties properties)
        {
            props = properties;
            loader = Activator.CreateInstance(properties.LoaderType);
        }

        private object invoke(string name, BindingFlags kind)
        {
            return loader.GetType().InvokeMember(name, kind, null, loader, null);
        }

        internal bool RegisteredVersion
        {
            get { return (bool)invoke("Property3", BindingFlags.GetProperty) && (bool)invoke("Property4", BindingFlags.GetProperty); }
        }

        internal int TrialDays
        {
            get { return (int)invoke("Property7", BindingFlags.GetProperty); }
        }

        private string product
        {
            get { return ((AssemblyProductAttribute)Attribute.GetCustomAttribute(props.Assembly, typeof(AssemblyProductAttribute))).Product; }
        }

        private void show(string title, string text)
        {
            using (LicenceForm form = new LicenceForm(title, props.Icon, product + Environment.NewLine + "Version " + props.Assembly.GetName().Version + Environment.NewLine + Environment.NewLine + text))
                form.ShowDialog();
        }

        internal void ShowAboutForm(bool modal)
        {
            string state = RegisteredVersion ? "Registered copy." : TrialDays > 0 ? "Trial version: " + TrialDays + " days left." : "Not registered: the trial period has ended.";
            show("About " + product, state);
        }

        internal void ShowBuyNowForm()
        {
            show(product + ": buy now", "This copy is not registered and its trial period has ended. Buy a licence to go on using it.");
        }

        public void Dispose()
        {
            invoke("Method3", BindingFlags.InvokeMethod);
            if (Marshal.IsComObject(loader))
                Marshal.ReleaseComObject(loader);
        }
    }

    internal class AdxThreadInfoCheck
    {
        internal enum DialogueMode { ShowBuyNow, CheckAndShowAboutAndContinue }

        internal AdxThreadInfoCheck(bool isCollection)
        {
        }

        /// <summary>
        /// For an unregistered copy shows the buy-now form (ShowBuyNow) or the about form
        /// (CheckAndShowAboutAndContinue); a registered copy sees nothing.
        /// </summary>
        internal void Execute(AdxThreadInfoProperties props, DialogueMode mode, DisplayModeParameters parameters)
        {
            using (AdxThreadInfo info = new AdxThreadInfo(props))
            {
                if (info.RegisteredVersion)
                    return;
                if (mode == DialogueMode.ShowBuyNow)
                    info.ShowBuyNowForm();
                else
                    info.ShowAboutForm(true);
            }
        }

        /// <summary>
        /// True for a registered copy or one with trial days left; otherwise shows the buy-now
        /// form and returns false.
        /// </summary>
        internal bool Execute(AdxThreadInfoProperties props, Statistic statistic)
        {
            using (AdxThreadInfo info = new AdxThreadInfo(props))
            {
                bool isTimeToBuyNow;
                Execute(info, out isTimeToBuyNow);
                if (isTimeToBuyNow)
                    info.ShowBuyNowForm();
                return !isTimeToBuyNow;
            }
        }

        internal void Execute(AdxThreadInfo info, out bool isTimeToBuyNow)
        {
            isTimeToBuyNow = !info.RegisteredVersion && info.TrialDays <= 0;
        }
    }

    /// <summary>The about and buy-now form: product, version and licence state, and OK.</summary>
    internal class LicenceForm : Form
    {
        internal LicenceForm(string title, Icon icon, string text)
        {
            Text = title;
            Icon = icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 160);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(12) });
            Controls.Add(ok);
            AcceptButton = CancelButton = ok;
        }
    }
}
