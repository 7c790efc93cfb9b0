/*
 * Keeps one shared manager that follows Excel window, sheet and workbook events and passes a
 * single on/off flag to every registered IModule through its EnableButtons method.
 * InitializeManager must run first with the main module; until then Add and Remove do nothing. The
 * constructor subscribes to the add-in lifecycle events and the Excel application events, and
 * Dispose unsubscribes the same set. The last flag sent out is stored statically and can be read
 * through Enable. When the add-in finalizes, buttons are switched back on and the manager tears
 * itself down. A static Extensions class adds reflection helpers for non-public instance fields,
 * properties and methods.
 */
using System;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using System.Diagnostics;
using AddinExpress.AddIns.XL;

namespace AddinExpress.AddIns.Common
{
    using System.Collections.Generic;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class EnableButtonsManager : IDisposable
    {
        /// <summary>
        /// Holds the last state sent by EnableButtons. It starts true, so Enable reads true before
        /// any event arrives and after the manager is finalized.
        /// </summary>
        private static bool _enable = true;
        /// <summary>
        /// The single manager. It is assigned inside the constructor and cleared only by
        /// FinalizeManager.
        /// </summary>
        private static EnableButtonsManager _instance = null;
        public static bool Enable { get { return _enable; } }
        /// <summary>
        /// Registered modules in notification order. Add keeps each module at most once.
        /// </summary>
        private List<IModule> items = new List<IModule>();
        private ADXAddinModule module;
        private ADXExcelAppEvents events;

        /// <summary>
        /// Инициализация управления включением/выключением кнопок модуля.
        /// </summary>
        /// <param name="mainModule">Ссылка на главный модуль надстройки, дающий ADXAddinModule и ADXExcelAppEvents</param>
        public static void InitializeManager(IMainModule mainModule)
        {
            // Repeated calls are ignored while a manager exists, so the first main module passed
            // stays in use until FinalizeManager runs.
            if (_instance == null)
                _instance = new EnableButtonsManager(mainModule);
        }

        /// <summary>
        /// A module registered before InitializeManager is dropped and will never be notified.
        /// </summary>
        public static void Add(IModule item)
        {
            if (_instance != null)
            {
                // Removing first prevents duplicates and moves a re-added module to the end, so it
                // is notified last.
                _instance.items.Remove(item);
                _instance.items.Add(item);
            }
        }

        public static void Remove(IModule item)
        {
            if (_instance != null)
                _instance.items.Remove(item);
        }

        public static void FinalizeManager()
        {
            if (_instance != null)
            {
                // Clears the registrations before Dispose unsubscribes, so later events cannot
                // reach old modules.
                _instance.items.Clear();
                _instance.Dispose();
                _instance = null;
            }
        }

        /// <summary>
        /// Either value taken from mainModule may be null; the matching group of subscriptions
        /// below is then skipped.
        /// </summary>
        private EnableButtonsManager(IMainModule mainModule)
        {
            _instance = this;

            if (mainModule != null)
            {
                events = mainModule.GetEvents();
                module = mainModule.Instance;
            }
            
            if (module != null)
            {
                module.AddinInitialize += module_AddinInitialize;
                module.AddinFinalize += module_AddinFinalize;
                module.AddinStartupComplete += module_AddinStartupComplete;
            }

            if (events != null)
            {
                events.WindowActivate += ExcelEvents_WindowActivate;
                events.WindowDeactivate += ExcelEvents_WindowDeactivate;
                events.SheetActivate += ExcelEvents_SheetActivate;
                events.SheetDeactivate += ExcelEvents_SheetDeactivate;
                // New and opened workbooks share one handler, and both turn buttons on.
                events.NewWorkbook += ExcelEvents_WorkbookOpen;
                events.WorkbookOpen += ExcelEvents_WorkbookOpen;
                events.WorkbookActivate += ExcelEvents_WorkbookActivate;
                events.WindowResize += ExcelEvents_WindowResize;
            }
        }

        /// <summary>
        /// On resize, buttons follow whether the window's active sheet is a worksheet. A null
        /// active sheet leaves the state unchanged.
        /// </summary>
        private void ExcelEvents_WindowResize(object sender, object hostObj, object window)
        {
            try
            {
                if (window != null)
                {
                    // Events raised while Excel's UserControl is false are ignored, as are events
                    // with no host object.
                    if (hostObj == null || adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                        return;

                    object sheet = null;
                    try
                    {
                        sheet = (window as Microsoft.Office.Interop.Excel.Window).ActiveSheet;
                        if (sheet != null)
                        {
                            bool isWorkSheet = adxWorksheetUtils.IsWorksheet(sheet);
                            EnableButtons(isWorkSheet);
                        }
                    }
                    finally
                    {
                        if (sheet != null)
                        {
                            // Releases the sheet wrapper obtained above, whether or not
                            // EnableButtons threw.
                            adxUtils.ReleaseComObject(sheet);
                            sheet = null;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are only traced, so a failing COM call does not escape into Excel's
                // event dispatch.
                Trace.WriteLine(e.Message);
            }
        }

        private void ExcelEvents_WorkbookActivate(object sender, object hostObj)
        {
            try
            {
                if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                // Activating any workbook turns buttons on without checking the type of its active
                // sheet.
                EnableButtons(true);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Detaches exactly the handlers attached in the constructor. It does not clear items or
        /// reset the shared instance.
        /// </summary>
        public void Dispose() {
            if (module != null) {
                module.AddinInitialize -= module_AddinInitialize;
                module.AddinFinalize -= module_AddinFinalize;
                module.AddinStartupComplete -= module_AddinStartupComplete;
            }

            if (events != null) {
                events.WindowActivate -= ExcelEvents_WindowActivate;
                events.WindowDeactivate -= ExcelEvents_WindowDeactivate;
                events.SheetActivate -= ExcelEvents_SheetActivate;
                events.SheetDeactivate -= ExcelEvents_SheetDeactivate;
                events.NewWorkbook -= ExcelEvents_WorkbookOpen;
                events.WorkbookOpen -= ExcelEvents_WorkbookOpen;
                events.WorkbookActivate -= ExcelEvents_WorkbookActivate;
                events.WindowResize -= ExcelEvents_WindowResize;
            }
        }

        /// <summary>
        /// Stores the flag before notifying anyone. Each module is called inside its own try, so
        /// one failing module does not stop the rest.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            _enable = enable;
            foreach(IModule item in items)
            {
                try
                {
                    item.EnableButtons(enable);
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("@@@ EnableButtons.Error: " + exc.Message);
                }
            }
        }

        private void module_AddinInitialize(object sender, EventArgs e){}

        /// <summary>
        /// After startup, buttons are on only if at least one workbook is open. For example, Excel
        /// started with no workbook gives Count 0 and turns them off.
        /// </summary>
        private void module_AddinStartupComplete(object sender, EventArgs e)
        {
            if (adxExcelUtils.Application == null)
                return;

            if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                return;

            Workbooks wBooks = null;
            try
            {
                wBooks = adxExcelUtils.Application.excelApp.Workbooks;

                bool enable = wBooks.Count >= 1;
                EnableButtons(enable);
            }
            finally
            {
                if (wBooks != null)
                {
                    // Releases the Workbooks collection fetched above, even if Count or
                    // EnableButtons threw.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wBooks);
                    wBooks = null;
                }
            }           
        }

        /// <summary>
        /// Turns buttons back on for every module before FinalizeManager clears the list and
        /// unsubscribes.
        /// </summary>
        private void module_AddinFinalize(object sender, EventArgs e){
            EnableButtons(true);
            FinalizeManager();
        }

        /// <summary>
        /// Activating a window turns buttons on only when its active sheet is a worksheet, so a
        /// chart sheet turns them off.
        /// </summary>
        void ExcelEvents_WindowActivate(object sender, object hostObj, object window)
        {
            try
            {
                if (window != null)
                {
                    if (hostObj == null || adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                        return;

                    object sheet = null;
                    try
                    {
                        sheet = (window as Microsoft.Office.Interop.Excel.Window).ActiveSheet;
                        bool isWorkSheet = adxWorksheetUtils.IsWorksheet(sheet);
                        EnableButtons(isWorkSheet);
                    }
                    finally
                    {
                        if (sheet != null)
                        {
                            adxUtils.ReleaseComObject(sheet);
                            sheet = null;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Turns buttons off when at most one workbook is open. With two or more open, the state is
        /// left for the next activation event to decide.
        /// </summary>
        void ExcelEvents_WindowDeactivate(object sender, object hostObj, object window)
        {
            try
            {
                if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                Workbooks wBooks = adxExcelUtils.Application.excelApp.Workbooks;
                if (wBooks == null)
                    return;
                try
                {
                    if (wBooks.Count <= 1)
                        EnableButtons(false);
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wBooks);
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// hostObj is the sheet that has just become active.
        /// </summary>
        void ExcelEvents_SheetActivate(object sender, object hostObj)
        {
            try
            {
                if (hostObj == null || adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                bool isWorkSheet = adxWorksheetUtils.IsWorksheet(hostObj);
                EnableButtons(isWorkSheet);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// After a sheet is deactivated, Excel's current ActiveSheet decides the state. If there is
        /// none, buttons are turned on.
        /// </summary>
        void ExcelEvents_SheetDeactivate(object sender, object hostObj)
        {
            try
            {
                if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                object sheet = adxExcelUtils.Application.excelApp.ActiveSheet;
                if (sheet != null)
                {
                    try
                    {
                        bool isWorkSheet = adxWorksheetUtils.IsWorksheet(sheet);
                        EnableButtons(isWorkSheet);
                    }
                    finally
                    {
                        adxUtils.ReleaseComObject(sheet);
                    }
                }
                else
                {
                    EnableButtons(true);
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Uses the same UserControl guard as the other handlers and always turns buttons on.
        /// </summary>
        void ExcelEvents_NewWorkbook(object sender, object hostObj)
        {
            if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                return;

            EnableButtons(true);
        }

        void ExcelEvents_WorkbookOpen(object sender, object hostObj)
        {
            if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                return;

            EnableButtons(true);
        }
    }

    /// <summary>
    /// Reflection helpers that reach non-public instance members of an object's runtime type by
    /// name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    static class Extensions
    {
        /// <summary>
        /// Extension method for setting the internal data members
        /// </summary>
        /// <param name="obj">Object instance</param>
        /// <param name="fieldName">Name of the field/member in the class</param>
        /// <param name="value">The value that you want to set</param>
        public static void SetField(this object obj, string fieldName, object value)
        {
            // When no non-public instance field has this name, GetField returns null and the
            // SetValue call throws NullReferenceException.
            obj.GetType().GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(obj, value);
        }

        /// <summary>
        /// Extension method for Getting an internal data member
        /// </summary>
        /// <param name="obj">Class Type</param>
        /// <param name="fieldName">Field or Member name</param>
        public static object GetField(this object obj, string fieldName)
        {
            return obj.GetType().GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(obj);
        }

        /// <summary>
        /// Get the value of an internal property
        /// </summary>
        public static object GetProperty(this object obj, string propertyName)
        {
            // Unlike the other helpers, a missing property yields null here instead of an
            // exception.
            System.Reflection.PropertyInfo propInfo = obj.GetType().GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (propInfo != null)
                return propInfo.GetValue(obj, null);
            else
                return null;
        }

        /// <summary>
        /// set the value of an internal property
        /// </summary>
        public static void SetProperty(this object obj, string propertyName, object value)
        {
            obj.GetType().GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(obj, value, null);
        }

        /// <summary>
        /// Invoke an instance method
        /// </summary>
        public static object InvokeMethod(this object obj, string methodName, params object[] args)
        {
            // InvokeMember throws MissingMethodException when no non-public instance method
            // matches the name and arguments.
            return obj.GetType().InvokeMember(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod, null, obj, args);
        }
    }
}
