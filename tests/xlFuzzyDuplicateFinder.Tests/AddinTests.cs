using System;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.FuzzyDuplicateFinder;
using AddinExpress.FuzzyDuplicateFinder.Localization;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Xunit;

namespace xlFuzzyDuplicateFinder.Tests
{
    /// <summary>The add-in as the host loads it: ribbon, Excel events, registration, licence, settings, launch conditions.</summary>
    public class AddinTests
    {
        private const string AddinsKey = @"Software\Microsoft\Office\Excel\Addins\xlFuzzyDuplicateFinder.AddinModule";

        /// <summary>
        /// Single() at each level throws unless there is exactly one tab holding one group holding
        /// one control, so every test using this fails outright if the ribbon gains a second tab,
        /// group or button.
        /// </summary>
        private static ADXRibbonButton Button(ADXAddinModule module)
        {
            return (ADXRibbonButton)module.RibbonTabs.Single().Controls.Single().Controls.Single();
        }

        [Fact]
        public void LoadBuildsTabGroupAndButtonFromResources()
        {
            ApplicationClass app = TestHost.Excel(new object[] { "a" });
            ADXAddinModule module = null;
            // Load runs inside Dialogs, so any dialog shown while connecting and opening workbooks
            // is answered with OK and recorded. The record is checked only after the ribbon
            // assertions.
            var dialogs = TestHost.Dialogs(DialogResult.OK, () => module = ExcelHost.AddinLoader.Load(app, IntPtr.Zero));
            try
            {
                TestHost.Ui(() =>
                {
                    ADXRibbonTab tab = module.RibbonTabs.Single();
                    Assert.Equal("Ixnenex Data", tab.Caption);
                    ADXRibbonComponent group = tab.Controls.Single();
                    Assert.Equal(ui.adxRibbonGroupCaption, group.Caption);
                    ADXRibbonButton button = Button(module);
                    Assert.Equal(ui.adxRibbonButton1Caption, button.Caption);
                    // Equal alone would pass if both the resource string and the caption were
                    // null, so this makes sure a caption was actually loaded.
                    Assert.NotNull(button.Caption);
                    // A null glyph fails here with an exception, and an empty one fails the width
                    // check.
                    Assert.True(button.Glyph.Width > 0);
                    Assert.True(button.Enabled);
                });
                // The buy-now prompt is deferred to the first workbook activation.
                Assert.Single(dialogs);
            }
            finally { TestHost.Unload(module); }
        }

        [Fact]
        public void ExcelEventsSwitchTheButton()
        {
            ApplicationClass app = TestHost.Excel(new object[] { "a" });
            ADXAddinModule module = TestHost.Load(app);
            try
            {
                TestHost.Ui(() =>
                {
                    ADXExcelAppEvents events = module.AppEvents.Single();
                    ADXRibbonButton button = Button(module);
                    // Each step starts from the state the previous one left: deactivation disables
                    // the button, and either a workbook activation or a sheet activation turns it
                    // back on.
                    events.RaiseWindowDeactivate(app.ActiveWorkbook, app.ActiveWindow);
                    Assert.False(button.Enabled);
                    events.RaiseWorkbookActivate(app.ActiveWorkbook);
                    Assert.True(button.Enabled);
                    events.RaiseWindowDeactivate(app.ActiveWorkbook, app.ActiveWindow);
                    events.RaiseSheetActivate(app.ActiveSheet);
                    Assert.True(button.Enabled);
                    // Under automation (no user control) the events leave the button alone.
                    app.UserControl = false;
                    // The button is enabled going into this deactivation, so its staying enabled
                    // shows that the event was ignored.
                    events.RaiseWindowDeactivate(app.ActiveWorkbook, app.ActiveWindow);
                    Assert.True(button.Enabled);
                });
            }
            finally { TestHost.Unload(module); }
        }

        [Fact]
        public void RegisterWritesAndUnregisterRemovesTheAddinsKey()
        {
            // Unregistering first gives a known start, because an earlier Load in this process may
            // have written the key through Connect, which registers whenever the key is missing.
            AddinModule.AddinUnregister(typeof(AddinModule));
            Assert.Null(Registry.CurrentUser.OpenSubKey(AddinsKey));
            AddinModule.AddinRegister(typeof(AddinModule));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinsKey))
            {
                Assert.Equal(3, key.GetValue("LoadBehavior"));
                Assert.Equal(strings.ProductNameShort, key.GetValue("FriendlyName"));
            }
            // The key is in the current user's real registry hive. It is removed again here, so a
            // later Load in the same run registers the add-in afresh.
            AddinModule.AddinUnregister(typeof(AddinModule));
            Assert.Null(Registry.CurrentUser.OpenSubKey(AddinsKey));
        }

        [Fact]
        public void TheLicenceStandInKeepsTheFinderClosed()
        {
            ApplicationClass app = TestHost.Excel(new object[] { "a" });
            ADXAddinModule module = TestHost.Load(app);
            try
            {
                // A ribbon click passes the launch conditions, shows the about form, then the
                // licence check refuses with the buy-now form.
                var dialogs = TestHost.Dialogs(DialogResult.OK, () => Button(module).Click());
                Assert.Equal(2, dialogs.Count);
                Assert.Contains("buy now", dialogs[1]);
                bool shown = true;
                // Called directly, ShowFinder records one dialog, one fewer than the ribbon click,
                // and reports false.
                dialogs = TestHost.Dialogs(DialogResult.OK, () => shown = AddinManager.Getinstance().ShowFinder());
                Assert.False(shown);
                Assert.Single(dialogs);
                // Both the null pane and the unpressed flag show that the refusal left no task
                // pane open and no pressed state behind.
                TestHost.Ui(() => Assert.Null(AddinManager.Getinstance().TaskPaneItem.TaskPaneInstance));
                Assert.False(AddinManager.Getinstance().Settings.btnFinderPressed);
            }
            finally { TestHost.Unload(module); }
        }

        [Fact]
        public void SettingsSavedAtShutdownComeBackOnTheNextLoad()
        {
            ApplicationClass app = TestHost.Excel(new object[] { "a" });
            ADXAddinModule module = TestHost.Load(app);
            // x % 5 + 2 never equals x. For x = 4 it gives 6, and for x = 6 it gives 3, so the
            // reload can pass only if the new value was stored and not merely left as it was.
            int value = AddinManager.Getinstance().Settings.maxNumberDiffChars % 5 + 2;
            AddinManager.Getinstance().Settings.maxNumberDiffChars = value;
            // Only the module is replaced; the same app is reused, so the value can come back only
            // through what the unload stored.
            TestHost.Unload(module);
            module = TestHost.Load(app);
            try { Assert.Equal(value, AddinManager.Getinstance().Settings.maxNumberDiffChars); }
            finally { TestHost.Unload(module); }
        }

        [Fact]
        public void LaunchConditionsDenyBeforeTheLicenceCheck()
        {
            ApplicationClass app = TestHost.Excel(new object[] { "a" });
            ADXAddinModule module = TestHost.Load(app);
            try
            {
                bool shown = true;
                // A protected sheet: the quiet lcSDI denial becomes the protected-range message.
                TestHost.Ui(() => ((Worksheet)app.ActiveSheet).ProtectContents = true);
                var dialogs = TestHost.Dialogs(DialogResult.OK, () => shown = AddinManager.Getinstance().ShowFinder());
                Assert.False(shown);
                Assert.Contains(AddinExpress.AddIns.Templates.Localization.messages.WarningProtectedRange, Assert.Single(dialogs));
                // From the ribbon, Excel without user control stops after the about form.
                TestHost.Ui(() => app.UserControl = false);
                dialogs = TestHost.Dialogs(DialogResult.OK, () => Button(module).Click());
                // The sheet is still protected at this point, yet the click records a single
                // dialog, and that dialog is not the buy-now form.
                Assert.DoesNotContain("buy now", Assert.Single(dialogs));
            }
            finally { TestHost.Unload(module); }
        }
    }
}
