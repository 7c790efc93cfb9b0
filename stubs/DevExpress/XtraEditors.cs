// Stand-in for DevExpress.XtraEditors (ProgressForm's controls): thin subclasses of WinForms controls; not the real product.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class LookAndFeelSettings
    {
        public string SkinName { get; set; }
        public bool UseDefaultLookAndFeel { get; set; } = true;
    }

    public class ProgressBarProperties
    {
        private readonly ProgressBar bar;
        internal ProgressBarProperties(ProgressBar bar) { this.bar = bar; }
        public int Maximum { get { return bar.Maximum; } set { bar.Maximum = value; } }
        /// <summary>
        /// ShowTitle and the LookAndFeel skin settings are only stored here, so no progress text or
        /// skin appears, unlike DevExpress.
        /// </summary>
        public bool ShowTitle { get; set; }
        public LookAndFeelSettings LookAndFeel { get; } = new LookAndFeelSettings();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl() { Properties = new ProgressBarProperties(this); }
        public ProgressBarProperties Properties { get; }
        public int Position { get { return Value; } set { Value = Math.Max(Minimum, Math.Min(Maximum, value)); } }
    }

    public class SimpleButton : Button
    {
        public LookAndFeelSettings LookAndFeel { get; } = new LookAndFeelSettings();
    }

    public class LabelControl : Label
    {
        // DevExpress's label sizes itself to its text.
        public LabelControl() { AutoSize = true; }
        public LookAndFeelSettings LookAndFeel { get; } = new LookAndFeelSettings();
    }
}
