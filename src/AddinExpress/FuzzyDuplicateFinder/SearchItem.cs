/*
 * Represents one text found in a worksheet cell, either the whole cell or one delimiter-separated
 * word inside it, and remembers where it came from so a replacement can be written back.
 * SetExcelValue and ResetExcelValue first activate the owning sheet through Utils.SheetActivate.
 * They then either overwrite the whole cell or, in partial mode, pass the cell text through
 * ReplaceWord. Setting IsApply or Changed raises the matching event so listeners can react.
 */
using System;
using Microsoft.Office.Interop.Excel;
using AddinExpress.AddIns.XL;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace AddinExpress.FuzzyDuplicateFinder
{
    [ComVisible(false)]
    class SearchItem : IComparable 
    {        
        bool fUpdated;
        bool fIsApply;
        bool fChanged;
        bool fPartial;
        int fLen;
        int fWordNumber;
        /// <summary>
        /// Raised with null event args every time Changed is assigned, even when the value is
        /// unchanged; OnApply behaves the same way for IsApply.
        /// </summary>
        internal EventHandler OnChanged;
        internal EventHandler OnApply;        

        #region Properties

        private string fAddress = String.Empty;
        private string fAddressA1 = String.Empty;
        private string fWorksheetName = String.Empty;
        private string fValue = String.Empty;
        /// <summary>
        /// Starts as the untrimmed cell text. In partial mode both write methods touch the cell
        /// only if this text is still found in it, and ReplaceWord replaces its first occurrence.
        /// </summary>
        internal string NewValue
        {
            get { return fNewValue; }
            set
            {
                if (value != fNewValue)
                {
                    fNewValue = value;
                }
            }
        }

        private string fNewValue = String.Empty;
        internal string Value
        {
            get { return fValue; }
        }

        internal string Address
        {
            get { return fAddress; }
        }

        internal string WorksheetName 
        {
            get { return fWorksheetName; }
        }

        internal string AddressA1
        {
            get { return fAddressA1; }
        }

        internal bool Updated
        {
            get { return fUpdated; }
            set { fUpdated = value;}
        }

        internal bool IsApply
        {
            get { return fIsApply; }
            set
            {
                fIsApply = value;
                if (OnApply != null) OnApply(this, null);
            }
        }

        internal bool Changed
        {
            get { return fChanged; }
            set 
            {
                fChanged = value;
                if (OnChanged != null) OnChanged(this, null);
            }
        }

        internal int Len
        {
            get { return fLen; }
        }

        internal int WordNumber 
        {
            get { return fWordNumber; }
        }

        private bool partial
        {
            get { return fPartial; }
        }
        #endregion

        /// <summary>
        /// Value is stored with trailing whitespace trimmed and Len is its length, while NewValue
        /// keeps AValue exactly as passed. wordNumber is the zero-based index of the target part
        /// among the delimiter-separated parts of the cell.
        /// </summary>
        public SearchItem(string AValue, string AAddressLocal, bool APartial, string AWorksheetName, string AAddressA1,int wordNumber)
        {
            fChanged = false;
            fUpdated = false;
            fIsApply = false;
            fNewValue = AValue;
            fValue = AValue.TrimEnd();
            fWordNumber = wordNumber;
            fLen = fValue.Length;
            fAddress = AAddressLocal;
            fAddressA1 = AAddressA1;
            fPartial = APartial;
            fWorksheetName = AWorksheetName;
        }

        /// <summary>
        /// Finds the cell by its local address and returns true once the new text is written. It
        /// returns false when the sheet cannot be activated or the cell has no value, because an
        /// empty cell is skipped entirely. An exception from Excel is logged and also yields false,
        /// and the range is released before returning.
        /// </summary>
        internal bool SetExcelValue(Application xlApp,string newCellValue,string delimiters)
        {
            bool Result = false;
            if (!Utils.SheetActivate(xlApp, WorksheetName))
                return Result;
            Range r = adxRangeUtils.RangeByAddressLocal(Address);
            if (r != null && r.Value != null)
            {
                string strVal = r.Value.ToString();
                Result = false;
                try
                {
                    if (!partial)
                    {
                        r.Value = newCellValue;
                        Result = true;
                    }
                    else if (strVal != null && strVal.IndexOf(NewValue) >= 0)
                    {
                        strVal = ReplaceWord(strVal, newCellValue,delimiters);
                        r.Value = strVal;
                        Result = true;
                    }
                }
                catch (Exception e)
                {
                    AddinManager.Logger.AddException("SetExcelValue()", e);
                }

                Marshal.ReleaseComObject(r);
            }
            else if (r != null)
                Marshal.ReleaseComObject(r);
            return Result;
        }

        /// <summary>
        /// Works like SetExcelValue but locates the cell by its A1 address through the application.
        /// Unlike SetExcelValue, it also writes into an empty cell when the item is not partial. In
        /// partial mode an empty cell gives false because there is no text to search.
        /// </summary>
        internal bool ResetExcelValue(Application xlApp,string resetValue,string delimiters)
        {
            bool Result = false;
            string addressA1 = AddressA1;
            if (!Utils.SheetActivate(xlApp, WorksheetName)) return Result;
            Range r = xlApp.get_Range(addressA1, Type.Missing);
            if (r != null)
            {
                object cellValue = r.Value;
                string strVal = cellValue != null ? cellValue.ToString() : null;
                Result = false;

                try
                {
                    if (!partial)
                    {
                        r.Value = resetValue;
                        Result = true;
                    }
                    else if (strVal != null && strVal.IndexOf(NewValue) >= 0)
                    {
                        r.Value = ReplaceWord(strVal,resetValue,delimiters);
                        Result = true;
                    }
                }
                catch (Exception e)
                {
                    AddinManager.Logger.AddException("ResetExcelValue()", e);
                }
                Marshal.ReleaseComObject(r);
            }
            return Result;
        }

        private string ReplaceWord(string CompleteString, string replace, string delimiters)
        {
            // Each character of delimiters is a separator of its own, so every separator is
            // exactly one character long below. A WordNumber past the last part leaves the text
            // unchanged.
            string[] arr = CompleteString.Split(delimiters.ToCharArray());
            string tmp = CompleteString;
            if (WordNumber >= arr.Length)
                return CompleteString;

            int i=0;
            int len = 0;
            string ans;
            // Sums the lengths of the preceding parts plus one per separator to get the offset of
            // the target word. Example: "big grren box" split on a space with WordNumber 1 gives
            // len = 3 + 1 = 4, so first is "big " and the search covers "grren box".
            for (i = 0; i < WordNumber; i++)
            {
                len = len + arr[i].Length + 1;
            }
            string first = tmp.Substring(0, len);
            tmp = tmp.Substring(len);
            // NewValue is escaped so characters such as "." or "(" are matched literally, and "$" is
            // doubled so the replacement is written literally too.
            Regex regEx = new Regex(Regex.Escape(NewValue));
            // Only the first match at or after the offset is replaced, so an identical earlier
            // word is left alone. Continuing the example with NewValue "grren" and replace
            // "green", the result is "big green box".
            ans = regEx.Replace(tmp, replace.Replace("$", "$$"), 1);

            return first + ans;
        }
        #region IComparable Members

        /// <summary>
        /// Orders items by their trimmed values using culture-sensitive string comparison, so
        /// sorting places equal texts next to each other.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
           return fValue.CompareTo((obj as SearchItem).fValue);
        }
        #endregion
    }
}
