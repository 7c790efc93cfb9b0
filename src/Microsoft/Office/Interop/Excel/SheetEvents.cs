/*
 * Declares the Excel application delegates for sheet selection change, which gets the sheet and
 * the target Range, and for sheet deactivation.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The sheet is marshaled as IDispatch and Target as a COM interface.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_SheetSelectionChangeEventHandler")]
    public delegate void AppEvents_SheetSelectionChangeEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object Sh, [In, MarshalAs(UnmanagedType.Interface)] Range Target);

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_SheetDeactivateEventHandler")]
    public delegate void AppEvents_SheetDeactivateEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object Sh);
}
