/*
 * Keeps the task pane's search options in step with the stored add-in settings. The constructor
 * copies the settings into the pane's spinners, check boxes and delimiter list, and Dispose reads
 * them back from those controls and saves them. In between, most properties read and write the
 * controls directly, so the store keeps no copy of its own. The owner's controls must therefore
 * exist before construction and must still hold their values when Dispose runs. Column widths skip
 * the controls and go straight to the settings object.
 */
namespace AddinExpress.FuzzyDuplicateFinder
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [ComVisible(false)]
    public class FinderParamStore
    {
        private AddinSettings @set;
        private xlFinderTaskPane owner;

        public FinderParamStore(xlFinderTaskPane AOwner)
        {
            this.owner = AOwner;
            if ((this.owner != null) && (this.owner.module != null))
            {
                this.set = this.owner.module.Settings;
            }
            this.loadSettings();
        }

        public void Dispose()
        {
            this.saveSettings();
        }

        /// <summary>
        /// Both numeric options are raised to their Consts minimum when the stored value is lower,
        /// so a stored 0 loads as that minimum instead.
        /// </summary>
        private void loadSettings()
        {
            this.MaxNumberDiffChars = this.set.maxNumberDiffChars;
            if (this.MaxNumberDiffChars < Consts.maxNumberDifferentChars)
            {
                this.MaxNumberDiffChars = Consts.maxNumberDifferentChars;
            }
            this.MinLengthCmpWords = this.set.minLengthCmpWords;
            if (this.MinLengthCmpWords < Consts.minLenComparerString)
            {
                this.MinLengthCmpWords = Consts.minLenComparerString;
            }
            this.SplitCell = this.set.splitCell;
            this.CaseSensitive = this.set.caseSensitive;
            // Delimiters replaces the whole symbol list first. The space flag set after it then
            // adds or removes the space, so the flag wins over the string. The line break, comma
            // and semicolon flags leave the list as the string set it.
            this.Delimiters = this.set.delimiters;
            this.DelimitersSpace = this.set.delimitersSpace;
            this.DelimitersLineBreak = this.set.delimitersLineBreak;
            this.DelimitersComma = this.set.delimitersComma;
            this.DelimitersSemicolon = this.set.delimitersSemicolon;
        }

        /// <summary>
        /// Reads every value back from the controls into the settings object, then persists them
        /// with Save.
        /// </summary>
        private void saveSettings()
        {
            this.set.maxNumberDiffChars = this.MaxNumberDiffChars;
            this.set.minLengthCmpWords = this.MinLengthCmpWords;
            this.set.splitCell = this.SplitCell;
            this.set.caseSensitive = this.CaseSensitive;
            this.set.delimiters = this.Delimiters;
            this.set.delimitersSpace = this.DelimitersSpace;
            this.set.delimitersLineBreak = this.DelimitersLineBreak;
            this.set.delimitersComma = this.DelimitersComma;
            this.set.delimitersSemicolon = this.DelimitersSemicolon;
            this.set.Save();
        }

        internal int MaxNumberDiffChars
        {
            get => (int)owner.spinnerMaxNumberDiff.Value;
            set => owner.spinnerMaxNumberDiff.Value = value;
        }

        internal int MinLengthCmpWords
        {
            get => (int)owner.spinnerMinLength.Value;
            set => owner.spinnerMinLength.Value = value;
        }

        internal bool SplitCell
        {
            get => owner.checkBoxSplitCell.Checked;
            set => owner.checkBoxSplitCell.Checked = value;
        }

        internal bool CaseSensitive
        {
            get => owner.checkBoxMatchCase.Checked;
            set => owner.checkBoxMatchCase.Checked = value;
        }

        internal bool DelimitersSpace
        {
            get => owner.GetDelimiterCheckedState(Consts.Space);
            set
            {
                if (value)
                {
                    owner.AddDelimiter(Consts.Space);
                }
                else
                {
                    owner.RemoveDelimiter(Consts.Space);
                }
            }
        }

        internal bool DelimitersLineBreak
        {
            get => owner.GetDelimiterCheckedState(Consts.Linebreak);
            set { }
        }

        internal bool DelimitersComma
        {
            get => owner.GetDelimiterCheckedState(Consts.Comma);
            set { }
        }

        internal bool DelimitersSemicolon
        {
            get => owner.GetDelimiterCheckedState(Consts.Semicolon);
            set { }
        }

        /// <summary>
        /// Round-trips the delimiter list through a string with one character per symbol. On the
        /// way out the Linebreak token becomes a newline character, and on the way in it is turned
        /// back. For example, the symbols comma and Linebreak give a comma followed by a newline,
        /// which sets the list back to the same two symbols.
        /// </summary>
        internal string Delimiters
        {
            get
            {
                // Stays empty when the owner or its delimiter list is missing.
                string result = "";
                var list = owner?.GetListDelimiters();
                if (list != null)
                {
                    foreach (string symbol in list)
                    {
                        if (symbol == Consts.Linebreak)
                        {
                            result += "\n";
                        }
                        else
                        {
                            result += symbol;
                        }
                    }
                }
                return result;
            }
            set
            {
                List<string> list = new List<string>();
                foreach (char c in value)
                {
                    string symbol = Convert.ToString(c);
                    if (c == '\n')
                    {
                        symbol = Consts.Linebreak;
                    }
                    list.Add(symbol);
                }
                owner.comboBoxDelimiters.Symbols = list;
            }
        }

        /// <summary>
        /// Column widths live only in the settings object; the tree list reads them when it is
        /// built and writes them back when it is disposed.
        /// </summary>
        internal int ColValueWidth
        {
            get => this.set.colValueWidth;
            set => this.set.colValueWidth = value;
        }

        internal int ColCorrectValueWidth
        {
            get => this.set.colCorrectValueWidth;
            set => this.set.colCorrectValueWidth = value;
        }
    }
}
