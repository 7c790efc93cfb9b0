// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): an in-memory Excel; not the real product.
// COM-imported interfaces, so that objects can be handed out as COM wrappers that Marshal.ReleaseComObject accepts
// under Mono. A call on a wrapper goes through COM: its returns pass the ComValue marshaler, so wrappers stay wrappers.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using Microsoft.Office.Core;
using static System.Runtime.InteropServices.ComInterfaceType;
using static System.Runtime.InteropServices.UnmanagedType;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDUI = 2 }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000001"), InterfaceType(InterfaceIsDual)]
    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID Id);
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    /// <summary>
    /// Only xlAbsolute is declared, while Excel's XlReferenceType also has xlAbsRowRelColumn,
    /// xlRelRowAbsColumn and xlRelative as 2, 3 and 4; those codes can still be passed to
    /// ConvertFormula as plain numbers.
    /// </summary>
    public enum XlReferenceType { xlAbsolute = 1 }
    public enum XlWindowState { xlMinimized = -4140, xlNormal = -4143 }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000002"), InterfaceType(InterfaceIsDual)]
    public interface _Application
    {
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        object ActiveSheet { get; }
        Sheets Worksheets { get; }
        object Selection { get; }
        Window ActiveWindow { get; }
        object ActiveProtectedViewWindow { get; }
        bool UserControl { get; set; }
        string Version { get; }
        bool ScreenUpdating { get; set; }
        LanguageSettings LanguageSettings { get; }
        Range get_Range(object Cell1, [Optional] object Cell2);
        RangeIndexer Range { get; }
        object ConvertFormula(object Formula, XlReferenceStyle FromReferenceStyle, [Optional] object ToReferenceStyle, [Optional] object ToAbsolute, [Optional] object RelativeTo);
        object ExecuteExcel4Macro(string String);
    }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000003"), InterfaceType(InterfaceIsDual)]
    public interface Application : _Application { }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000004"), InterfaceType(InterfaceIsDual)]
    public interface Workbooks
    {
        int Count { get; }
        Workbook this[object Index] { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))]
        Workbook Add([Optional] object Template);
    }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000005"), InterfaceType(InterfaceIsDual)]
    public interface Workbook
    {
        string Name { get; }
        Sheets Worksheets { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        object ActiveSheet { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        void Activate();
    }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000006"), InterfaceType(InterfaceIsDual)]
    public interface Sheets
    {
        int Count { get; }
        object this[object Index] { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))]
        object Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type);
    }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000007"), InterfaceType(InterfaceIsDual)]
    public interface _Worksheet
    {
        string Name { get; }
        void Activate();
        Range Cells { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        Range UsedRange { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))]
        Range get_Range(object Cell1, [Optional] object Cell2);
        bool FilterMode { get; set; }
        bool ProtectContents { get; set; }
    }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000008"), InterfaceType(InterfaceIsDual)]
    public interface Worksheet : _Worksheet { }

    [ComImport, Guid("5E7A0001-0000-4000-8000-000000000009"), InterfaceType(InterfaceIsDual)]
    public interface Range
    {
        object Value
        {
            [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get;
            [param: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] set;
        }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        Range Rows { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        Range Columns { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        Range this[object RowIndex, object ColumnIndex] { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        string get_Address([Optional] object RowAbsolute, [Optional] object ColumnAbsolute, [Optional] XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo);
        string get_AddressLocal([Optional] object RowAbsolute, [Optional] object ColumnAbsolute, [Optional] XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo);
        [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))]
        object Select();
    }

    [ComImport, Guid("5E7A0001-0000-4000-8000-00000000000A"), InterfaceType(InterfaceIsDual)]
    public interface Window
    {
        object ActiveSheet { [return: MarshalAs(CustomMarshaler, MarshalTypeRef = typeof(ComValue))] get; }
        XlWindowState WindowState { get; }
    }

    /// <summary>The Application.Range property: Range[address] on the active sheet, as a COM wrapper.</summary>
    public sealed class RangeIndexer
    {
        private readonly ApplicationClass app;
        internal RangeIndexer(ApplicationClass app) { this.app = app; }
        /// <summary>
        /// Takes only Cell1, unlike Excel's Application.Range, which also accepts an optional Cell2
        /// for a second corner.
        /// </summary>
        public Range this[object Cell1] => app.get_Range(Cell1, Type.Missing);
    }

    [ComImport, Guid("5E7A0001-0000-4000-8000-0000000000FF")]
    internal class ComObject { }

    /// <summary>Hands values across a COM call unchanged (Mono would unwrap a wrapper into the plain object).</summary>
    internal sealed class ComValue : ICustomMarshaler
    {
        private static readonly ComValue instance = new ComValue();
        public static ICustomMarshaler GetInstance(string cookie) => instance;
        public IntPtr MarshalManagedToNative(object value) => value == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(value));
        public object MarshalNativeToManaged(IntPtr data)
        {
            if (data == IntPtr.Zero)
                return null;
            GCHandle handle = GCHandle.FromIntPtr(data);
            object value = handle.Target;
            handle.Free();
            return value;
        }
        public void CleanUpNativeData(IntPtr data) { }
        public void CleanUpManagedData(object value) { }
        public int GetNativeDataSize() => -1;

        /// <summary>A COM wrapper around a stand-in object, cast to each of its interfaces: Mono's proxy cannot call an
        /// interface it has not been cast to.</summary>
        internal static T Wrap<T>(object obj) where T : class
        {
            if (obj == null || Marshal.IsComObject(obj))
                return (T)obj;
            IntPtr unknown = Marshal.GetIUnknownForObject(obj);
            try
            {
                object wrapper = Marshal.GetTypedObjectForIUnknown(unknown, typeof(ComObject));
                foreach (Type type in obj.GetType().GetInterfaces())
                    type.IsInstanceOfType(wrapper);
                // No finalizer: at exit Mono's would run after its COM tables are gone and print warnings.
                RealProxy proxy = RemotingServices.GetRealProxy(wrapper);
                GC.SuppressFinalize(proxy.GetType().GetField("com_object", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy));
                return (T)wrapper;
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }
}
