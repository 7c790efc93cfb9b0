// Stand-in for Add-in Express, the framework that loads the add-in into Excel: Excel's application events, raised
// by the host program through the Raise methods; not the real product.
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);

    public class ADXExcelAppEvents : Component
    {
        public ADXExcelAppEvents(IContainer container)
        {
            container?.Add(this);
        }

        public event ADXHostActiveObject_EventHandler WorkbookActivate;
        /// <summary>
        /// NewWorkbook and WindowResize have no Raise method in this stub, so their handlers never
        /// run, whereas Excel raises both.
        /// </summary>
        public event ADXHostActiveObject_EventHandler NewWorkbook;
        public event ADXHostActiveObject_EventHandler WorkbookOpen;
        public event ADXHostActiveObject_EventHandler SheetActivate;
        public event ADXHostActiveObject_EventHandler SheetDeactivate;
        public event ADXHostWindow_EventHandler WindowActivate;
        public event ADXHostWindow_EventHandler WindowDeactivate;
        public event ADXHostWindow_EventHandler WindowResize;

        public void RaiseWorkbookActivate(object workbook) { WorkbookActivate?.Invoke(this, workbook); }
        public void RaiseWorkbookOpen(object workbook) { WorkbookOpen?.Invoke(this, workbook); }
        public void RaiseSheetActivate(object sheet) { SheetActivate?.Invoke(this, sheet); }
        public void RaiseSheetDeactivate(object sheet) { SheetDeactivate?.Invoke(this, sheet); }
        public void RaiseWindowActivate(object workbook, object window) { WindowActivate?.Invoke(this, workbook, window); }
        public void RaiseWindowDeactivate(object workbook, object window) { WindowDeactivate?.Invoke(this, workbook, window); }
    }
}
