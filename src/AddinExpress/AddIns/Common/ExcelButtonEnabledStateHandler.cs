/*
 * Turns a given set of command bar and ribbon controls on or off as Excel sheets and windows
 * change, and raises EnabledChanged with each new state. The constructor stores the two control
 * lists and subscribes to five Excel events. Each handler works out a flag from the active sheet,
 * window state or workbook count, then passes it to EnableButtons. EnableButtons sets every
 * non-null control and then notifies listeners.
 */
using AddinExpress.AddIns.XL;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Reflection;
namespace AddinExpress.AddIns.Common {
	/// <summary>
	/// Provides a methodology to use triggered enabling of buttons.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class ExcelButtonEnabledStateHandler	{
		/// <summary>
		/// Either list may be null, as with the single-argument constructor. In that case only
		/// EnabledChanged reports the state.
		/// </summary>
		IEnumerable<ADXCommandBarControl> commandbarControls;
		IEnumerable<IADXRibbonComponent> ribbonControls;
		[System.Runtime.InteropServices.ComVisible(false)]
		public delegate void EnabledChangedEventHandler(object sender, bool enabled);
		/// <summary>
		/// Represents a method that will handle the Enabled state changed event.
		/// </summary>
		public event EnabledChangedEventHandler EnabledChanged;
		/// <summary>
		/// Initializes an instance of this component.
		/// </summary>
		public ExcelButtonEnabledStateHandler(ADXExcelAppEvents excelAppEvents, IEnumerable<ADXCommandBarControl> commandbarControls, IEnumerable<IADXRibbonComponent> ribbonControls) {
			this.commandbarControls = commandbarControls;
			this.ribbonControls = ribbonControls;
			ConnectEvents(excelAppEvents);
		}
		/// <summary>
		/// Initializes an instance of this component.
		/// </summary>
		public ExcelButtonEnabledStateHandler(ADXExcelAppEvents excelAppEvents) : this(excelAppEvents, null, null) {}
		void ConnectEvents(ADXExcelAppEvents excelAppEvents) {
			excelAppEvents.SheetActivate += this.adxExcelEvents_SheetActivate;
			excelAppEvents.SheetDeactivate += this.adxExcelEvents_SheetDeactivate;
			excelAppEvents.WindowActivate += this.adxExcelEvents_WindowActivate;
			excelAppEvents.WindowDeactivate += this.adxExcelEvents_WindowDeactivate;
			excelAppEvents.WindowResize += this.adxExcelEvents_WindowResize;
		}

		/// <summary>
		/// Provides a triggered enabling of buttons.
		/// </summary>
		public void EnableButtons(bool enabled) {
			this.EnableCommandbarControls(enabled);
			this.EnableRibbonControls(enabled);
			// Raised after the controls are updated, on every call, even when the state did not
			// change.
			if (EnabledChanged != null)
				EnabledChanged(this, enabled);
		}

		void EnableRibbonControls(bool enabled) {
			// Enable ribbon controls
			if (this.ribbonControls != null) {
				foreach (IADXRibbonComponent ribbonCtrl in this.ribbonControls) {
					if (ribbonCtrl != null)
						ribbonCtrl.Enabled = enabled;
				}
			}
		}
		void EnableCommandbarControls(bool enabled) {
			// Enable command bar controls
			if (this.commandbarControls != null) {
				foreach (ADXCommandBarControl ctrl in this.commandbarControls) {
					if (ctrl != null)
						ctrl.Enabled = enabled;
				}
			}
		}

		void adxExcelEvents_SheetActivate(object sender, object hostObj) {
			EnableButtons(adxWorksheetUtils.IsWorksheet(hostObj));
		}
		/// <summary>
		/// Excel's ActiveSheet decides the state after a deactivation. When there is no active
		/// sheet, the state is left unchanged.
		/// </summary>
		void adxExcelEvents_SheetDeactivate(object sender, object hostObj) {
			object sheet = null;
			try {
				sheet = adxExcelUtils.Application.ActiveSheet;
				if (sheet != null)
					EnableButtons(adxWorksheetUtils.IsWorksheet(sheet));
			} finally {
				adxUtils.ReleaseComObject(sheet);
			}
		}
		void adxExcelEvents_WindowActivate(object sender, object hostObj, object window) {
			object sheet = null;
			try {
				// WindowState is read by late binding using Excel's culture. A minimized window
				// turns buttons off even when its active sheet is a worksheet.
				XlWindowState windowState = (Microsoft.Office.Interop.Excel.XlWindowState)window.GetType().InvokeMember("WindowState", BindingFlags.GetProperty, null, window, null, adxExcelUtils.Application.excelCulture);
				sheet = (window as Window).ActiveSheet;
				EnableButtons(windowState != Microsoft.Office.Interop.Excel.XlWindowState.xlMinimized && adxWorksheetUtils.IsWorksheet(sheet));
			} finally {
				adxUtils.ReleaseComObject(sheet);
			}
		}
		void adxExcelEvents_WindowDeactivate(object sender, object hostObj, object window) {
			Workbooks wBooks = null; Workbook wBook = null;
			try {
				wBook = adxExcelUtils.Application.ActiveWorkbook;
				wBooks = adxExcelUtils.Application.Workbooks;
				// Turns buttons off when no workbook is active or at most one is open.
				if (wBook == null || wBooks.Count <= 1)
					EnableButtons(false);
			} finally {
				adxUtils.ReleaseComObject(wBook);
				adxUtils.ReleaseComObject(wBooks);
			}
		}
		/// <summary>
		/// Follows the same rule as WindowActivate, so minimizing turns buttons off and restoring
		/// re-checks the active sheet.
		/// </summary>
		void adxExcelEvents_WindowResize(object sender, object hostObj, object window) {
			object sheet = null;
			try {
				XlWindowState windowState = (Microsoft.Office.Interop.Excel.XlWindowState)window.GetType().InvokeMember("WindowState", BindingFlags.GetProperty, null, window, null, adxExcelUtils.Application.excelCulture);
				sheet = (window as Window).ActiveSheet;
				EnableButtons(windowState != Microsoft.Office.Interop.Excel.XlWindowState.xlMinimized && adxWorksheetUtils.IsWorksheet(sheet));
			} finally {
				adxUtils.ReleaseComObject(sheet);
			}
		}
	}
}
