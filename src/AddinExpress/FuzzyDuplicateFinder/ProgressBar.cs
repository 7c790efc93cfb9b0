/*
 * Declares the callback, command and data types for progress reporting; the struct marshals as a
 * native sequential ANSI layout.
 */
namespace AddinExpress.FuzzyDuplicateFinder {
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    public delegate void ProgressMethod(ProgressValueArgs e);

    public enum ProgressCommand{
        cmdNone,
        cmdParamChanged,
        cmdTerminateThread
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public  struct ProgressValueParams {
        /// <summary>
        /// Text marshals inline as a fixed 60-character buffer, so longer strings are cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60)]
        public string Text;
        public int MaxValue;
        public int Position;
    };

    public delegate void SetProgressValue(int pValue, int maxValue);

}
