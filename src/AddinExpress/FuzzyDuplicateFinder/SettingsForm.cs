/*
 * Keeps the add-in's options in stored values read and written through the adxRegSettings helpers
 * under AddinManager.OptionsKey. adxRegistry exposes a single flag that goes to storage on every
 * get and set, with no caching. AddinSettings copies the options into fields when it is
 * constructed and lets callers change those fields. It writes them back only when Save or Dispose
 * is called, so edits are lost if neither runs.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace AddinExpress.FuzzyDuplicateFinder
{
    [ComVisible(false)]
    public class adxRegistry
    {
       /// <summary>
       /// Reads true when nothing has been stored under "chFirstStart" yet; this is a separate
       /// entry from the "firstStart" value kept by AddinSettings.
       /// </summary>
       public bool chFirstStart
       {
          get
          {
               return AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey,"chFirstStart",true);
          }
          set
          {
               AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey,"chFirstStart",value);
          }
       }

       public adxRegistry()
       {
       }
    }
    
    /// <summary>
    /// The addin settings
    /// </summary>
    [ComVisible(false)]
    public class AddinSettings
    {
        #region Variables

        // Really system variables:
        internal  bool firstStart;
        /// <summary>
        /// Neither read by Load nor written by Save, so it is never persisted and starts false in
        /// every new instance.
        /// </summary>
        internal  bool btnFinderPressed;


        // Visible formlike variables:
        internal  int maxNumberDiffChars;
        internal  int minLengthCmpWords;
        /// <summary>
        /// This single delimiters string is stored alongside the individual delimiter flags and the
        /// five extra entries. Load and Save handle each of them on its own, and nothing here
        /// derives one from another.
        /// </summary>
        internal  string delimiters = String.Empty;
        internal  bool splitCell;
        internal  bool caseSensitive;
        /// <summary>
        /// These initializers are overwritten by Load during construction, which falls back to the
        /// same 100 and 70 when nothing is stored; the same holds for the update flags below.
        /// </summary>
        internal  int colValueWidth = 100;
        internal  int colCorrectValueWidth = 70;
        internal  bool UpdateWhenOkClicked;
        internal  bool CheckForUpdatesAtStartup=true;
        internal  bool CheckOnlyRelease=true;

        internal  bool delimitersSpace;
        internal  bool delimitersLineBreak;
        internal  bool delimitersComma;
        internal  bool delimitersSemicolon;
        internal  string delimitersOther1 = String.Empty;
        internal  string delimitersOther2 = String.Empty;
        internal  string delimitersOther3 = String.Empty;
        internal  string delimitersOther4 = String.Empty;
        internal  string delimitersOther5 = String.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// Loading in the constructor means a new instance reflects the stored options rather than
        /// the field initializers.
        /// </summary>
        public AddinSettings()
        {
            Load();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Replaces each persisted field with its stored value, or with the given default when
        /// nothing is stored. For example, with nothing stored, maxNumberDiffChars becomes 1,
        /// minLengthCmpWords 2 and delimitersSpace true. Any unsaved changes in the fields are
        /// discarded.
        /// </summary>
        public void Load()
        {
            firstStart = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "firstStart", true);
            maxNumberDiffChars = AddinExpress.AddIns.Common.adxRegSettings.RegGetIntValue(AddinManager.OptionsKey, "maxNumberDiffChars", 1);
            minLengthCmpWords = AddinExpress.AddIns.Common.adxRegSettings.RegGetIntValue(AddinManager.OptionsKey, "minLengthCmpWords", 2);
            splitCell = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "splitCell", false);
            caseSensitive = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "caseSensitive", false);

            delimiters = AddinExpress.AddIns.Common.adxRegSettings.RegGetStringValue(AddinManager.OptionsKey, "delimiters", String.Empty);

            colValueWidth = AddinExpress.AddIns.Common.adxRegSettings.RegGetIntValue(AddinManager.OptionsKey, "colValueWidth", 100);
            colCorrectValueWidth = AddinExpress.AddIns.Common.adxRegSettings.RegGetIntValue(AddinManager.OptionsKey, "colCorrectValueWidth", 70);

            CheckForUpdatesAtStartup = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "CheckForUpdatesAtStartup", true);
            UpdateWhenOkClicked = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "UpdateWhenOkClicked", false);
            CheckOnlyRelease = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "CheckOnlyRelease", true);

            // Space is the only delimiter flag that defaults to enabled.
            delimitersSpace = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "delimitersSpace", true);
            delimitersLineBreak = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "delimitersLineBreak", false);
            delimitersComma = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "delimitersComma", false);
            delimitersSemicolon = AddinExpress.AddIns.Common.adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "delimitersSemicolon", false);

            delimitersOther1 = AddinExpress.AddIns.Common.adxRegSettings.RegGetStringValue(AddinManager.OptionsKey, "delimitersOther1", String.Empty);
            delimitersOther2 = AddinExpress.AddIns.Common.adxRegSettings.RegGetStringValue(AddinManager.OptionsKey, "delimitersOther2", String.Empty);
            delimitersOther3 = AddinExpress.AddIns.Common.adxRegSettings.RegGetStringValue(AddinManager.OptionsKey, "delimitersOther3", String.Empty);
            delimitersOther4 = AddinExpress.AddIns.Common.adxRegSettings.RegGetStringValue(AddinManager.OptionsKey, "delimitersOther4", String.Empty);
            delimitersOther5 = AddinExpress.AddIns.Common.adxRegSettings.RegGetStringValue(AddinManager.OptionsKey, "delimitersOther5", String.Empty);
        }

        /// <summary>
        /// Writes every field that Load reads, each under the same entry name; btnFinderPressed is
        /// the only field left out.
        /// </summary>
        public void Save()
        {
            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "firstStart", firstStart);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetIntValue(AddinManager.OptionsKey, "maxNumberDiffChars", maxNumberDiffChars);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetIntValue(AddinManager.OptionsKey, "minLengthCmpWords", minLengthCmpWords);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "splitCell", splitCell);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "caseSensitive", caseSensitive);

            AddinExpress.AddIns.Common.adxRegSettings.RegSetStringValue(AddinManager.OptionsKey, "delimiters", delimiters);

            AddinExpress.AddIns.Common.adxRegSettings.RegSetIntValue(AddinManager.OptionsKey, "colValueWidth", colValueWidth);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetIntValue(AddinManager.OptionsKey, "colCorrectValueWidth", colCorrectValueWidth);

            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "delimitersSpace", delimitersSpace);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "delimitersLineBreak", delimitersLineBreak);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "delimitersComma", delimitersComma);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "delimitersSemicolon", delimitersSemicolon);

            AddinExpress.AddIns.Common.adxRegSettings.RegSetStringValue(AddinManager.OptionsKey, "delimitersOther1", delimitersOther1);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetStringValue(AddinManager.OptionsKey, "delimitersOther2", delimitersOther2);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetStringValue(AddinManager.OptionsKey, "delimitersOther3", delimitersOther3);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetStringValue(AddinManager.OptionsKey, "delimitersOther4", delimitersOther4);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetStringValue(AddinManager.OptionsKey, "delimitersOther5", delimitersOther5);

            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "CheckForUpdatesAtStartup", CheckForUpdatesAtStartup);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "UpdateWhenOkClicked", UpdateWhenOkClicked);
            AddinExpress.AddIns.Common.adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "CheckOnlyRelease", CheckOnlyRelease);

        }

        /// <summary>
        /// Saving here means that disposing the settings object persists its current field values;
        /// nothing else is released.
        /// </summary>
        public void Dispose()
        {
            this.Save();
        }
        #endregion
    }
}
