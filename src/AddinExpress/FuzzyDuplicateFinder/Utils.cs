/*
 * Holds shared constants for the add-in and static helpers for Excel addresses, sheet activation
 * and string similarity. UpdateParam caches the row and column letters of Excel's R1C1 notation,
 * which differ between Excel languages. ParseExcelAddress and R1C1 depend on that cache, so
 * UpdateParam must run first. A1 builds absolute A1 addresses without Excel, and
 * LevenshteinDistance scores how far apart two strings are.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using IxnenexFDFLoaderLib;
using AddinExpress.AddIns.Common;
using System.Runtime.InteropServices;
using AddinExpress.AddIns.XL;
using AddinExpress.FuzzyDuplicateFinder.Localization;

namespace AddinExpress.FuzzyDuplicateFinder
{
    [ComVisible(false)]
    internal class Consts
    {
        internal static int maxNumberDifferentChars = 1;
        internal static int minLenComparerString = 1;
        internal static int minWidthOfTaskPane = 350;

        internal static System.Drawing.Color colorOfAppliedCell = System.Drawing.Color.FromArgb(69, 130, 191);
        internal static System.Drawing.Color colorOfChangedCell = System.Drawing.Color.Red;

        internal static string Space = " ";
        internal static string Linebreak = "Line Break";
        internal static string Comma = ",";
        internal static string Semicolon = ";";

        public static AdxThreadInfoProperties GetThreadInfoProperties()
        {
          AdxThreadInfoProperties ret = 
            new AdxThreadInfoProperties();
          ret.Init(typeof(IxnenexFDFLoaderClass),
            strings.ResourceManager, null, 
            System.Reflection.Assembly.GetExecutingAssembly(),
            AddinImages.find_fuzzy_matches_all_16_64,
            IxnenexAddinBuyNowUrlCode.FuzzyDuplicateFinder);
          return ret;
        }
    }

    [ComVisible(false)]
    internal class Utils
    {
        static string xlLocaleR = String.Empty;
        static string xlLocaleC = String.Empty;


        internal static void UpdateParam(Microsoft.Office.Interop.Excel.Application excelApp)
        {
            if (excelApp != null)
            {
                // The conversion runs only while either cached letter is empty, so later calls do
                // nothing; a null excelApp leaves the cache untouched.
                if (xlLocaleC == String.Empty || xlLocaleR == String.Empty)
                {
                    String tmp = (String)excelApp.ConvertFormula(
                        "A1", Excel.XlReferenceStyle.xlA1, Excel.XlReferenceStyle.xlR1C1, 
                        Excel.XlReferenceType.xlAbsolute, Type.Missing);
                    // Converting "A1" to absolute R1C1 yields "R1C1" in English Excel, so
                    // character 0 is the row letter and character 2 is the column letter. This
                    // requires each letter to be a single character.
                    xlLocaleR = tmp.Substring(0, 1);
                    xlLocaleC =  tmp.Substring(2,1); 
                }
            }
        }

        internal static String A1(int row, int column)
        {
            String c = String.Empty;
            // At most two letters are produced. Example: column 28 gives (27 / 26) - 1 = 0, letter
            // 'A', then 27 % 26 = 1, letter 'B', so A1(5, 28) returns "$AB$5"; column 26 stays the
            // single letter "Z".
            if (column > 26)
            {
                c = (Convert.ToChar(65 + (column - 1) / 26 - 1)).ToString();
            }
            return "$" + c + Convert.ToChar(65 + (column - 1) % 26) + "$" + row.ToString();
        }

        internal static void ParseExcelAddress(Microsoft.Office.Interop.Excel.Application excelApp,string address, XlReferenceStyle refStyle, ref int row, ref int column)
        {
            string R1C1Add = address;
            if (refStyle == XlReferenceStyle.xlA1)
            {
                R1C1Add = (string)excelApp.ConvertFormula(address, 
                    XlReferenceStyle.xlA1,XlReferenceStyle.xlR1C1,true,Type.Missing);
            }
            // Finds the cached letters in the R1C1 text and reads the digits between and after
            // them. Example: "R3C12" gives posR 0 and posC 2, so row is the one character "3" and
            // column is the two characters "12".
            int posR = R1C1Add.IndexOf(xlLocaleR);
            int posC = R1C1Add.IndexOf(xlLocaleC);
            row = Convert.ToInt32(R1C1Add.Substring(posR + 1, (posC - posR - 1)));            
            column = Convert.ToInt32(R1C1Add.Substring(posC + 1, (R1C1Add.Length - posC-1)));
        }

        /// <summary>
        /// Activates the sheet with the given name
        /// </summary>
        /// <param name="sheetName">Name</param>
        internal static bool SheetActivate(Microsoft.Office.Interop.Excel.Application xlApp, string sheetName)
        {
            // Returns true when the named sheet is already active or was activated. It returns
            // false when there is no active worksheet or the name lookup fails, and lookup errors
            // are swallowed.
            bool Result = false;
            Microsoft.Office.Interop.Excel._Worksheet ActiveSheet = xlApp.ActiveSheet as Excel._Worksheet;
            if (ActiveSheet != null)
            {
                if (sheetName != ActiveSheet.Name)
                {
                    Microsoft.Office.Interop.Excel.Sheets sheets = xlApp.Worksheets;
                    try
                    {
                        Microsoft.Office.Interop.Excel._Worksheet worksheetSheet = sheets[sheetName] as Microsoft.Office.Interop.Excel._Worksheet;
                        if (worksheetSheet != null)
                        {
                            worksheetSheet.Activate();
                            Result = true;
                            Marshal.ReleaseComObject(worksheetSheet);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(sheets);
                    }
                }
                else Result = true;

                Marshal.ReleaseComObject(ActiveSheet);
            }
            return Result;
        }
        /// <summary>
        /// Uses the cached letters, so row 3, column 12 becomes "R3C12" in English Excel; both
        /// letters are empty until UpdateParam has run.
        /// </summary>
        internal static String R1C1(int row, int column)
        {
            return xlLocaleR + row.ToString() + xlLocaleC + column.ToString();
        }

        /// <summary>
        /// Calculates the distance between strings "src" and "dest".
        /// </summary>
        /// <returns>The distance between two strings</returns>
        public static int LevenshteinDistance(string src, string dest)
        {
            // d[i, j] holds the distance between the first i characters of src and the first j
            // characters of dest. Row 0 and column 0 hold the cost of inserting or deleting every
            // character.
            int[,] d = new int[src.Length + 1, dest.Length + 1];
            int i, j;
            int cost;
            char[] str_src = src.ToCharArray();
            char[] str_dest = dest.ToCharArray();

            for (i = 0; i <= str_src.Length; i++)
            {
                d[i, 0] = i;
            }
            for (j = 0; j <= str_dest.Length; j++)
            {
                d[0, j] = j;
            }
            for (i = 1; i <= str_src.Length; i++)
            {
                for (j = 1; j <= str_dest.Length; j++)
                {
                    if (str_src[i - 1] == str_dest[j - 1])
                        cost = 0;
                    else
                        cost = 1;
                    d[i, j] =
                        Math.Min(
                    d[i - 1, j] + 1,
                        Math.Min(
                    d[i, j - 1] + 1,
                     d[i - 1, j - 1] + cost)
                            );
                    // An adjacent swap also counts as one edit. For "ab" and "ba" the plain
                    // minimum at d[2, 2] is 2, but because the two characters are swapped this
                    // step lowers it to d[0, 0] + 1 = 1.
                    if ((i > 1) && (j > 1) && (str_src[i - 1] == str_dest[j - 2])
                            && (str_src[i - 2] == str_dest[j - 1]))
                    {
                        d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + cost);
                    }

                }
            }
            return d[str_src.Length, str_dest.Length];
        }
    }
}
