/*
 * Declares the Excel Areas COM interface, reached through IDispatch. Its default indexer (DispId
 * 0) returns a Range, and Count uses DispId 0x76. The file also declares the sheet-activate event
 * delegate.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [ComImport, TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("00020860-0000-0000-C000-000000000046")]
    public interface Areas
    {
        [IndexerName("_Default")]
        Range this[[In] int Index] { [MethodImpl(MethodImplOptions.PreserveSig), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        int Count { [MethodImpl(MethodImplOptions.PreserveSig), DispId(0x76)] get; }
    }

    /// <summary>
    /// TypeIdentifier ties this local delegate to the Excel type library's type of the same name.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_SheetActivateEventHandler")]
    public delegate void AppEvents_SheetActivateEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object Sh);
}
