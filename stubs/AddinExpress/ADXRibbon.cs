// Stand-in for Add-in Express, the framework that loads the add-in into Excel: ribbon controls (the host draws
// them and follows Changed); not the real product.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace AddinExpress.MSO
{
    public enum ADXRibbons { msrExcelWorkbook = 1 }
    public enum ADXRibbonXControlSize { Large }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public interface IRibbonControl { }

    public interface IADXRibbonComponent
    {
        bool Enabled { get; set; }
    }

    public class ADXCommandBarControl : Component
    {
        public bool Enabled { get; set; } = true;
    }

    public abstract class ADXRibbonComponent : Component, IADXRibbonComponent, IRibbonControl
    {
        private string caption;
        private bool enabled = true;
        private Icon glyph;

        protected ADXRibbonComponent(IContainer container)
        {
            container?.Add(this);
        }

        // Raised when Caption, Enabled or Glyph changes.
        public event EventHandler Changed;

        public string Id { get; set; }
        public string Caption { get { return caption; } set { caption = value; OnChanged(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; OnChanged(); } }
        public Icon Glyph { get { return glyph; } set { glyph = value; OnChanged(); } }
        public ADXRibbons Ribbons { get; set; }
        public bool Shared { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public List<ADXRibbonComponent> Controls { get; } = new List<ADXRibbonComponent>();

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ADXRibbonTab : ADXRibbonComponent { public ADXRibbonTab(IContainer container) : base(container) { } }
    public class ADXRibbonGroup : ADXRibbonComponent { public ADXRibbonGroup(IContainer container) : base(container) { } }
    public class ADXRibbonBox : ADXRibbonComponent { public ADXRibbonBox(IContainer container) : base(container) { } }
    public class ADXRibbonSplitButton : ADXRibbonComponent { public ADXRibbonSplitButton(IContainer container) : base(container) { } }
    public class ADXRibbonMenu : ADXRibbonComponent { public ADXRibbonMenu(IContainer container) : base(container) { } }
    public class ADXRibbonMenuSeparator : ADXRibbonComponent { public ADXRibbonMenuSeparator(IContainer container) : base(container) { } }

    public class ADXRibbonButton : ADXRibbonComponent
    {
        public ADXRibbonButton(IContainer container) : base(container) { }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public void Click()
        {
            // The pressed argument is always false here, whereas Add-in Express passes the pressed
            // state of a toggle button.
            OnClick?.Invoke(this, this, false);
        }
    }
}
